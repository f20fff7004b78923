/*
 * Paints the panel's background: accent glows, then the header strip, left menu column and
 * optional bottom band in the menu colour with divider lines, then rounded cards at each rectangle
 * in Karten. Changing a public field does not repaint by itself.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia {
    internal sealed class Buehne : Panel {
        public int MenueBreite, KopfH, BandH;
        public Color MenueFarbe, Linie, Akzent;
        public bool Leuchten;
        public Color KartenFarbe, KartenRand;
        public List<Rectangle> Karten = new List<Rectangle>();
        public float Radius = 10;
        /// <summary>
        /// ResizeRedraw repaints the whole area on every resize, because each shape depends on
        /// Width and Height.
        /// </summary>
        public Buehne() { DoubleBuffered = true; ResizeRedraw = true; }
        protected override void OnPaintBackground(PaintEventArgs e) {
            // Fills an ellipse with a radial gradient, from the accent at the given alpha in the
            // centre to fully transparent at the edge.
            void Glanz(float cx, float cy, float rx, float ry, int alpha) {
                using (GraphicsPath gp = new GraphicsPath()) {
                    gp.AddEllipse(cx - rx, cy - ry, 2 * rx, 2 * ry);
                    using (PathGradientBrush glanz = new PathGradientBrush(gp)) {
                        glanz.CenterColor = Color.FromArgb(alpha, Akzent);
                        glanz.SurroundColors = new[] { Color.FromArgb(0, Akzent) };
                        e.Graphics.FillPath(glanz, gp);
                    }
                }
            }
            base.OnPaintBackground(e);
            Hauptfenster.Zeichnungen++;
            if (Akzent.A > 0) {     // Hauptakzent oben links, Nebenakzent unten rechts (v0.4.0)
                // The glows are drawn before the fills below, so they show only in the content
                // area. For 800×600 the first one centres at (64, -60) with radii 440×330.
                Glanz(Width * 0.08f, -Height * 0.10f, Width * 0.55f, Height * 0.55f, Leuchten ? 42 : 18);
                Glanz(Width * 1.05f, Height * 1.15f, Width * 0.45f, Height * 0.50f, Leuchten ? 26 : 10);
            }
            using (SolidBrush sb = new SolidBrush(MenueFarbe)) {
                e.Graphics.FillRectangle(sb, 0, 0, Width, KopfH);
                // The menu column starts below the header, so the two fills never overlap.
                e.Graphics.FillRectangle(sb, 0, KopfH, MenueBreite, Height - KopfH);
                if (BandH > 0) e.Graphics.FillRectangle(sb, 0, Height - BandH, Width, BandH);
            }
            using (Pen p = new Pen(Linie)) {
                // The divider stops at the band's top edge; with BandH 0 it runs to the bottom.
                e.Graphics.DrawLine(p, MenueBreite, KopfH, MenueBreite, Height - BandH);
                e.Graphics.DrawLine(p, 0, KopfH, Width, KopfH);
                if (BandH > 0) e.Graphics.DrawLine(p, 0, Height - BandH, Width, Height - BandH);
            }
            if (Karten.Count > 0) {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                foreach (Rectangle r in Karten) {
                    // The rectangle is inset by half a pixel and shrunk by one, so the 1-pixel
                    // outline lands on whole pixels inside r.
                    using (GraphicsPath gp = LeistenZeichner.Rund(new RectangleF(r.X + 0.5f, r.Y + 0.5f, r.Width - 1, r.Height - 1), Radius)) {
                        using (SolidBrush sb = new SolidBrush(KartenFarbe)) e.Graphics.FillPath(sb, gp);
                        using (Pen p = new Pen(KartenRand)) e.Graphics.DrawPath(p, gp);
                    }
                }
            }
        }
    }
}
