using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>
    /// Gleitende Fenster ohne Farbschlüssel: UpdateLayeredWindow mit 32-bit-PBGRA und echter
    /// Alpha-Schicht. So entstehen weiche Kanten und transparente Bildbereiche ohne Farbränder.
    /// Beim Leiste-Fenster steuert das Bild zugleich die Klickzone: Bereiche, die transparent sind,
    /// lässt Windows einfach durch.
    /// </summary>
    internal static class Schicht
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct PT { public int X; public int Y; }
        [StructLayout(LayoutKind.Sequential)]
        private struct SZ { public int CX; public int CY; }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BLEND { public byte Op, Flags, Alpha, Format; }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UpdateLayeredWindow(IntPtr h, IntPtr ziel, ref PT ort, ref SZ groesse,
            IntPtr quelle, ref PT qOrt, int farbe, ref BLEND blend, int flags);
        [DllImport("user32.dll")] private static extern IntPtr GetDC(IntPtr h);
        [DllImport("user32.dll")] private static extern int ReleaseDC(IntPtr h, IntPtr dc);
        [DllImport("gdi32.dll")] private static extern IntPtr CreateCompatibleDC(IntPtr dc);
        [DllImport("gdi32.dll")] private static extern bool DeleteDC(IntPtr dc);
        [DllImport("gdi32.dll")] private static extern IntPtr SelectObject(IntPtr dc, IntPtr obj);

        /// <summary>Setzt ein 32-bit-Bild mit Alpha als Inhalt des (noch unsichtbaren) Fensters.</summary>
        public static void Setzen(Form f, Bitmap bmp, Point ort)
        {
            // Screen DC as the reference for the memory DC and as the target DC passed to
            // UpdateLayeredWindow.
            IntPtr schirm = GetDC(IntPtr.Zero);
            IntPtr speicher = CreateCompatibleDC(schirm);
            IntPtr hBmp = IntPtr.Zero, alt = IntPtr.Zero;
            try
            {
                // Transparent black as the background keeps the bitmap's per-pixel alpha in the
                // HBITMAP.
                hBmp = bmp.GetHbitmap(Color.FromArgb(0));
                alt = SelectObject(speicher, hBmp);
                var groesse = new SZ { CX = bmp.Width, CY = bmp.Height };
                var pos = new PT { X = ort.X, Y = ort.Y };
                var quelle = new PT { X = 0, Y = 0 };
                // AC_SRC_ALPHA expects premultiplied pixels; constant Alpha 255 leaves opacity to
                // the per-pixel alpha alone.
                var blend = new BLEND { Op = 0, Flags = 0, Alpha = 255, Format = 1 }; // AC_SRC_ALPHA
                UpdateLayeredWindow(f.Handle, schirm, ref pos, ref groesse, speicher,
                    ref quelle, 0, ref blend, 2); // ULW_ALPHA
            }
            finally
            {
                // Cleanup also runs when GetHbitmap or the native call throws.
                ReleaseDC(IntPtr.Zero, schirm);
                // The old object is selected back first because a bitmap still selected into a DC
                // cannot be deleted.
                if (hBmp != IntPtr.Zero) { SelectObject(speicher, alt); Native.DeleteObject(hBmp); }
                DeleteDC(speicher);
            }
        }
    }
}
