/*
 * Shows a message in a borderless, theme-coloured window instead of the system message box. Show
 * picks the theme through the replaceable Design delegate (falling back to Thema.DunkelT if it
 * throws), takes the scale from the DPI of the monitor under the mouse, and shows the window
 * modally, owned when an owner is given. When Probe is set the window is handed to it instead of
 * being shown, and None is returned. Fenster sizes itself around the word-wrapped text, places the
 * buttons right-aligned, maps Escape and Return to buttons, and paints its header, icon circle and
 * border itself.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia {
    /// <summary>Flaches, randloses Ersatzfenster für die MessageBox nach dem aktiven Design.</summary>
    internal static class LanvedorMeldung {
        /// <summary>Test-Hook: erhält das Fenster, statt dass es angezeigt wird.</summary>
        internal static Action<Form> Probe;
        /// <summary>
        /// Same as the owned overload with no owner.
        /// </summary>
        public static DialogResult Show(string text, string titel, MessageBoxButtons knoepfe, MessageBoxIcon art) {
            return Show(null, text, titel, knoepfe, art);
        }
        public static DialogResult Show(IWin32Window besitzer, string text, string titel, MessageBoxButtons knoepfe, MessageBoxIcon art) {
            Thema t; try { t = Design(); } catch { t = Thema.DunkelT; }   // nie die alte OS-Box
            float s = Native.MonitorDpiVon(Cursor.Position) / 96f;        // Größe vom Monitor des Mauszeigers (v0.6.1)
            using (Fenster f = new Fenster(t, s, text, titel, knoepfe, art)) {
                // The using block disposes the window after the probe or the dialog returns.
                if (Probe != null) { Probe(f); return DialogResult.None; }
                return besitzer != null ? f.ShowDialog(besitzer) : f.ShowDialog();
            }
        }

        /// <summary>Injizierter Design-Zugriff, standardmäßig aus Einstellungen (Tests überschreiben).</summary>
        public static Func<Thema> Design = delegate { return Thema.Aus(Einstellungen.Laden().Design); };

        private sealed class Fenster : Form {
            private readonly Thema t; private readonly float s; private readonly string titel;
            private readonly string glyphe; private readonly Color farbe;
            /// <summary>
            /// Window width and header height in design units, scaled by P.
            /// </summary>
            private const int B = 440, KOPF = 44;
            /// <summary>
            /// Mouse-down point in the header; Point.Empty means no window drag.
            /// </summary>
            private Point zug;
            public Fenster(Thema t, float s, string text, string titel, MessageBoxButtons knoepfe, MessageBoxIcon art) {
                this.t = t; this.s = s; this.titel = titel;
                FormBorderStyle = FormBorderStyle.None; StartPosition = FormStartPosition.CenterScreen;
                ShowInTaskbar = false; TopMost = true; AutoScaleMode = AutoScaleMode.None; KeyPreview = true;
                BackColor = t.Panel; ForeColor = t.Text; Text = titel;
                Font = new Font("Segoe UI", 13.5f * s, GraphicsUnit.Pixel);
                SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                bool frage = art == MessageBoxIcon.Question;
                bool warn = art == MessageBoxIcon.Warning || art == MessageBoxIcon.Error;
                // Questions, warnings/errors and all other kinds each get their own glyph;
                // warnings and errors are drawn in a fixed warm colour instead of the accent.
                glyphe = frage ? "\uE9CE" : warn ? "\uE7BA" : "\uE946";
                farbe = warn ? Color.FromArgb(232, 160, 56) : t.Accent;

                // Text column starts at 76 and is 440 - 76 - 24 = 340 units wide; its height is
                // measured with word wrap and is at least 40 units.
                int txtL = 76, txtW = B - txtL - 24;
                Size sz = TextRenderer.MeasureText(text, Font, new Size(P(txtW), 2000), TextFormatFlags.WordBreak);
                int txtH = Math.Max(P(40), sz.Height + P(4));
                Label lbl = new Label { Text = text, Left = P(txtL), Top = P(64), Width = P(txtW), Height = txtH,
                    BackColor = Color.Transparent, ForeColor = t.Text, Font = Font };
                Controls.Add(lbl);
                // Height converted back to design units; the buttons sit at this y, and the client
                // area adds 56 units for them and the margin.
                int hoehe = 64 + (int)(txtH / s) + 22;
                ClientSize = new Size(P(B), P(hoehe + 38 + 18));

                // Only YesNo and OKCancel get two buttons; every other button set shows OK alone.
                var liste = knoepfe == MessageBoxButtons.YesNo
                    ? new[] { (Texte.Get("ja"), DialogResult.Yes, true), (Texte.Get("nein"), DialogResult.No, false) }
                    : knoepfe == MessageBoxButtons.OKCancel
                      ? new[] { (Texte.Get("ok"), DialogResult.OK, true), (Texte.Get("abbrechen"), DialogResult.Cancel, false) }
                      : new[] { (Texte.Get("ok"), DialogResult.OK, true) };
                // Placed right to left: the first button ends 20 units from the right edge (at
                // 300), the second 10 units further left (at 170).
                int bx = B - 20;
                foreach (var (txt, dr, akzent) in liste) {
                    bx -= 120;
                    LanvedorKnopf b = new LanvedorKnopf { Text = txt, Haupt = akzent, T = t,
                        Left = P(bx), Top = P(hoehe), Width = P(120), Height = P(36), Font = Font, Grund = t.Panel };
                    b.Click += delegate { DialogResult = dr; Close(); };
                    Controls.Add(b);
                    if (akzent) AcceptButton = null;
                    bx -= 10;
                }
                CancelButton = null;
                // KeyPreview lets the window see keys first: Escape picks the last button (No,
                // Cancel, or the only OK), Return picks the first.
                KeyDown += delegate(object sender, KeyEventArgs e) {
                    if (e.KeyCode == Keys.Escape) { DialogResult = liste.Length > 1 ? liste[liste.Length - 1].Item2 : liste[0].Item2; Close(); }
                    else if (e.KeyCode == Keys.Return) { DialogResult = liste[0].Item2; Close(); }
                };
                // Only presses in the header start a drag.
                MouseDown += delegate(object sender, MouseEventArgs e) {                  // Titelleiste zum Ziehen
                    if (e.Y < P(KOPF)) zug = e.Location; else zug = Point.Empty;
                };
                MouseMove += delegate(object sender, MouseEventArgs e) {
                    // Moves the window by the mouse offset from the press point.
                    if (e.Button == MouseButtons.Left && zug != Point.Empty) { Location = new Point(Left + e.X - zug.X, Top + e.Y - zug.Y); }
                };
                HandleCreated += delegate {                  // abgerundete Fensterecken (Windows 11)
                    int rund = 2;
                    try { Native.DwmSetWindowAttribute(Handle, 33, ref rund, 4); } catch { }
                };
            }
            /// <summary>
            /// Converts design units to pixels with the window's scale.
            /// </summary>
            private int P(float v) { return (int)Math.Round(v * s); }
            /// <summary>
            /// Paints a soft accent glow from the top-left, the program icon and title in the
            /// header, a fading accent line under the header, the tinted icon circle, and a thin
            /// accent border.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e) {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath gp = new GraphicsPath()) {
                    gp.AddEllipse(-Width * 0.3f, -Height * 0.9f, Width * 1.1f, Height * 1.5f);
                    using (PathGradientBrush glanz = new PathGradientBrush(gp)) {
                        glanz.CenterColor = Color.FromArgb(t.Leuchten ? 50 : 24, t.Accent);
                        glanz.SurroundColors = new[] { Color.FromArgb(0, t.Accent) };
                        g.FillPath(glanz, gp);
                    }
                }
                using (Bitmap b = Programmsymbol.Bild(P(24)))
                    g.DrawImage(b, new Rectangle(P(16), P(10), P(24), P(24)));       // Programmsymbol links im Kopf
                using (Font f = new Font("Segoe UI Semibold", 13.5f * s, GraphicsUnit.Pixel))
                    TextRenderer.DrawText(g, titel, f, new Rectangle(P(48), 0, Width - P(60), P(KOPF)), t.Text,
                        TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
                using (LinearGradientBrush akz = new LinearGradientBrush(new Rectangle(0, 0, Width, 2),
                        Color.FromArgb(170, t.Accent), Color.FromArgb(0, t.Accent), 0f))
                    g.FillRectangle(akz, 0, P(KOPF) - 1, Width, Math.Max(1, P(1)));
                RectangleF kr = new RectangleF(P(22), P(62), P(38), P(38));
                using (SolidBrush hb = new SolidBrush(Color.FromArgb(40, farbe))) g.FillEllipse(hb, kr);
                using (Pen rp = new Pen(Color.FromArgb(160, farbe), Math.Max(1f, s))) g.DrawEllipse(rp, kr);
                using (Font gf = new Font("Segoe MDL2 Assets", 17f * s, GraphicsUnit.Pixel))
                    TextRenderer.DrawText(g, glyphe, gf, Rectangle.Round(kr), farbe,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                using (Pen rp2 = new Pen(Color.FromArgb(140, t.Accent), Math.Max(1f, s))) g.DrawRectangle(rp2, 0, 0, Width - 1, Height - 1);
            }
        }
    }
}
