using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>
    /// Zwei oder drei Möglichkeiten nebeneinander, die gewählte hervorgehoben. Ein Klick auf ein
    /// Feld wählt es und meldet den Wert; Index setzt still.
    /// </summary>
    internal sealed class LanvedorUmschalter : Control
    {
        public Thema T = Thema.DunkelT;
        public Color? Grund;
        public string[] Werte = new string[0], Texte_ = new string[0];
        public event Action<string> Gewaehlt;
        private int index, ueber = -1;

        public int Index { get { return index; } set { index = value; Invalidate(); } }

        public LanvedorUmschalter()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.Selectable, true);
            Cursor = Cursors.Hand;
        }

        private int Feld(Point p) => Werte.Length == 0 ? -1 : Math.Max(0, Math.Min(Werte.Length - 1, p.X * Werte.Length / Math.Max(1, Width)));

        protected override void OnMouseMove(MouseEventArgs e) { int f = Feld(e.Location); if (f != ueber) { ueber = f; Invalidate(); } base.OnMouseMove(e); }
        protected override void OnMouseLeave(EventArgs e) { ueber = -1; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            int f = Feld(e.Location);
            if (f >= 0 && f != index)
            {
                index = f;
                Invalidate();
                Gewaehlt?.Invoke(Werte[f]);
            }
            base.OnMouseClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Grund ?? (Parent != null ? Parent.BackColor : T.Bg));
            float k = Height / 36f;
            var r = new RectangleF(0.5f, 0.5f, Width - 1, Height - 1);
            using (GraphicsPath p = LeistenZeichner.Rund(r, 6 * k))
            {
                using (var b = new SolidBrush(T.Inset)) g.FillPath(b, p);
                using (var pen = new Pen(T.Line)) g.DrawPath(pen, p);
            }
            if (Werte.Length == 0) return;
            float w = (Width - 4 * k) / Werte.Length;
            for (int i = 0; i < Werte.Length; i++)
            {
                var f = new RectangleF(2 * k + i * w, 2 * k, w, Height - 4 * k);
                if (i == index || i == ueber)
                    using (GraphicsPath p = LeistenZeichner.Rund(RectangleF.Inflate(f, -k, 0), 5 * k))
                    using (var b = new SolidBrush(i == index ? T.Accent : T.Panel2)) g.FillPath(b, p);
                TextRenderer.DrawText(g, i < Texte_.Length ? Texte_[i] : Werte[i], Font, Rectangle.Round(f),
                    i == index ? T.OnAccent : (Enabled ? T.Text : T.Text3),
                    TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
        }
    }
}
