/*
 * A custom drop-down control that paints its current text and an arrow itself and shows its list
 * as a ContextMenuStrip. Werte holds the values reported through Gewaehlt. Texte_ holds optional
 * display texts with the same indices, and a missing text falls back to the value. Every user
 * choice, by menu or by arrow key, goes through Waehlen, which checks the range, stores the index,
 * repaints and raises Gewaehlt; setting Index only stores and repaints.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>
    /// Das Auswahlfeld im Stil des Themas: der gewählte Text mit einem Pfeil; ein Klick klappt die
    /// Liste als Menü auf, Pfeiltasten blättern. Gewaehlt meldet den Wert, den der Nutzer wählt;
    /// Index setzt still.
    /// </summary>
    internal sealed class LanvedorAuswahl : Control
    {
        public Thema T = Thema.DunkelT;
        /// <summary>
        /// When Grund is null, the area around the rounded box is cleared with the parent's back
        /// colour, or with T.Bg if there is no parent.
        /// </summary>
        public Color? Grund;
        public string[] Werte = new string[0], Texte_ = new string[0];
        public event Action<string> Gewaehlt;
        private int index;
        private bool ueber;

        /// <summary>
        /// No range check is done here; an index outside both arrays paints an empty text.
        /// </summary>
        public int Index { get { return index; } set { index = value; Invalidate(); } }

        public LanvedorAuswahl()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.Selectable, true);
            Cursor = Cursors.Hand;
        }

        private void Waehlen(int i)
        {
            // Indices outside Werte are ignored, which also covers an empty list.
            if (i < 0 || i >= Werte.Length) return;
            index = i;
            Invalidate();
            Gewaehlt?.Invoke(Werte[i]);
        }

        protected override void OnMouseEnter(EventArgs e) { ueber = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { ueber = false; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // MinimumSize makes the menu at least as wide as the control, and it opens directly
            // below the control.
            var m = new ContextMenuStrip { Renderer = new LanvedorMenue(T), ShowImageMargin = false, Font = Font, MinimumSize = new Size(Width, 0) };
            for (int i = 0; i < Werte.Length; i++)
            {
                // nr copies the loop variable so each item's handler selects its own index.
                int nr = i;
                var it = new ToolStripMenuItem(i < Texte_.Length ? Texte_[i] : Werte[i]) { Checked = i == index };
                it.Click += (a, b) => Waehlen(nr);
                m.Items.Add(it);
            }
            // The menu is built anew on every click, so it is disposed after closing. The disposal
            // is posted with BeginInvoke so the menu isn't torn down while its Closed event is
            // still running.
            m.Closed += (a, b) => BeginInvoke(new Action(m.Dispose));
            m.Show(this, new Point(0, Height));
        }

        /// <summary>
        /// Up and Down are claimed as input keys so that they reach OnKeyDown instead of moving the
        /// focus.
        /// </summary>
        protected override bool IsInputKey(Keys k) => k == Keys.Up || k == Keys.Down || base.IsInputKey(k);

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // At either end the clamped index equals the current one, so Gewaehlt fires again with
            // the same value. With no values, Down gives -1 and Up gives 0, and both are rejected
            // by Waehlen.
            if (e.KeyCode == Keys.Down) Waehlen(Math.Min(Werte.Length - 1, index + 1));
            else if (e.KeyCode == Keys.Up) Waehlen(Math.Max(0, index - 1));
            base.OnKeyDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Grund ?? (Parent != null ? Parent.BackColor : T.Bg));
            // k scales the radius, the padding and the arrow from a reference height of 36 pixels.
            float k = Height / 36f;
            var r = new RectangleF(0.5f, 0.5f, Width - 1, Height - 1);
            using (GraphicsPath p = LeistenZeichner.Rund(r, 6 * k))
            {
                using (var b = new SolidBrush(ueber ? T.Panel2 : T.Inset)) g.FillPath(b, p);
                using (var pen = new Pen(ueber || Focused ? T.Accent : T.Line)) g.DrawPath(pen, p);
            }
            string text = index >= 0 && index < Texte_.Length ? Texte_[index] : index >= 0 && index < Werte.Length ? Werte[index] : "";
            // The right 28 × k pixels are kept for the arrow, and a long text ends in an ellipsis
            // before them.
            int pfeil = (int)(28 * k);
            TextRenderer.DrawText(g, text, Font, new Rectangle((int)(10 * k), 0, Width - pfeil - (int)(10 * k), Height), Enabled ? T.Text : T.Text3,
                TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            float mx = Width - pfeil / 2f, my = Height / 2f;
            using (var pen = new Pen(T.Text2, Math.Max(1.2f, 1.6f * k)) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                g.DrawLines(pen, new[] { new PointF(mx - 4 * k, my - 2 * k), new PointF(mx, my + 2 * k), new PointF(mx + 4 * k, my - 2 * k) });
        }
    }
}
