using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia {
    internal sealed class LanvedorKnopf : Control {
        public Thema T = Thema.DunkelT;
        public bool Haupt, Menue, Aktiv;
        public string Glyphe = "";
        public string Drei3;                                        // Name eines 3D-Symbols in Bilder (null: aus der Glyphe)
        public Image Bild;                                           // Gerätefotos (v0.4.3), sonst Glyphe
        private bool ueber, unten;
        public Color? Grund;                                        // Zielhintergrund der Rundungen (Kombi-Innenfläche, v0.4.7)
        /// <summary>
        /// Looked up again on every access; without Drei3 the name is derived from Glyphe, and null
        /// means no 3D image.
        /// </summary>
        private Image Drei3Bild { get { return Drei.Bild(Drei3 ?? Drei.Name(Glyphe)); } }
        public LanvedorKnopf() {
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
            Cursor = Cursors.Hand;
        }
        protected override void OnMouseEnter(EventArgs e) { ueber = true; Invalidate(); }
        protected override void OnMouseLeave(EventArgs e) { ueber = unten = false; Invalidate(); }
        protected override void OnMouseDown(MouseEventArgs e) { unten = true; Invalidate(); }
        protected override void OnMouseUp(MouseEventArgs e) { unten = false; Invalidate(); base.OnMouseUp(e); }
        protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }
        protected override void OnPaint(PaintEventArgs e) {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            // Clearing to the colour behind the button makes the corners outside the rounded shape
            // blend in: Grund first, then the parent's colour, then the theme background.
            g.Clear(Grund ?? (Parent != null ? Parent.BackColor : T.Bg));
            // Scale from the 36 px design height, e.g. 54 px gives 1.5.
            float k = Height / 36f;                                   // DPI-Skalierung
            // The half-pixel inset keeps antialiased edges inside the control.
            RectangleF r = new RectangleF(0.5f, 0.5f, Width - 1, Height - 1);
            // Menu buttons are fully drawn here and return before the normal button path.
            if (Menue) {                                                // seitliche Leiste: Leuchtband links wie der Sidebar-Seitenkopf
                if (Aktiv || ueber) {
                    using (GraphicsPath gp = LeistenZeichner.Rund(r, 7 * k))
                    using (LinearGradientBrush br = new LinearGradientBrush(new RectangleF(0, 0, Width, Height),
                           Color.FromArgb(Aktiv ? 70 : 28, T.Accent), Color.FromArgb(Aktiv ? 18 : 10, T.Accent), 0f))
                        g.FillPath(br, gp);
                }
                if (Aktiv) {
                    using (SolidBrush sb = new SolidBrush(T.Accent))
                        g.FillRectangle(sb, 0, Height * 0.22f, Math.Max(2f, 3f * k), Height * 0.56f);
                }
                int gx = (int)(14 * k), gr = (int)(22 * k);
                // 3D-Symbol nach Art Win11-Stabilitätsanzeiger (v0.3.1)
                Image b3 = Drei3Bild;
                if (b3 != null) Drei.Malen(g, b3, new RectangleF(gx, (Height - 22 * k) / 2, 22 * k, 22 * k), ueber, T);
                else if (Glyphe != "") {
                    using (Font fg = new Font("Segoe MDL2 Assets", 15f * k, GraphicsUnit.Pixel))
                        TextRenderer.DrawText(g, Glyphe, fg, new Rectangle(gx, 0, gr, Height),
                            (Aktiv || ueber) ? T.Accent : T.Text2,
                            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                }
                // Whenever Glyphe is set the text is shifted past the symbol column, even if a 3D
                // image was drawn in it instead.
                int tx = Glyphe != "" ? gx + gr + (int)(10 * k) : gx;
                TextRenderer.DrawText(g, Text, Font, new Rectangle(tx, 0, Width - tx - 4, Height),
                    Enabled ? T.Text : T.Text3, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
                return;
            }
            Color baseC = Haupt ? (ueber ? T.AccentH : T.Accent) : (ueber ? T.Panel2 : T.Panel);
            // The pressed state overrides the hover colour.
            if (unten) baseC = Haupt ? T.AccentH : T.Inset;
            using (GraphicsPath gp = LeistenZeichner.Rund(r, 6 * k)) {
                // The top colour is 28 lighter per channel, capped at 255; the 90° gradient runs
                // from it at the top to baseC at the bottom.
                Color hell = Color.FromArgb(Math.Min(255, baseC.R + 28), Math.Min(255, baseC.G + 28), Math.Min(255, baseC.B + 28));
                using (LinearGradientBrush br = new LinearGradientBrush(new RectangleF(0, 0, Width, Height), hell, baseC, 90f))
                    g.FillPath(br, gp);
                if (ueber && !unten) {
                    // The old clip is restored afterwards so the sheen stays inside the rounded
                    // shape and the border is not clipped.
                    Region alt = g.Clip;
                    g.SetClip(gp, CombineMode.Intersect);
                    using (LinearGradientBrush glanz = new LinearGradientBrush(new RectangleF(0, 0, Width, Height),
                            Color.FromArgb(0, Color.White), Color.FromArgb(0, Color.White), 105f)) {
                        // Sheen peaks in the middle with alpha 36 on dark themes, 60 otherwise.
                        glanz.InterpolationColors = new ColorBlend {
                            Colors = new[] { Color.FromArgb(0, Color.White), Color.FromArgb(T.Dunkel ? 36 : 60, Color.White), Color.FromArgb(0, Color.White) },
                            Positions = new[] { 0f, .5f, 1f } };
                        g.FillRectangle(glanz, 0, 0, Width, Height);
                    }
                    g.Clip = alt;
                    alt.Dispose();
                }
                using (Pen p = new Pen(Haupt ? Color.FromArgb(120, T.AccentH) : (ueber ? Color.FromArgb(140, T.Accent) : T.Line)))
                    g.DrawPath(p, gp);
            }
            Color fg2 = !Enabled ? T.Text3 : (Haupt ? T.OnAccent : T.Text);
            // Order of precedence: photo, then 3D symbol, then glyph, then plain centred text.
            if (Bild != null) {                                          // Gerätefoto, skaliert (v0.4.3)
                int bw = (int)(24 * k), gx = (int)(10 * k), gap = (int)(10 * k);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(Bild, new Rectangle(gx, (Height - bw) / 2, bw, bw));
                TextRenderer.DrawText(g, Text, Font, new Rectangle(gx + bw + gap, 0, Width - gx - bw - (int)(14 * k), Height),
                    fg2, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                return;
            }
            if (Drei3Bild is Image d3) {                                // 3D-Symbol vor dem Text (v0.3.1)
                float sz = 20 * k; int gap3 = string.IsNullOrEmpty(Text) ? 0 : (int)(8 * k);
                Size tw = TextRenderer.MeasureText(g, Text ?? "", Font, Size.Empty, TextFormatFlags.NoPadding);
                // Symbol and text are centred as one block; if wider than the button, the left
                // margin never drops below 8k.
                int blockW = (int)sz + gap3 + (string.IsNullOrEmpty(Text) ? 0 : tw.Width), sx = Math.Max((int)(8 * k), (Width - blockW) / 2);
                // When pressed, the symbol moves down by k and shows no hover effect.
                Drei.Malen(g, d3, new RectangleF(sx, (Height - sz) / 2 + (unten ? k : 0), sz, sz), ueber && !unten, T);
                if (!string.IsNullOrEmpty(Text)) TextRenderer.DrawText(g, Text, Font, new Rectangle(sx + (int)sz + gap3, 0, Width - sx - (int)sz - gap3 - 4, Height),
                    fg2, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                return;
            }
            if (Glyphe != "") {                                          // Symbol/Signatur vor dem Text (DPI-skaliert)
                using (Font fg = new Font("Segoe MDL2 Assets", 14f * k, GraphicsUnit.Pixel)) {
                    Size gs = TextRenderer.MeasureText(g, Glyphe, fg, Size.Empty, TextFormatFlags.NoPadding);
                    Size tw = TextRenderer.MeasureText(g, Text, Font, Size.Empty, TextFormatFlags.NoPadding);
                    int gap2 = (int)(8 * k), blockW = gs.Width + gap2 + tw.Width;
                    // Same centring rule as for the 3D symbol.
                    int x0 = Math.Max((int)(8 * k), (Width - blockW) / 2);
                    TextRenderer.DrawText(g, Glyphe, fg, new Rectangle(x0, 0, gs.Width, Height),
                        Haupt ? T.OnAccent : (ueber ? T.Accent : T.Text2), TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                    TextRenderer.DrawText(g, Text, Font, new Rectangle(x0 + gs.Width + gap2, 0, Width - x0 - gs.Width - gap2 - 4, Height),
                        fg2, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                }
                return;
            }
            TextRenderer.DrawText(g, Text, Font, Rectangle.Round(r), fg2,
                TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
