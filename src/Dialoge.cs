/*
 * Builds small modal dialogs in the theme's colours, with every position and size given in
 * unscaled units and multiplied by the factor sk. Rahmen creates the fixed, centred form with a
 * pixel-sized font. Knopf places a themed button that sets the form's DialogResult when clicked.
 * Frage combines both into a one-line text prompt that returns the trimmed entry or null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalnoNia
{
    // Kleine Eingabedialoge und Knöpfe im einheitlichen Stil des Themas.
    internal static class Dialoge
    {
        public static string Frage(IWin32Window besitzer, Thema t, float sk, string titel, string frage, string vorgabe)
        {
            // The using disposes the form and its controls once ShowDialog returns, and tb.Text is
            // read in the return expression before that happens.
            using (Form f = Rahmen(t, sk, titel, 420, 140))
            {
                f.Controls.Add(new Label { Text = frage, Left = (int)(20 * sk), Top = (int)(16 * sk), Width = (int)(380 * sk), Height = (int)(22 * sk), ForeColor = t.Text2 });
                TextBox tb = new TextBox { Text = vorgabe ?? "", Left = (int)(20 * sk), Top = (int)(42 * sk), Width = (int)(380 * sk), BackColor = t.Inset, ForeColor = t.Text, BorderStyle = BorderStyle.FixedSingle };
                f.Controls.Add(tb);
                // Both buttons close the dialog through DialogResult, and OK is drawn as the main
                // button. At sk 1.5 the OK button lands at x 420 and y 138 and is 180 wide.
                Knopf(f, t, sk, Texte.Get("ok"), 280, 92, 120, DialogResult.OK, true);
                Knopf(f, t, sk, Texte.Get("abbrechen"), 150, 92, 120, DialogResult.Cancel, false);
                // Focus and selection are set on Shown, after the form is visible, so typing
                // replaces the default text at once.
                f.Shown += (_, __) => { tb.Focus(); tb.SelectAll(); };
                // Setting DialogResult on a modal form closes it, so Enter confirms just like the
                // OK button.
                tb.KeyDown += (_, e) => { if (e.KeyCode == Keys.Return) f.DialogResult = DialogResult.OK; };
                // Cancel, closing the window or any other result gives null. OK gives the text
                // with surrounding whitespace removed, which may be empty.
                return f.ShowDialog(besitzer) == DialogResult.OK ? tb.Text.Trim() : null;
            }
        }

        public static Form Rahmen(Thema t, float sk, string titel, int w, int h)
        {
            Form f = new Form
            {
                Text = titel, FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterParent,
                BackColor = t.Bg, ForeColor = t.Text, ShowInTaskbar = false,
                AutoScaleMode = AutoScaleMode.None, Font = new Font("Segoe UI", 12f * sk, GraphicsUnit.Pixel),
                ClientSize = new Size((int)(w * sk), (int)(h * sk))
            };
            // The title bar can only be styled once a window handle exists, so the call is hooked
            // to HandleCreated.
            f.HandleCreated += (_, __) => Native.DunkleTitelleiste(f.Handle, t.Dunkel);
            return f;
        }

        public static LanvedorKnopf Knopf(Form f, Thema t, float sk, string text, int x, int y, int w, DialogResult ergebnis, bool haupt = false)
        {
            LanvedorKnopf b = new LanvedorKnopf { Text = text, Left = (int)(x * sk), Top = (int)(y * sk), Width = (int)(w * sk), Height = (int)(32 * sk), Haupt = haupt, T = t, Font = f.Font };
            // With DialogResult.None no handler is attached, so the caller wires its own action
            // and the form stays open.
            if (ergebnis != DialogResult.None)
                b.Click += (_, __) => f.DialogResult = ergebnis;
            f.Controls.Add(b);
            return b;
        }
    }
}
