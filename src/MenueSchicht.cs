using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>
    /// Grundlage der Menüfenster: ein randloses, schwebendes Fenster ohne Taskleisteneintrag,
    /// dessen Inhalt ein fertiges Bild mit Alpha ist (Schicht.Setzen). Mit NieAktivieren nimmt es
    /// nie den Fokus.
    /// </summary>
    internal class MenueSchicht : Form
    {
        protected virtual bool NieAktivieren => true;

        public MenueSchicht()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            KeyPreview = true;
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // WS_EX_LAYERED | WS_EX_TOOLWINDOW | WS_EX_TOPMOST, dazu WS_EX_NOACTIVATE nach Wunsch.
                cp.ExStyle |= 0x80000 | 0x80 | 0x8 | (NieAktivieren ? 0x08000000 : 0);
                return cp;
            }
        }

        protected override bool ShowWithoutActivation => NieAktivieren;

        protected override void WndProc(ref Message m)
        {
            if (NieAktivieren && m.Msg == Native.WM_MOUSEACTIVATE)
            {
                m.Result = (IntPtr)Native.MA_NOACTIVATE;
                return;
            }
            base.WndProc(ref m);
        }

        /// <summary>Setzt das fertige Bild als Inhalt und das Fenster an den Ort.</summary>
        protected void Bild(Bitmap bild, Point ort)
        {
            Schicht.Setzen(this, bild, ort);
        }
    }
}
