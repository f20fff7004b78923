/*
 * Draws a two-column grid of preview tiles, one per entry in Thema.Designs, each filled with that
 * design's own colours and labelled in the current language. Mouse movement tracks the tile under
 * the pointer for a hover outline. A click stores that tile's key in Aktuell, repaints, then
 * raises Gewaehlt with the key. Layout is computed in logical units times Skala, so the size from
 * Hoehe fits any scaling.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>
    /// Eine Kachel je Design, gezeichnet aus den Farben dieses Designs, mit seinem Namen in der
    /// Sprache des Programms; das aktuelle ist markiert. Ein Klick meldet den Schlüssel.
    /// </summary>
    internal sealed class DesignKacheln : Control
    {
        private const int Spalten = 2, KachelH = 64, Luecke = 8;
        public Thema T = Thema.DunkelT;
        public string Aktuell = "system";
        public float Skala = 1f;
        public Color? Grund;
        public event Action<string> Gewaehlt;
        private int ueber = -1;

        /// <summary>Die Höhe in logischen Bildpunkten für so viele Designs.</summary>
        public static int Hoehe(int anzahl) => (anzahl + Spalten - 1) / Spalten * (KachelH + Luecke) - Luecke;

        public DesignKacheln()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Splits the width minus the scaled gaps into equal columns; tile i sits at column i % 2
        /// and row i / 2. With Width 300 and Skala 1 each tile is 146 wide, and tile 3 lands at
        /// (154, 72) with height 64. Rows use the same 64+8 pitch as Hoehe, which for 5 designs
        /// gives 3*72-8 = 208.
        /// </summary>
        private RectangleF Kachel(int i)
        {
            float w = (Width - (Spalten - 1) * Luecke * Skala) / Spalten;
            return new RectangleF(i % Spalten * (w + Luecke * Skala), i / Spalten * (KachelH + Luecke) * Skala, w, KachelH * Skala);
        }

        /// <summary>
        /// Returns the first tile containing the point, or -1 over a gap or below the last row.
        /// </summary>
        private int Bei(Point p)
        {
            for (int i = 0; i < Thema.Designs.Length; i++) if (Kachel(i).Contains(p)) return i;
            return -1;
        }

        /// <summary>
        /// Repaints only when the hovered tile actually changes, not on every move.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e) { int i = Bei(e.Location); if (i != ueber) { ueber = i; Invalidate(); } base.OnMouseMove(e); }
        protected override void OnMouseLeave(EventArgs e) { ueber = -1; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            int i = Bei(e.Location);
            if (i >= 0)
            {
                // Aktuell is set before the event fires, so a handler that reads it already sees
                // the new key.
                Aktuell = Thema.Designs[i].key;
                Invalidate();
                Gewaehlt?.Invoke(Aktuell);
            }
            base.OnMouseClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Grund overrides the backdrop; otherwise the parent's colour is used so the control
            // blends in, and the theme background only when there is no parent.
            g.Clear(Grund ?? (Parent != null ? Parent.BackColor : T.Bg));
            for (int i = 0; i < Thema.Designs.Length; i++)
            {
                var d = Thema.Designs[i];
                Thema th = Thema.Aus(d.key);
                RectangleF r = Kachel(i);
                bool aktiv = d.key == Aktuell;
                using (GraphicsPath p = LeistenZeichner.Rund(r, 8 * Skala))
                {
                    using (var b = new LinearGradientBrush(r, th.Bg, th.Panel, 90f)) g.FillPath(b, p);
                    // Ein kleines Abbild: Seitenleiste, Karte und Akzentknopf in den Farben des Designs.
                    var leiste = new RectangleF(r.X + 6 * Skala, r.Y + 6 * Skala, r.Width * 0.22f, r.Height - 12 * Skala);
                    using (var b = new SolidBrush(th.Panel2)) g.FillRectangle(b, leiste);
                    using (var b = new SolidBrush(th.Accent)) g.FillRectangle(b, leiste.Right + 6 * Skala, r.Y + 8 * Skala, r.Width * 0.2f, 6 * Skala);
                    using (var b = new SolidBrush(th.Text3)) g.FillRectangle(b, leiste.Right + 6 * Skala, r.Y + 18 * Skala, r.Width * 0.35f, 3 * Skala);
                    TextRenderer.DrawText(g, Texte.Englisch ? d.en : d.de, Font,
                        Rectangle.Round(new RectangleF(leiste.Right + 6 * Skala, r.Y + r.Height * 0.5f, r.Right - leiste.Right - 10 * Skala, r.Height * 0.45f)),
                        th.Text, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                    // The current design gets a thick accent outline, the hovered one a
                    // translucent accent line, all others the thin theme line colour.
                    using (var pen = new Pen(aktiv ? T.Accent : i == ueber ? Color.FromArgb(160, T.Accent) : T.Line, aktiv ? 2.5f * Skala : 1f))
                        g.DrawPath(pen, p);
                }
            }
        }
    }
}
