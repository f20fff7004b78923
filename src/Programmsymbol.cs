/*
 * Produces the program icon at a requested pixel size by trying four sources in turn: an .ico file
 * next to the executable, the first icon embedded in the executable, a manifest resource named
 * app.ico, and finally a plain filled square. Each source that fails or throws falls through to
 * the next.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DalnoNia
{
    internal static class Programmsymbol
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint PrivateExtractIcons(string datei, int index, int cx, int cy, IntPtr[] icons, uint[] ids, uint anzahl, uint flags);

        public static Icon Holen(int groesse)
        {
            try
            {
                string datei = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "lanvedor-tray.ico");
                if (File.Exists(datei)) return new Icon(datei, groesse, groesse);
            }
            catch { }
            try
            {
                IntPtr[] icons = new IntPtr[1];
                // Icon.FromHandle does not take ownership of the handle, so the icon is cloned and
                // the extracted handle is destroyed before the clone is returned.
                if (PrivateExtractIcons(Application.ExecutablePath, 0, groesse, groesse, icons, null, 1, 0) > 0 && icons[0] != IntPtr.Zero)
                {
                    using (Icon roh = Icon.FromHandle(icons[0]))
                    {
                        Icon kopie = (Icon)roh.Clone();
                        Native.DestroyIcon(icons[0]);
                        return kopie;
                    }
                }
            }
            catch { }
            try
            {
                // If the resource is missing, the stream is null and the Icon constructor throws.
                // That lands in the catch, which draws the solid-colour square.
                using (Stream strom = typeof(Programmsymbol).Assembly.GetManifestResourceStream("app.ico"))
                    return new Icon(strom, groesse, groesse);
            }
            catch
            {
                using (Bitmap bild = new Bitmap(groesse, groesse))
                {
                    using (Graphics g = Graphics.FromImage(bild))
                        g.Clear(Color.FromArgb(24, 200, 255));
                    // As above: the clone owns its data, so the handle is destroyed here.
                    IntPtr h = bild.GetHicon();
                    using (Icon roh = Icon.FromHandle(h))
                    {
                        Icon kopie = (Icon)roh.Clone();
                        Native.DestroyIcon(h);
                        return kopie;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the icon at no less than 64 pixels and scales it to the requested size. A request
        /// for 16 therefore scales a 64-pixel image down rather than using the 16-pixel one. Both
        /// the icon and the intermediate bitmap are disposed, and the returned bitmap belongs to
        /// the caller.
        /// </summary>
        public static Bitmap Bild(int groesse)
        {
            using (Icon icon = Holen(Math.Max(groesse, 64)))
            using (Bitmap roh = icon.ToBitmap())
                return new Bitmap(roh, groesse, groesse);
        }
    }
}
