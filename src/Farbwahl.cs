/*
 * Shows a modal colour picker and returns the chosen colour as a lowercase "#rrggbb" code. Zeigen
 * builds a Fenster, runs it as a dialog and hands back Ergebnis only when the dialog ends with OK.
 * Inside the window the text box hex holds the current choice. Swatch clicks and the Windows
 * colour dialog only write into it, and every text change repaints the swatch highlight and the
 * preview. Code normalises typed text and is used both to validate the OK click and to decide what
 * to paint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>
    /// Der eigene Farbdialog: ein Feld fertiger Farben, der Farbcode zum Eintippen, „Eigene Farbe“
    /// über den Farbdialog von Windows und „Wie das Design“. Zeigen gibt "#rrggbb" zurück, "" für
    /// die Farbe des Designs oder null, wenn abgebrochen wurde.
    /// </summary>
    internal static class Farbwahl
    {
        public static string Zeigen(IWin32Window besitzer, Thema t, float skala, string titel, string vorher)
        {
            // The using disposes the form after ShowDialog returns, and Ergebnis is read before
            // that. Leaving by the Cancel button or the title bar close box ends with Cancel and
            // so gives null.
            using (var f = new Fenster(t, skala, titel, vorher))
                return f.ShowDialog(besitzer) == DialogResult.OK ? f.Ergebnis : null;
        }

        /// <summary>"#rrggbb" aus einem Farbcode mit oder ohne #, sonst null.</summary>
        private static string Code(string text)
        {
            // Trim runs before TrimStart, so "  #ABC123 " becomes "ABC123"; several leading '#'
            // are all removed.
            string h = (text ?? "").Trim().TrimStart('#');
            // Only exactly six hex digits pass: "ABC123" gives "#abc123", while "abc" or "abcdefg"
            // give null. Lowercasing makes the result match the x2 formatting used for swatches,
            // which OnPaint compares by plain string equality.
            return h.Length == 6 && int.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _) ? "#" + h.ToLowerInvariant() : null;
        }

        private sealed class Fenster : Form
        {
            /// <summary>
            /// Sixteen fixed swatches, shown as two rows of Spalten columns in this order, left to
            /// right and then top to bottom.
            /// </summary>
            private static readonly Color[] Farben =
            {
                Color.FromArgb(24, 200, 255), Color.FromArgb(0, 120, 212), Color.FromArgb(92, 107, 192), Color.FromArgb(136, 84, 208),
                Color.FromArgb(194, 57, 179), Color.FromArgb(232, 17, 35), Color.FromArgb(247, 99, 12), Color.FromArgb(255, 185, 0),
                Color.FromArgb(212, 175, 55), Color.FromArgb(16, 124, 16), Color.FromArgb(0, 178, 148), Color.FromArgb(3, 131, 135),
                Color.FromArgb(45, 125, 154), Color.FromArgb(122, 117, 116), Color.FromArgb(26, 31, 38), Color.FromArgb(255, 255, 255),
            };
            /// <summary>
            /// Feld is a swatch's side in unscaled pixels, and each cell adds a 6-pixel gap, so one
            /// step is 40.
            /// </summary>
            private const int Feld = 34, Spalten = 8;
            private readonly Thema t;
            private readonly float s;
            private readonly TextBox hex;
            /// <summary>
            /// Set only by the design button ("") or by the OK button (a normalised code);
            /// otherwise it stays null.
            /// </summary>
            public string Ergebnis;

            /// <summary>
            /// Scales a layout value by s and rounds it: with s = 1.5, P(34) is 51.
            /// </summary>
            private int P(float v) => (int)Math.Round(v * s);

            public Fenster(Thema t, float s, string titel, string vorher)
            {
                this.t = t; this.s = s;
                Text = titel; FormBorderStyle = FormBorderStyle.FixedDialog;
                MaximizeBox = false; MinimizeBox = false; StartPosition = FormStartPosition.CenterParent;
                BackColor = t.Bg; ForeColor = t.Text; ShowInTaskbar = false; AutoScaleMode = AutoScaleMode.None;
                // With AutoScaleMode None all scaling comes from s: the font is given in pixels
                // and every position goes through P.
                Font = new Font("Segoe UI", 12f * s, GraphicsUnit.Pixel);
                // The width is 20 + 8 × 40 + 14 = 354 before scaling.
                ClientSize = new Size(P(20 + Spalten * (Feld + 6) + 14), P(250));
                DoubleBuffered = true;
                // The title bar call needs a window handle, so it waits for HandleCreated.
                HandleCreated += (a, b) => Native.DunkleTitelleiste(Handle, t.Dunkel);
                // The controls start below the swatches: y = 24 + 2 × 40 = 104, while the second
                // swatch row ends at 16 + 40 + 34 = 90.
                int y = 24 + 2 * (Feld + 6);
                Controls.Add(new Label { Text = Texte.Get("farbe_hex"), Left = P(20), Top = P(y + 6), Width = P(110), Height = P(22), ForeColor = t.Text2 });
                // A previous value that isn't a valid code leaves the box empty at the start.
                hex = new TextBox { Text = Code(vorher) ?? "", Left = P(130), Top = P(y + 2), Width = P(110), BackColor = t.Inset, ForeColor = t.Text, BorderStyle = BorderStyle.FixedSingle };
                // Repaints on every keystroke so the highlighted swatch and the preview follow the
                // text.
                hex.TextChanged += (a, b) => Invalidate();
                Controls.Add(hex);
                // Buttons given DialogResult.None don't close the form by themselves; their Click
                // handlers decide.
                Dialoge.Knopf(this, t, s, Texte.Get("rf_eigen"), 20, y + 44, 160, DialogResult.None).Click += (a, b) => Eigene();
                Dialoge.Knopf(this, t, s, Texte.Get("farbe_design"), 190, y + 44, 160, DialogResult.None).Click += (a, b) => { Ergebnis = ""; DialogResult = DialogResult.OK; };
                Dialoge.Knopf(this, t, s, Texte.Get("abbrechen"), 110, y + 100, 120, DialogResult.Cancel);
                Dialoge.Knopf(this, t, s, Texte.Get("ok"), 240, y + 100, 110, DialogResult.None, true).Click += (a, b) =>
                {
                    string c = Code(hex.Text);
                    // An invalid code keeps the dialog open and selects the text for correction,
                    // because DialogResult stays unset.
                    if (c == null) { hex.Focus(); hex.SelectAll(); return; }
                    Ergebnis = c;
                    DialogResult = DialogResult.OK;
                };
            }

            /// <summary>
            /// Cell i sits in column i % 8 and row i / 8: for i = 9 that is x = 60 and y = 56
            /// before scaling.
            /// </summary>
            private RectangleF Kasten(int i) => new RectangleF(P(20 + i % Spalten * (Feld + 6)), P(16 + i / Spalten * (Feld + 6)), P(Feld), P(Feld));

            private void Eigene()
            {
                using (var d = new ColorDialog { FullOpen = true, AnyColor = true })
                {
                    string c = Code(hex.Text);
                    // The Windows dialog opens on the current code when that code is valid.
                    if (c != null) d.Color = ColorTranslator.FromHtml(c);
                    // On OK the colour goes into the box and repaints through TextChanged; this
                    // window stays open until its own OK.
                    if (d.ShowDialog(this) == DialogResult.OK) hex.Text = string.Format("#{0:x2}{1:x2}{2:x2}", d.Color.R, d.Color.G, d.Color.B);
                }
            }

            protected override void OnMouseClick(MouseEventArgs e)
            {
                // A click on a swatch only fills the box, and the choice still has to be confirmed
                // with OK.
                for (int i = 0; i < Farben.Length; i++)
                    if (Kasten(i).Contains(e.Location))
                        hex.Text = string.Format("#{0:x2}{1:x2}{2:x2}", Farben[i].R, Farben[i].G, Farben[i].B);
                base.OnMouseClick(e);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                string gewaehlt = Code(hex.Text);
                for (int i = 0; i < Farben.Length; i++)
                {
                    RectangleF r = Kasten(i);
                    // A swatch is marked when its code equals the normalised text, and it is drawn
                    // with a thicker accent border.
                    bool an = gewaehlt == string.Format("#{0:x2}{1:x2}{2:x2}", Farben[i].R, Farben[i].G, Farben[i].B);
                    using (GraphicsPath p = LeistenZeichner.Rund(r, 6 * s))
                    {
                        using (var b = new SolidBrush(Farben[i])) g.FillPath(b, p);
                        using (var pen = new Pen(an ? t.Accent : t.Line, an ? 3 * s : 1)) g.DrawPath(pen, p);
                    }
                }
                // Die Vorschau der eingetippten Farbe neben dem Farbcode.
                if (gewaehlt != null)
                    using (GraphicsPath p = LeistenZeichner.Rund(new RectangleF(hex.Right + P(12), hex.Top, P(60), hex.Height), 5 * s))
                    using (var b = new SolidBrush(ColorTranslator.FromHtml(gewaehlt)))
                        g.FillPath(b, p);
            }
        }
    }
}
