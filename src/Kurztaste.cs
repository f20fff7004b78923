using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>Die systemweite Tastenkombination Strg + Alt + Leertaste für das Menü.</summary>
    internal sealed class Kurztaste : NativeWindow, IDisposable
    {
        private const int WM_HOTKEY = 0x0312, ID = 0x4C54;
        private const uint MOD_ALT = 0x1, MOD_CONTROL = 0x2, MOD_NOREPEAT = 0x4000, VK_SPACE = 0x20;

        [DllImport("user32.dll")] private static extern bool RegisterHotKey(IntPtr h, int id, uint mod, uint taste);
        [DllImport("user32.dll")] private static extern bool UnregisterHotKey(IntPtr h, int id);

        private readonly Action ausloesen;

        public Kurztaste(Action ausloesen)
        {
            this.ausloesen = ausloesen;
            CreateHandle(new CreateParams { Caption = "DalnoNia Kurztaste" });
        }

        /// <summary>Ist die Kombination gerade angemeldet?</summary>
        public bool Aktiv { get; private set; }

        /// <summary>Meldet die Kombination an oder ab; hält sie schon ein anderes Programm, bleibt Aktiv false.</summary>
        public void Setzen(bool an)
        {
            if (an == Aktiv || Handle == IntPtr.Zero) return;
            if (an) Aktiv = RegisterHotKey(Handle, ID, MOD_CONTROL | MOD_ALT | MOD_NOREPEAT, VK_SPACE);
            else { UnregisterHotKey(Handle, ID); Aktiv = false; }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_HOTKEY && m.WParam.ToInt32() == ID) ausloesen?.Invoke();
            base.WndProc(ref m);
        }

        public void Dispose()
        {
            Setzen(false);
            DestroyHandle();
        }
    }
}
