/*
 * Queries the Windows taskbar through Win32 calls: whether auto-hide is switched on, via
 * SHAppBarMessage, and the screen rectangle of the main taskbar window, found by its class name
 * Shell_TrayWnd.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using static DalnoNia.Native;

namespace DalnoNia
{
    internal static class Taskleiste
    {
        /// <summary>
        /// Field order and types must match the Win32 structure; cbSize tells the shell which
        /// layout it receives.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public uint uCallbackMessage;
            public uint uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        [DllImport("shell32.dll")]
        private static extern IntPtr SHAppBarMessage(uint msg, ref APPBARDATA d);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string klasse, string titel);

        // Wählt der Nutzer die Eigenschaft „Automatisch ausblenden“?
        public static bool Automatisch()
        {
            APPBARDATA info = new APPBARDATA();
            info.cbSize = Marshal.SizeOf(typeof(APPBARDATA));
            // Only the lowest bit is tested, so other state flags in the result are ignored.
            return (SHAppBarMessage(4, ref info).ToInt64() & 1) != 0;      // ABM_GETSTATE, ABS_AUTOHIDE
        }

        // Die belegten Streifen der Taskleiste und ihre sichtbare Kante.
        public static Rectangle Rahmen(out int kante)
        {
            // Assigned first so the out value is set even when an empty rectangle is returned.
            kante = TaskleistenRand();
            IntPtr tb = FindWindow("Shell_TrayWnd", null);
            // An empty rectangle means the window was not found, its bounds could not be read, or
            // they are empty; callers should test IsEmpty.
            if (tb == IntPtr.Zero || !GetWindowRect(tb, out RECT r) || r.Leer) return Rectangle.Empty;
            // FromLTRB turns edges into size: edges (0,1032,1920,1080) give width 1920 and height
            // 48.
            return Rectangle.FromLTRB(r.L, r.T, r.R, r.B);
        }
    }
}
