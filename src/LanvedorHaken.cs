using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>
    /// Das Häkchen im Stil des Themas: ein runder Kasten, daneben der Text, der bei Bedarf
    /// umbricht. Geaendert meldet nur, was der Nutzer umschaltet, nicht einen Wert, den der
    /// Aufbau der Seite setzt.
    /// </summary>
    internal sealed class LanvedorHaken : Control
    {
        public Thema T = Thema.DunkelT;
        public Color? Grund;
        public event Action<bool> Geaendert;
        private bool an, ueber;

        public bool An { get { return an; } set { an = value; Invalidate(); } }

        public LanvedorHaken()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.Selectable, true);
            Cursor = Cursors.Hand;
        }

        protected override void OnMouseEnter(EventArgs e) { ueber = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { ueber = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }

        protected override void OnClick(EventArgs e)
        {
            an = !an;
            Invalidate();
            Geaendert?.Invoke(an);
            base.OnClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space) OnClick(EventArgs.Empty);
            base.OnKeyDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Grund ?? (Parent != null ? Parent.BackColor : T.Bg));
            // Der Kasten ist eine Textzeile hoch, auf jeder Zeilenhöhe gleich groß.
            float k = Font.Height / 18f;
            float kasten = 18 * k;
            var r = new RectangleF(2 * k, (Height - kasten) / 2f, kasten, kasten);
            using (GraphicsPath p = LeistenZeichner.Rund(r, 4 * k))
            {
                using (var b = new SolidBrush(an ? (ueber ? T.AccentH : T.Accent) : T.Inset)) g.FillPath(b, p);
                using (var pen = new Pen(an ? T.Accent : (ueber ? T.Accent : T.Line), Math.Max(1f, k))) g.DrawPath(pen, p);
            }
            if (an)
                using (var pen = new Pen(T.OnAccent, Math.Max(1.5f, 2f * k)) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
                    g.DrawLines(pen, new[] { new PointF(r.X + kasten * 0.24f, r.Y + kasten * 0.52f), new PointF(r.X + kasten * 0.43f, r.Y + kasten * 0.72f), new PointF(r.X + kasten * 0.78f, r.Y + kasten * 0.3f) });
            int tx = (int)(r.Right + 10 * k);
            TextRenderer.DrawText(g, Text, Font, new Rectangle(tx, 0, Width - tx, Height), Enabled ? T.Text : T.Text3,
                TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
    }
}
