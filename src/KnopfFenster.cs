/*
 * Draws a small button into a borderless layered window and keeps it above another window without
 * ever taking focus. The owner calls ZeigenBei with a screen rectangle whenever the spot changes,
 * and Verstecken when it should disappear. The theme is fetched through the delegate on every
 * call, so a theme change shows at the next draw. The image is rendered into a premultiplied-alpha
 * bitmap and handed to Schicht.Setzen rather than painted in OnPaint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>Das kleine schwebende Fenster des Task-Pro-Knopfs in einer fremden Titelleiste.</summary>
    internal sealed class KnopfFenster : Form
    {
        private readonly Func<Thema> thema;

        public KnopfFenster(Func<Thema> thema)
        {
            this.thema = thema;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "DalnoNia Knopf";
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // Layered, nie aktiv, oben, nicht in der Taskleiste.
                cp.ExStyle |= 0x80000 | 0x08000000 | 0x8 | 0x80;
                return cp;
            }
        }

        protected override bool ShowWithoutActivation => true;

        protected override void WndProc(ref Message m)
        {
            // Answering WM_MOUSEACTIVATE with MA_NOACTIVATE lets a click reach the button while
            // the window underneath keeps the focus.
            if (m.Msg == Native.WM_MOUSEACTIVATE) { m.Result = (IntPtr)Native.MA_NOACTIVATE; return; }
            base.WndProc(ref m);
        }

        /// <summary>Zeigt den Knopf im Rechteck r (Bildschirm) vor dem Zielfenster.</summary>
        public void ZeigenBei(Rectangle r, IntPtr zielfenster)
        {
            // An empty rectangle hides the button instead of creating a bitmap of zero size.
            if (r.Width <= 0 || r.Height <= 0) { Verstecken(); return; }
            Thema t = thema();
            Bounds = r;
            using (var bm = new Bitmap(r.Width, r.Height, PixelFormat.Format32bppPArgb))
            {
                using (Graphics g = Graphics.FromImage(bm))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    // Everything scales with the height: at 32 pixels s is 1, the square is 20 ×
                    // 20 in the middle, and the three bars start 4, 8.4 and 12.8 pixels into it.
                    float s = r.Height / 32f;
                    var feld = new RectangleF(r.Width / 2f - 10 * s, r.Height / 2f - 10 * s, 20 * s, 20 * s);
                    using (GraphicsPath p = LeistenZeichner.Rund(feld, 5 * s))
                    using (var b = new LinearGradientBrush(feld, t.AccentH, t.Accent, 90f))
                        g.FillPath(b, p);
                    // Drei kleine Balken: die Leiste, die der Knopf öffnet.
                    using (var b = new SolidBrush(t.OnAccent))
                        for (int i = 0; i < 3; i++) g.FillRectangle(b, feld.X + 4 * s + i * 4.4f * s, feld.Y + 7 * s, 3 * s, 6 * s);
                }
                // The window is shown first if hidden, and then the drawn image is set at the
                // top-left corner of r.
                if (!Visible) Show();
                Schicht.Setzen(this, bm, r.Location);
            }
            // Each call sets the topmost order and the bounds again without activating the window.
            Native.SetWindowPos(Handle, Native.HWND_TOPMOST, r.X, r.Y, r.Width, r.Height, 0x0010);   // SWP_NOACTIVATE
        }

        public void Verstecken()
        {
            if (Visible) Hide();
        }
    }
}
