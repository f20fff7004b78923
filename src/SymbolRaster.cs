/*
 * Draws a list of symbol keys as a grid of square tiles, with a vertical scroll bar measured in
 * pixels, and reports hover, selection and double-click. The owner fills Kennungen, supplies the
 * Bild and Tipp lookups and then calls Neu, which recomputes the scroll range. Painting, hit
 * testing and the wheel all use the same tile size and column count, derived from Skala and the
 * current width. Gewaehlt holds the selected key itself rather than an index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    // Eine Fläche, die die Symbole reihenweise anzeigt und reihenweise scrollt - die
    // Retro-Symbole werden pixelgenau vergrößert, die übrigen weich.
    internal sealed class SymbolRaster : Control
    {
        public Thema T = Thema.DunkelT;
        public List<string> Kennungen = new List<string>();
        public string Gewaehlt = "";
        /// <summary>
        /// Raised on a double-click over a tile. The selection has already been set by the
        /// mouse-down that precedes it.
        /// </summary>
        public event Action Doppelt;
        public Func<string, Bitmap> Bild;
        public Func<string, string> Tipp;

        private readonly VScrollBar leiste = new VScrollBar();
        private readonly ToolTip tipp = new ToolTip();
        /// <summary>
        /// Index of the tile under the mouse, or -1 when there is none.
        /// </summary>
        private int ueber = -1;
        public float Skala = 1f;
        private int Kachel { get { return (int)(60 * Skala); } }
        /// <summary>
        /// Columns that fit beside the scroll bar, never fewer than one. At Skala 1 with a width of
        /// 577 and a 17-pixel bar: (577 - 17) / 60 = 9.
        /// </summary>
        private int Spalten { get { return Math.Max(1, (Width - leiste.Width) / Kachel); } }

        public SymbolRaster()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            leiste.Dock = DockStyle.Right;
            leiste.Scroll += (_, __) => Invalidate();
            Controls.Add(leiste);
        }

        public void Neu()
        {
            // Rounds the row count up: 19 keys in 9 columns give (19 + 8) / 9 = 3 rows.
            int zeilen = (Kennungen.Count + Spalten - 1) / Spalten;
            // The range is in pixels, one tile height per row, so the bar's Value is used directly
            // as the drawing and hit-test offset.
            leiste.Maximum = Math.Max(0, zeilen * Kachel);
            leiste.LargeChange = Math.Max(1, Height);
            leiste.SmallChange = Kachel;
            // Resets to the top because the old offset may lie beyond the new content.
            leiste.Value = 0;
            // The bar is disabled when all rows fit in the visible height, and the wheel then does
            // nothing.
            leiste.Enabled = zeilen * Kachel > Height;
            Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (!leiste.Enabled) return;
            // Each wheel notch moves one row, upward for a positive Delta.
            int neu = leiste.Value - Math.Sign(e.Delta) * Kachel;
            // Maximum - LargeChange + 1 is the highest value the bar can reach by user scrolling.
            // Clamping to it keeps the wheel within the same limits as the bar.
            leiste.Value = Math.Max(0, Math.Min(leiste.Maximum - leiste.LargeChange + 1, neu));
            Invalidate();
        }

        private int Treffer(Point p)
        {
            // Column and row come from the pixel position, with the scroll offset added to Y.
            // Points right of the last whole column count as no tile.
            int s = p.X / Kachel;
            int zeile = (p.Y + leiste.Value) / Kachel;
            if (s >= Spalten) return -1;
            int index = zeile * Spalten + s;
            // Points below the last key, or in the empty cells of the last row, give -1.
            return index < 0 || index >= Kennungen.Count ? -1 : index;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            int index = Treffer(e.Location);
            // Repaints and updates the tooltip only when the hovered tile changes, not on every
            // move.
            if (index == ueber) return;
            ueber = index;
            Invalidate();
            // An empty text clears the tip when the mouse is over no tile or no Tipp lookup is
            // set.
            tipp.SetToolTip(this, index < 0 || Tipp == null ? "" : Tipp(Kennungen[index]));
        }

        protected override void OnMouseLeave(EventArgs e) { ueber = -1; Invalidate(); }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A click outside every tile takes focus but leaves Gewaehlt unchanged.
            Focus();
            int i = Treffer(e.Location);
            if (i >= 0) { Gewaehlt = Kennungen[i]; Invalidate(); }
        }
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (Treffer(e.Location) >= 0 && Doppelt != null) Doppelt();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(T.Panel);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            int kachel = Kachel;
            // The symbol fills 62 percent of the tile. At Skala 1 the tile is 60 pixels and the
            // symbol 37, which gives a centring offset of 11.
            int symbol = (int)(kachel * 0.62f);
            for (int i = 0; i < Kennungen.Count; i++)
            {
                int x = (i % Spalten) * kachel;
                int y = (i / Spalten) * kachel - leiste.Value;
                // Rows wholly above the view are skipped. Keys are laid out in order, so once a
                // tile starts below the bottom every later one does too, and the loop ends.
                if (y + kachel < 0) continue;
                if (y > Height) break;
                Rectangle rck = new Rectangle(x + 2, y + 2, kachel - 4, kachel - 4);
                bool gew = Kennungen[i] == Gewaehlt;
                // The selected tile gets a stronger fill and an outline, while the hovered tile
                // gets only a faint fill. The selected fill's alpha depends on whether the theme
                // is dark.
                if (gew || i == ueber)
                    using (GraphicsPath p = LeistenZeichner.Rund(rck, 6 * kachel / 56f))
                    using (SolidBrush br = new SolidBrush(Color.FromArgb(gew ? (T.Dunkel ? 80 : 55) : 30, T.Accent)))
                    { g.FillPath(br, p); if (gew) using (Pen rp = new Pen(T.Accent, 1.5f)) g.DrawPath(rp, p); }
                // Bild may return null, in which case only the tile background is drawn.
                Bitmap b = Bild == null ? null : Bild(Kennungen[i]);
                if (b != null)
                {
                    // Keys starting with bib:retro are scaled with nearest neighbour so their
                    // pixels stay sharp. The mode is set again for each tile because it varies per
                    // image.
                    g.InterpolationMode = Kennungen[i].StartsWith("bib:retro", StringComparison.Ordinal) ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic;
                    g.DrawImage(b, new Rectangle(x + (kachel - symbol) / 2, y + (kachel - symbol) / 2, symbol, symbol));
                }
            }
        }
    }
}
