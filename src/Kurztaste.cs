using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>Die systemweite Tastenkombination Strg + Alt + Leertaste für das Menü.</summary>
    internal sealed class Kurztaste : IDisposable
    {
        private const int WM_HOTKEY = 0x0312, ID = 0x4C54;
        private const uint MOD_ALT = 0x1, MOD_CONTROL = 0x2, MOD_NOREPEAT = 0x4000, VK_SPACE = 0x20;

        [DllImport("user32.dll")] private static extern bool RegisterHotKey(IntPtr h, int id, uint mod, uint taste);
        [DllImport("user32.dll")] private static extern bool UnregisterHotKey(IntPtr h, int id);

        /// <summary>Ein unsichtbares Fenster, das die Meldung der Tastenkombination empfängt.</summary>
        private sealed class Empfaenger : Control
        {
            public Action Gedrueckt;
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_HOTKEY && m.WParam.ToInt32() == ID) Gedrueckt?.Invoke();
                base.WndProc(ref m);
            }
        }

        private readonly Empfaenger empfaenger;

        public Kurztaste(Action ausloesen)
        {
            empfaenger = new Empfaenger { Gedrueckt = ausloesen, Visible = false };
            empfaenger.CreateControl();
        }

        /// <summary>Ist die Kombination gerade angemeldet?</summary>
        public bool Aktiv { get; private set; }

        /// <summary>Meldet die Kombination an oder ab; hält sie schon ein anderes Programm, bleibt Aktiv false.</summary>
        public void Setzen(bool an)
        {
            if (an == Aktiv || empfaenger.IsDisposed) return;
            if (an) Aktiv = RegisterHotKey(empfaenger.Handle, ID, MOD_CONTROL | MOD_ALT | MOD_NOREPEAT, VK_SPACE);
            else { UnregisterHotKey(empfaenger.Handle, ID); Aktiv = false; }
        }

        public void Dispose()
        {
            Setzen(false);
            empfaenger.Dispose();
        }
    }
}
