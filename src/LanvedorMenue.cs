using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>Zeichnet jedes Kontextmenü des Programms in den Farben des Themas.</summary>
    internal sealed class LanvedorMenue : ToolStripProfessionalRenderer
    {
        private readonly Thema t;

        public LanvedorMenue(Thema t) { this.t = t; RoundedEdges = false; }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            using (var b = new SolidBrush(t.Panel)) e.Graphics.FillRectangle(b, e.AffectedBounds);
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            using (var p = new Pen(t.Line)) e.Graphics.DrawRectangle(p, 0, 0, e.ToolStrip.Width - 1, e.ToolStrip.Height - 1);
        }

        protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
        {
            using (var b = new SolidBrush(t.Panel)) e.Graphics.FillRectangle(b, e.AffectedBounds);
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            if (!e.Item.Selected || !e.Item.Enabled) return;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            var r = new RectangleF(3, 1, e.Item.Width - 6, e.Item.Height - 2);
            using (GraphicsPath p = LeistenZeichner.Rund(r, 4))
            using (var b = new SolidBrush(Color.FromArgb(t.Dunkel ? 70 : 45, t.Accent)))
                e.Graphics.FillPath(b, p);
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // Eine eigene Farbe des Eintrags (Kaufen, Update) bleibt; sonst Text oder grau.
            bool eigen = e.Item.ForeColor != Control.DefaultForeColor && e.Item.ForeColor != SystemColors.ControlText;
            e.TextColor = !e.Item.Enabled ? t.Text3 : eigen ? e.Item.ForeColor : t.Text;
            base.OnRenderItemText(e);
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            int y = e.Item.Height / 2;
            using (var p = new Pen(t.Line)) e.Graphics.DrawLine(p, 8, y, e.Item.Width - 8, y);
        }

        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle r = e.ImageRectangle;
            using (var p = new Pen(t.Accent, 2f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                e.Graphics.DrawLines(p, new[] { new PointF(r.X + r.Width * 0.2f, r.Y + r.Height * 0.52f), new PointF(r.X + r.Width * 0.42f, r.Y + r.Height * 0.75f), new PointF(r.X + r.Width * 0.8f, r.Y + r.Height * 0.28f) });
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            e.ArrowColor = e.Item != null && !e.Item.Enabled ? t.Text3 : t.Text2;
            base.OnRenderArrow(e);
        }
    }
}
