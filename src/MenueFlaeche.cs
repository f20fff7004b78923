/*
 * Paints the menu's background shape: a rounded rectangle whose corners on one side can be
 * squared, filled with the panel color, lit by two accent glows clipped to the shape, and outlined
 * with a gradient border. Form builds the outline that Malen fills and strokes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DalnoNia
{
    /// <summary>Die Fläche des Menüs: abgerundete Form (an der anliegenden Kante eckig),
    /// Hintergrund, zwei farbige Akzentlichter und ein Verlaufsrahmen.</summary>
    internal static class MenueFlaeche
    {
        /// <summary>
        /// A squared corner adds a zero-length line at the exact corner so the figure still passes
        /// through it; kante 0 squares both left corners, 1 the top, 2 the right, 3 the bottom, any
        /// other value none.
        /// </summary>
        private static GraphicsPath Form(RectangleF r, float rad, int kante)
        {
            bool obenLinks = kante != 0 && kante != 1, obenRechts = kante != 1 && kante != 2;
            bool untenRechts = kante != 2 && kante != 3, untenLinks = kante != 3 && kante != 0;
            float d = rad * 2;
            var pfad = new GraphicsPath();
            if (obenLinks) pfad.AddArc(r.X, r.Y, d, d, 180, 90); else pfad.AddLine(r.X, r.Y, r.X, r.Y);
            if (obenRechts) pfad.AddArc(r.Right - d, r.Y, d, d, 270, 90); else pfad.AddLine(r.Right, r.Y, r.Right, r.Y);
            if (untenRechts) pfad.AddArc(r.Right - d, r.Bottom - d, d, d, 0, 90); else pfad.AddLine(r.Right, r.Bottom, r.Right, r.Bottom);
            if (untenLinks) pfad.AddArc(r.X, r.Bottom - d, d, d, 90, 90); else pfad.AddLine(r.X, r.Bottom, r.X, r.Bottom);
            pfad.CloseFigure();
            return pfad;
        }

        public static void Malen(Graphics g, RectangleF r, Thema t, float s, int kante = -1)
        {
            // Inset by half a pixel so the 1-pixel border is centered on whole pixels; the corner
            // radius is 9 scaled pixels.
            using (GraphicsPath pfad = Form(new RectangleF(r.X + .5f, r.Y + .5f, r.Width - 1, r.Height - 1), 9 * s, kante))
            {
                using (var bg = new SolidBrush(t.Panel))
                    g.FillPath(bg, pfad);
                // The clip is narrowed to the shape only for the glows, then restored so the
                // border is not cut off; the region taken from g.Clip is disposed afterwards.
                Region oldClip = g.Clip;
                g.SetClip(pfad, CombineMode.Intersect);
                void Glanz(float cx, float cy, float rx, float ry, int alpha)
                {
                    using (var gp = new GraphicsPath())
                    {
                        gp.AddEllipse(cx - rx, cy - ry, 2 * rx, 2 * ry);
                        using (var pb = new PathGradientBrush(gp)
                        {
                            CenterColor = Color.FromArgb(alpha, t.Accent),
                            SurroundColors = new[] { Color.FromArgb(0, t.Accent) }
                        })
                            g.FillPath(pb, gp);
                    }
                }
                // One glow is centered near the top-left, just above the edge, the other past the
                // bottom-right corner; Leuchten themes use stronger alpha.
                Glanz(r.Width * 0.1f, -r.Height * 0.08f, r.Width * 0.75f, r.Height * 0.65f, t.Leuchten ? 60 : 26);
                Glanz(r.Width * 1.02f, r.Height * 1.08f, r.Width * 0.6f, r.Height * 0.6f, t.Leuchten ? 38 : 14);
                g.Clip = oldClip;
                oldClip.Dispose();
                using (var verlauf = new LinearGradientBrush(
                    new RectangleF(r.X - 1, r.Y - 1, r.Width + 2, r.Height + 2),
                    Color.FromArgb(200, t.Accent), Color.FromArgb(90, t.Line), 60))
                using (var rahmen = new Pen(verlauf, Math.Max(1, s)))
                    g.DrawPath(rahmen, pfad);
            }
        }
    }
}
