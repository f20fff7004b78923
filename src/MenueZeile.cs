/*
 * Static drawing helpers for menu rows; Streifen is also used by MenueBild's tiles. Malen paints
 * one list row inside an already scaled field: an optional accent highlight with shimmer and left
 * bar, then the icon, the name and, for submenu entries, an arrow glyph. StartKnopf draws a
 * four-square grid centered in a rectangle.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>Der Start-Knopf (2x2-Raster), der wandernde Schimmer und das Malen einer
    /// Menüzeile mit Symbol, Name und Untermenü-Pfeil.</summary>
    internal static class MenueZeile
    {
        /// <summary>Der blaue Fensterknopf: ein zentriertes 2x2-Raster aus Quadraten mit
        /// schmalem Zwischenraum in Windows-Blau.</summary>
        public static void StartKnopf(Graphics g, RectangleF r)
        {
            float q = r.Width * 0.3f;       // Kacheln 38px bei 128px
            float luecke = r.Width * 0.05f; // 6px
            // The grid spans 0.65 of the width and is centered both ways, so a 128-pixel square
            // leaves 22.4 pixels on each side.
            float x0 = r.X + (r.Width - 2 * q - luecke) / 2, y0 = r.Y + (r.Height - 2 * q - luecke) / 2;
            using (var b = new SolidBrush(Color.FromArgb(0, 120, 212)))
            foreach (var (kx, ky) in new[] { (0, 0), (1, 0), (0, 1), (1, 1) })
                g.FillRectangle(b, x0 + kx * (q + luecke), y0 + ky * (q + luecke), q, q);
        }

        /// <summary>
        /// Draws a soft white band across the clipped path; lage outside 0..1 draws nothing, which
        /// is how callers turn it off with -1.
        /// </summary>
        public static void Streifen(Graphics g, GraphicsPath pfad, RectangleF r, float lage, Thema t)
        {
            if (lage < 0 || lage > 1) return;
            Region oldClip = g.Clip;
            g.SetClip(pfad, CombineMode.Intersect);
            float breite = r.Width * 0.45f;
            // lage 0 puts the band fully left of r, and lage 1 puts its left edge at r.Right; with
            // width 200 the band is 90 wide and at 0.5 starts 55 pixels in.
            float x = r.X - breite + (r.Width + breite) * lage;   // von links nach rechts
            var s = new RectangleF(x, r.Y, breite, r.Height);
            using (var b = new LinearGradientBrush(new RectangleF(s.X - 1, s.Y, s.Width + 2, s.Height),
                Color.Transparent, Color.Transparent, 15))
            {
                // Transparent at both ends and white in the middle, fainter on dark themes.
                b.InterpolationColors = new ColorBlend
                {
                    Colors = new[] { Color.FromArgb(0, Color.White), Color.FromArgb(t.Dunkel ? 60 : 110, Color.White), Color.FromArgb(0, Color.White) },
                    Positions = new float[] { 0, 0.5f, 1 }
                };
                g.FillRectangle(b, s);
            }
            // Restores the caller's clip so later drawing is not limited to the row.
            g.Clip = oldClip;
        }

        /// <summary>
        /// Field r is already in scaled pixels, while symbolPx and textPx are logical and are
        /// multiplied by s here.
        /// </summary>
        public static void Malen(Graphics g, RectangleF r, Eintrag x, Bitmap bild, Thema t, float s, float gl, float streifen, bool pfeil, int symbolPx, float textPx, bool offen)
        {
            if (gl > 0)
            {
                using (GraphicsPath pfad = LeistenZeichner.Rund(r, 7 * s))
                {
                    using (var bg = new LinearGradientBrush(r,
                        Color.FromArgb((int)((t.Dunkel ? 95 : 65) * gl), t.Accent),
                        Color.FromArgb((int)(14 * gl), t.Accent), 0f))
                        g.FillPath(bg, pfad);
                    Streifen(g, pfad, r, streifen, t);
                    // The left accent bar covers the middle 56 percent of the row height and is at
                    // least 2 pixels wide.
                    using (var akzent = new SolidBrush(Color.FromArgb((int)(255 * gl), t.Accent)))
                        g.FillRectangle(akzent, r.X, r.Y + r.Height * 0.22f,
                            Math.Max(2, 3 * s), r.Height * 0.56f);
                }
            }
            float ik = symbolPx * s;
            float ix = r.X + 8 * s;
            var oldm = g.InterpolationMode;
            // Same retro rule as the tiles: pixel icons stay sharp, and the previous mode is
            // restored after drawing.
            g.InterpolationMode = (x.Symbol ?? "").StartsWith("bib:retro", StringComparison.Ordinal)
                ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic;
            g.DrawImage(bild, new RectangleF(ix, r.Y + (r.Height - ik) / 2, ik, ik));
            g.InterpolationMode = oldm;
            float tx = ix + ik + 8 * s;
            // Text ends 20 scaled pixels before the right edge when the arrow is shown, otherwise
            // 6, and sits on one vertically centered line with an ellipsis.
            float rechts = r.Right - (pfeil ? 20 * s : 6 * s);
            using (var f = new Font("Segoe UI", textPx * s, GraphicsUnit.Pixel))
            using (var br = new SolidBrush(t.Text))
            using (var fmt = new StringFormat { LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
                g.DrawString(x.Name, f, br, new RectangleF(tx, r.Y, rechts - tx, r.Height), fmt);
            if (pfeil)
                using (var f = new Font("Segoe MDL2 Assets", 9 * s, GraphicsUnit.Pixel))
                    TextRenderer.DrawText(g, "\uE76C", f,
                        new Rectangle((int)(r.Right - 20 * s), (int)r.Y, (int)(18 * s), (int)r.Height),
                        gl > 0.3f ? t.Accent : t.Text3,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
    }
}
