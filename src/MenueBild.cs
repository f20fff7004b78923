/*
 * Lays out the two-column menu panel once, in the constructor, and later paints it as a
 * premultiplied-alpha bitmap. The constructor builds each column from the settings with Neu.
 * Anordnen measures both columns through Messen and turns every logical position into scaled
 * pixels with P, filling Groesse, the hit list Punkte, the separator rectangles and the divider.
 * Treffer and Malen then only read that layout: Treffer maps a point to an index into Punkte, and
 * Malen's glanz, hover and offen arguments use the same indices. Item icons come through Symbol
 * and are cached per entry for the object's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>Das Menüfeld der Leiste als ein fertiges, gemaltes Bild (Bitmap mit Alphakanal).
    /// Zwei Spalten (links/rechts), neben- oder untereinander angeordnet.</summary>
    internal sealed class MenueBild
    {
        public readonly Einstellungen E; public readonly Thema T; public readonly float S;
        /// <summary>
        /// Final bitmap size in scaled pixels: the inner content plus RAND on both sides, KOPF
        /// above and RAND below, each passed through P.
        /// </summary>
        public Size Groesse;
        /// <summary>
        /// Clickable areas in scaled pixels. Anordnen adds the gear first, then each column's
        /// non-separator entries in order, so an index here is what Treffer returns and what
        /// Malen's arguments refer to.
        /// </summary>
        public readonly List<MenuePunkt> Punkte = new List<MenuePunkt>();
        /// <summary>
        /// Passed to MenueFlaeche.Malen: 0 to 3 square off the left, top, right or bottom side of
        /// the outline, while -1 or any other value keeps all four corners rounded.
        /// </summary>
        public int Kante = -1;
        /// <summary>
        /// True when both columns measured zero width; Anordnen then uses a fixed 240×60 inner area
        /// and Malen shows the empty-menu text.
        /// </summary>
        private bool leer;
        private readonly Dictionary<Eintrag, Bitmap> bilder = new Dictionary<Eintrag, Bitmap>();
        /// <summary>
        /// Separator rows of list columns, full column width and TRENNER high; Malen draws a line
        /// through each one's vertical middle.
        /// </summary>
        private readonly List<RectangleF> trenner = new List<RectangleF>();
        /// <summary>
        /// A zero-width or zero-height line between the columns, set only when both have content;
        /// it stays Empty otherwise, so Malen skips it.
        /// </summary>
        private RectangleF teiler = RectangleF.Empty;
        /// <summary>
        /// Layout values in logical pixels before scaling: outer margin, header height above the
        /// first row, gap between columns, separator row height.
        /// </summary>
        private const int RAND = 8, KOPF = 38, LUECKE = 13, TRENNER = 9;

        public MenueBild(Einstellungen e, Thema t, float s)
        {
            E = e; T = t; S = s;
            Spalte links = Neu(e.MenueEintraege, e.MenueLinksArt, e.MenueLinksPx, e.MenueLinksText, e.MenueLinksZeile);
            Spalte rechts = Neu(e.MenueRechts, e.MenueRechtsArt, e.MenueRechtsPx, e.MenueRechtsText, e.MenueRechtsZeile);
            Anordnen(links, rechts);
        }

        private sealed class Spalte
        {
            public List<Eintrag> L; public bool Kacheln; public int Px; public int ProZeile;
            public int X, Y, W, H, ZeileH, KachelW, KachelH; public float TextPx;
        }

        /// <summary>
        /// Copies the list so trimming never changes the settings, and clamps the inputs: icon size
        /// to 12..96, entries per row to 1..10, and text to 70..160 percent of 12.5 px, so 100
        /// gives 12.5 px and 160 gives 20 px.
        /// </summary>
        private static Spalte Neu(List<Eintrag> l, string art, int px, int text, int proZeile)
        {
            var s = new Spalte
            {
                L = (l ?? new List<Eintrag>()).ToList(),
                Kacheln = art == "kacheln",
                Px = Math.Max(12, Math.Min(96, px)),
                TextPx = 12.5f * Math.Max(70, Math.Min(160, text)) / 100f,
                ProZeile = Math.Max(1, Math.Min(10, proZeile))
            };
            while (s.L.Count > 0 && s.L[s.L.Count - 1].IstTrenner) s.L.RemoveAt(s.L.Count - 1);
            while (s.L.Count > 0 && s.L[0].IstTrenner) s.L.RemoveAt(0);
            // Leading and trailing separators are trimmed by the loops above; a tile grid also
            // drops every separator, because its layout places entries purely by index.
            if (s.Kacheln) s.L.RemoveAll(x => x.IstTrenner);
            return s;
        }

        /// <summary>
        /// Scales a logical length by S and rounds to whole pixels; with S = 1.5, P(38) is 57.
        /// </summary>
        private int P(float v) { return (int)Math.Round(v * S); }

        /// <summary>
        /// Fills a column's width and height in logical pixels; an empty column gets 0×0, which
        /// Anordnen treats as absent.
        /// </summary>
        private void Messen(Spalte sp)
        {
            if (sp.L.Count == 0) { sp.W = sp.H = 0; return; }
            if (sp.Kacheln)
            {
                // A tile is at least the icon plus 16 wide and, with names shown, about 5.4 text
                // heights wide; Px 32 and TextPx 12.5 give KachelW max(48, 67.5) → 67 and KachelH
                // (int)(32 + 12 + 18.75 + 3) = 65.
                sp.KachelW = (int)Math.Max(sp.Px + 16, E.MenueNamen ? sp.TextPx * 5.4f : 0);
                sp.KachelH = (int)(sp.Px + 12 + (E.MenueNamen ? sp.TextPx * 1.5f + 3 : 0));
                int proZeile = Math.Min(sp.ProZeile, sp.L.Count);
                // Ceiling division: 7 entries at 4 per row give (7 + 3) / 4 = 2 rows, so W = 268
                // and H = 130 with the tile size above. Fewer entries than ProZeile shrink the row
                // to the entry count.
                int zeilen = (sp.L.Count + proZeile - 1) / proZeile;
                sp.W = proZeile * sp.KachelW;
                sp.H = zeilen * sp.KachelH;
                return;
            }
            // A list row fits the icon or 1.5 text heights, plus 8: Px 24 with TextPx 12.5 gives
            // max(32, 26.75) = 32.
            sp.ZeileH = (int)Math.Max(sp.Px + 8, sp.TextPx * 1.5f + 8);
            int br = 0;
            using (var f = new Font("Segoe UI", sp.TextPx, GraphicsUnit.Pixel))
                foreach (Eintrag x in sp.L.Where(v => !v.IstTrenner))
                    br = Math.Max(br, TextRenderer.MeasureText(x.Name, f).Width);
            bool pfeil = sp.L.Any(MenueInhalt.IstOrdner);
            // Width follows the widest name plus icon and padding, with 16 more for the arrow when
            // any entry opens a submenu, clamped to 130..300.
            sp.W = Math.Max(130, Math.Min(300, br + sp.Px + 26 + (pfeil ? 16 : 0)));
            sp.H = sp.L.Sum(x => x.IstTrenner ? TRENNER : sp.ZeileH);
        }

        /// <summary>
        /// Places both columns side by side, or stacked when MenueLage is "unter", and records all
        /// geometry. It appends to Punkte and trenner, so it must run only once per object.
        /// </summary>
        private void Anordnen(Spalte a, Spalte b)
        {
            Messen(a); Messen(b);
            bool beide = a.W > 0 && b.W > 0;
            bool unter = E.MenueLage == "unter";
            leer = a.W == 0 && b.W == 0;
            int innenW, innenH;
            if (leer) { innenW = 240; innenH = 60; }
            else if (unter)
            {
                innenW = Math.Max(a.W, b.W);
                innenH = a.H + b.H + (beide ? LUECKE : 0);
            }
            else
            {
                innenW = a.W + b.W + (beide ? LUECKE : 0);
                innenH = Math.Max(a.H, b.H);
            }
            innenW = Math.Max(innenW, 190);
            // Inner width is at least 190. Side by side with widths 150 and 200, heights 120 and
            // 80, and S = 1: inner 363×120, so Groesse is 379×166.
            Groesse = new Size(P(innenW + 2 * RAND), P(KOPF + innenH + RAND));
            a.X = RAND; a.Y = KOPF;
            // Column b starts at the left margin when stacked or when a is empty, otherwise after
            // a and the gap; it moves below a only when stacked and a has height.
            b.X = RAND + (unter || a.W == 0 ? 0 : a.W + LUECKE); b.Y = KOPF + (unter && a.H > 0 ? a.H + LUECKE : 0);
            if (beide)
            {
                // The divider runs through the middle of the gap: horizontal across the inner
                // width when stacked, vertical from just below the header otherwise.
                teiler = unter
                    ? new RectangleF(P(12), P(b.Y - LUECKE / 2f), P(innenW - RAND), 0)
                    : new RectangleF(P(b.X - LUECKE / 2f), P(KOPF + 4), 0, P(innenH - RAND));
            }
            // The gear button is a 26-pixel square near the top-right corner, its right side 8
            // logical pixels inside the edge.
            Punkte.Add(new MenuePunkt { IstZahnrad = true,
                Feld = new RectangleF(Groesse.Width - P(34), P(6), P(26), P(26)) });
            foreach (Spalte sp in new[] { a, b })
            {
                if (sp.Kacheln)
                {
                    // Same clamp as in Messen. Entry i lands in column i % proZeile and row i /
                    // proZeile, and each field is 2 pixels smaller than its tile as spacing.
                    int proZeile = Math.Max(1, Math.Min(sp.ProZeile, sp.L.Count));
                    for (int i = 0; i < sp.L.Count; i++)
                        Punkte.Add(new MenuePunkt
                        {
                            E = sp.L[i], IstKachel = true, IstOrdner = MenueInhalt.IstOrdner(sp.L[i]),
                            Px = sp.Px, TextPx = sp.TextPx,
                            Feld = new RectangleF(P(sp.X + (i % proZeile) * sp.KachelW),
                                P(sp.Y + (i / proZeile) * sp.KachelH), P(sp.KachelW - 2), P(sp.KachelH - 2))
                        });
                    continue;
                }
                // List rows stack from the column top. Separators only advance y and add a line,
                // while each entry gets a field 1 pixel shorter than its row.
                int y = sp.Y;
                foreach (Eintrag x in sp.L)
                {
                    if (x.IstTrenner)
                    {
                        trenner.Add(new RectangleF(P(sp.X), P(y), P(sp.W), P(TRENNER)));
                        y += TRENNER; continue;
                    }
                    Punkte.Add(new MenuePunkt
                    {
                        E = x, IstOrdner = MenueInhalt.IstOrdner(x), Px = sp.Px, TextPx = sp.TextPx,
                        Feld = new RectangleF(P(sp.X), P(y), P(sp.W), P(sp.ZeileH - 1))
                    });
                    y += sp.ZeileH;
                }
            }
        }

        /// <summary>
        /// Returns the entry's icon from the per-entry cache, creating it with Symbole.Von on first
        /// use; later calls return the same Bitmap object.
        /// </summary>
        private Bitmap Symbol(Eintrag x)
        {
            Bitmap b;
            if (!bilder.TryGetValue(x, out b)) bilder[x] = b = Symbole.Von(x);
            return b;
        }

        /// <summary>Index des Eintrags unter dem Punkt, sonst -1.</summary>
        public int Treffer(Point p)
        {
            // Fields are in scaled bitmap pixels, so p must be too; the first match wins, and
            // index 0 is the gear.
            for (int i = 0; i < Punkte.Count; i++)
                if (Punkte[i].Feld.Contains(p)) return i;
            return -1;
        }

        /// <summary>Malt das Ganze – Hintergrund geclippt, Schrift geglättet – als Bitmap
        /// mit Alphakanal.</summary>
        public Bitmap Malen(float[] glanz, float streifen, int hover, int offen)
        {
            // Returns a new bitmap that the caller owns. Later layers cover earlier ones: surface,
            // app icon and title, accent line under the header, empty text, separators and
            // divider, then the items.
            var bmp = new Bitmap(Groesse.Width, Groesse.Height, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                MenueFlaeche.Malen(g, new RectangleF(0, 0, bmp.Width, bmp.Height), T, S, Kante);
                using (Bitmap ikone = Programmsymbol.Bild(P(20)))
                    g.DrawImage(ikone, new Rectangle(P(10), P(9), P(20), P(20)));
                using (var f = new Font("Segoe UI Semibold", 12.5f * S, GraphicsUnit.Pixel))
                using (var b = new SolidBrush(T.Text))
                    g.DrawString("DalnoNia", f, b, P(36), P(10));
                // A 1-pixel line fading from the accent color at the left to transparent, placed 4
                // logical pixels above the first row.
                using (var muster = new LinearGradientBrush(new RectangleF(0, 0, bmp.Width, 2),
                    Color.FromArgb(150, T.Accent), Color.FromArgb(0, T.Accent), 0f))
                    g.FillRectangle(muster, P(RAND), P(KOPF - 4), bmp.Width - P(2 * RAND),
                        Math.Max(1, P(1)));
                if (leer)
                    using (var f = new Font("Segoe UI", 12.5f * S, GraphicsUnit.Pixel))
                    using (var b = new SolidBrush(T.Text2))
                        g.DrawString(Texte.Get("mn_leer"), f, b, new RectangleF(P(10), P(KOPF + 4),
                            bmp.Width - P(2 * RAND), P(50)));
                using (var s = new Pen(T.Line, Math.Max(1, S)))
                {
                    foreach (RectangleF t in trenner)
                        g.DrawLine(s, t.X + P(6), t.Y + t.Height / 2, t.Right - P(6), t.Y + t.Height / 2);
                    if (teiler != RectangleF.Empty)
                        g.DrawLine(s, teiler.X, teiler.Y, teiler.Right, teiler.Bottom);
                }
                for (int i = 0; i < Punkte.Count; i++)
                {
                    // glanz holds a highlight level per Punkte index; null or missing values count
                    // as 0, and the entry at offen is always fully highlighted. Only the hover
                    // entry gets the streifen position; the others pass -1, which
                    // MenueZeile.Streifen ignores.
                    float gl = glanz != null && i < glanz.Length ? glanz[i] : 0;
                    if (i == offen) gl = 1;
                    MenuePunkt p = Punkte[i];
                    if (p.IstZahnrad)
                    {
                        Zahnrad(g, p, gl);
                        continue;
                    }
                    if (p.IstKachel)
                    {
                        KachelMalen(g, p, gl, i == hover ? streifen : -1);
                        continue;
                    }
                    MenueZeile.Malen(g, p.Feld, p.E, Symbol(p.E), T, S, gl,
                        i == hover ? streifen : -1, p.IstOrdner, p.Px, p.TextPx, i == offen);
                }
            }
            return bmp;
        }

        /// <summary>
        /// Backs the gear with a rounded accent square whose opacity rises with gl, then centers
        /// the glyph, which turns the accent color above 0.3.
        /// </summary>
        private void Zahnrad(Graphics g, MenuePunkt p, float gl)
        {
            if (gl > 0)
                using (GraphicsPath pfad = LeistenZeichner.Rund(p.Feld, 6 * S))
                using (var bg = new SolidBrush(Color.FromArgb((int)(70 * gl), T.Accent)))
                    g.FillPath(bg, pfad);
            using (var f = new Font("Segoe MDL2 Assets", 13 * S, GraphicsUnit.Pixel))
                TextRenderer.DrawText(g, "\uE713", f, Rectangle.Round(p.Feld),
                    gl > 0.3f ? T.Accent : T.Text2,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }

        /// <summary>
        /// The highlight is a vertical gradient, the moving shimmer and an outline, all with
        /// opacity scaled by gl.
        /// </summary>
        private void KachelMalen(Graphics g, MenuePunkt p, float gl, float streifen)
        {
            RectangleF r = p.Feld;
            if (gl > 0)
                using (GraphicsPath pfad = LeistenZeichner.Rund(r, 7 * S))
                {
                    using (var fg = new LinearGradientBrush(r,
                        Color.FromArgb((int)((T.Dunkel ? 90 : 60) * gl), T.Accent),
                        Color.FromArgb((int)(18 * gl), T.Accent), 90))
                        g.FillPath(fg, pfad);
                    MenueZeile.Streifen(g, pfad, r, streifen, T);
                    using (var rahmen = new Pen(Color.FromArgb((int)(170 * gl), T.Accent), Math.Max(1, S)))
                        g.DrawPath(rahmen, pfad);
                }
            // The icon grows by up to 12 percent with the highlight while its center stays fixed:
            // Px 32 at S 1 and gl 1 gives 35.84 pixels, centered 6 + 16 pixels below the tile top.
            float icon = p.Px * S * (1 + 0.12f * gl);
            float iconOben = r.Y + P(6) + p.Px * S / 2f;
            var ziel = new RectangleF(r.X + r.Width / 2 - icon / 2, iconOben - icon / 2, icon, icon);
            Bitmap b = Symbol(p.E);
            var oldm = g.InterpolationMode;
            // Icons whose symbol starts with bib:retro are scaled nearest-neighbor to keep hard
            // pixels; the previous mode is restored right after drawing.
            g.InterpolationMode = (p.E.Symbol ?? "").StartsWith("bib:retro", StringComparison.Ordinal)
                ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic;
            g.DrawImage(b, ziel);
            g.InterpolationMode = oldm;
            if (!E.MenueNamen) return;
            // Names go below the icon on one centered line, slightly smaller than the list text
            // and cut with an ellipsis.
            using (var f = new Font("Segoe UI", p.TextPx * 0.92f * S, GraphicsUnit.Pixel))
            using (var br = new SolidBrush(gl > 0.3f ? T.Text : T.Text2))
            using (var fmt = new StringFormat { Alignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
                g.DrawString(p.E.Name, f, br, new RectangleF(r.X + P(1), r.Y + P(p.Px + 8),
                    r.Width - P(2), p.TextPx * 1.5f * S), fmt);
        }
    }
}
