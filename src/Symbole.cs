/*
 * Turns entries and targets into bitmaps and launches entries. Von(string) asks the Windows shell
 * for the icon of a path, folder, shell name or protocol and caches it by target. Von(Eintrag)
 * prefers the entry's own symbol, either a library key or a file read by AusDatei, before falling
 * back to stack, separator or target icons. AusDatei and InOrdner understand the "file,N" form for
 * icons inside .dll, .exe and .icl files. All loads share one case-insensitive cache that
 * Vergessen empties; file results are stored under a "datei:" prefix. Prozessname and Starten are
 * small helpers for window processes and launching.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace DalnoNia
{
    // Symbole fuer die Eintraege: aus der mitgelieferten Bibliothek, aus einer Datei
    // oder vom System fuer das Ziel selbst.
    internal static class Symbole
    {
        private const uint SHGFI_SYSICONINDEX = 0x4000;
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const int SHIL_EXTRALARGE = 2;
        private const int SIIGBF_BIGGERSIZEOK = 0x1;
        private const int SIIGBF_ICONONLY = 0x4;

        /// <summary>
        /// Cache shared by Von(string) and AusDatei, with keys compared without case. AusDatei
        /// stores failed loads as null, so they are not retried until Vergessen is called.
        /// </summary>
        private static readonly Dictionary<string, Bitmap> Speicher = new Dictionary<string, Bitmap>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> BildEndungen = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { ".ico", ".png", ".jpg", ".jpeg", ".bmp", ".gif" };
        private static readonly HashSet<string> SammelEndungen = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { ".dll", ".exe", ".icl" };

        public static Bitmap Von(string ziel)
        {
            // A null target is treated like an empty one, so it has a cache key.
            ziel = ziel ?? "";
            Bitmap bmp;
            if (Speicher.TryGetValue(ziel, out bmp)) return bmp;
            // Laden runs only on a cache miss, and its result stays until Vergessen even if the
            // file changes later.
            bmp = Laden(ziel);
            Speicher[ziel] = bmp;
            return bmp;
        }

        public static void Vergessen() { Speicher.Clear(); }

        // Das Bild eines Eintrags: die zugeordnete Datei/Kennung geht vor - auch ein
        // Eigenes, vom Nutzer ausgewählte Symbol.
        public static Bitmap Von(Eintrag e)
        {
            // An own symbol that cannot be read from file falls through to the defaults below
            // instead of leaving the entry blank.
            if (!string.IsNullOrEmpty(e.Symbol))
            {
                if (Symbolbibliothek.IstKennung(e.Symbol))
                    return Symbolbibliothek.Bild(e.Symbol);
                Bitmap af = AusDatei(e.Symbol);
                if (af != null) return af;
            }
            // Stacks always get the same library folder symbol and separators a drawn bar,
            // whatever their target.
            if (e.IstStapel) return Symbolbibliothek.Bild("bib:modern/ordner-tuerkis-zu");
            if (e.IstTrenner) return TrennerBild();
            return Von(e.Ziel);
        }

        // Ein Bild ist eine Einzeldatei, eine Sammeldatei wie .dll oder .exe erwartet die
        // Nummer des Symbols - Format "Datei,N".
        public static Bitmap AusDatei(string kennung)
        {
            Bitmap zw;
            if (Speicher.TryGetValue("datei:" + kennung, out zw)) return zw;
            Bitmap bmp = null;
            try
            {
                string pfad = kennung;
                int nummer = -1;
                // Only a comma after the third character counts, and only if an integer follows
                // it. "shell32.dll,4" gives path shell32.dll and number 4, while a trailing
                // non-number leaves the whole string as the path.
                int komma = kennung.LastIndexOf(',');
                int nr;
                if (komma > 2 && int.TryParse(kennung.Substring(komma + 1), out nr))
                {
                    pfad = kennung.Substring(0, komma);
                    nummer = nr;
                }
                // Variables are expanded only after the number has been split off, so the number
                // is read from the unexpanded text.
                pfad = Environment.ExpandEnvironmentVariables(pfad);
                string endung = Path.GetExtension(pfad);
                // A given number forces extraction from the file whatever its extension. A .dll,
                // .exe or .icl without a number uses the icon at index 0.
                if (nummer >= 0 || SammelEndungen.Contains(endung))
                {
                    IntPtr[] gro = new IntPtr[1];
                    // Only the large icon is requested. A zero count or a null handle leaves bmp
                    // null.
                    if (Native.ExtractIconEx(pfad, Math.Max(0, nummer), gro, null, 1) > 0 && gro[0] != IntPtr.Zero)
                    {
                        using (Icon ico = Icon.FromHandle(gro[0]))
                        {
                            bmp = ico.ToBitmap();
                            // The native handle is released here, after the bitmap has been made
                            // from it.
                            Native.DestroyIcon(gro[0]);
                        }
                    }
                }
                else if (endung.Equals(".ico", StringComparison.OrdinalIgnoreCase))
                {
                    // Asks for the frame of the .ico file that is closest to 256 by 256.
                    using (Icon ico = new Icon(pfad, 256, 256))
                        bmp = ico.ToBitmap();
                }
                else if (BildEndungen.Contains(endung))
                {
                    using (FileStream fs = File.OpenRead(pfad))
                    using (Image img = Image.FromStream(fs))
                        bmp = new Bitmap(img, 64, 64);
                }
            }
            catch { bmp = null; }
            // Nulls are cached just like bitmaps, including for files whose extension matches none
            // of the branches above.
            Speicher["datei:" + kennung] = bmp;
            return bmp;
        }

        // Alle Bilder und Symbole eines Ordners als einzelne Kennungen.
        public static List<string> InOrdner(string ordner, int hoechstens = 800)
        {
            List<string> liste = new List<string>();
            try
            {
                // Subfolders are searched too. An exception anywhere ends the search and returns
                // what was collected so far.
                foreach (string datei in Directory.EnumerateFiles(ordner, "*.*", SearchOption.AllDirectories))
                {
                    // hoechstens caps the total number of keys, and each icon inside a collection
                    // file counts separately.
                    if (liste.Count >= hoechstens) break;
                    string endung = Path.GetExtension(datei);
                    if (BildEndungen.Contains(endung))
                        liste.Add(datei);
                    else if (SammelEndungen.Contains(endung))
                    {
                        // Called with index -1 and no arrays, ExtractIconEx returns the icon
                        // count. Each icon becomes a "file,N" key that AusDatei can read back.
                        int anzahl = Native.ExtractIconEx(datei, -1, null, null, 0);
                        for (int i = 0; i < anzahl && liste.Count < hoechstens; i++)
                            liste.Add(datei + "," + i.ToString());
                    }
                }
            }
            catch { }
            return liste;
        }

        private static Bitmap trenner;
        /// <summary>
        /// Resolves a target to an icon through the system image list. For targets not on disk it
        /// first tries settings links, shell names and protocol handlers, then uses the generic
        /// icon for the extension or folder.
        /// </summary>
        private static Bitmap Laden(string ziel)
        {
            string pfad = Environment.ExpandEnvironmentVariables(ziel);
            uint attr = SHGFI_SYSICONINDEX;
            uint dateiattr = 0;
            if (!File.Exists(pfad) && !Directory.Exists(pfad))
            {
                // UWP-Einträge und ms-settings: lassen sich über ihr Protokoll/App abbilden.
                if (pfad.StartsWith("ms-settings", StringComparison.OrdinalIgnoreCase))
                {
                    // Settings links use the settings app's icon, taken first from its shell name
                    // and otherwise from its program file under the Windows folder.
                    Bitmap s = ShellBild("shell:AppsFolder\\windows.immersivecontrolpanel_cw5n1h2txyewy!microsoft.windows.immersivecontrolpanel")
                        ?? AusDatei(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "ImmersiveControlPanel\\SystemSettings.exe"));
                    if (s != null) return s;
                }
                if (pfad.StartsWith("shell:", StringComparison.OrdinalIgnoreCase) || pfad.StartsWith("::{", StringComparison.Ordinal))
                {
                    Bitmap s = ShellBild(pfad);
                    if (s != null) return s;
                }
                // Targets like "mailto:x", with a scheme of at least two characters and no
                // backslash, are treated as protocols. The length limit keeps drive letters such
                // as "C:" out.
                int dp = pfad.IndexOf(':');
                if (dp > 1 && !pfad.Contains("\\"))
                {
                    string zust = Zustaendig(pfad.Substring(0, dp));
                    // The handler's program is loaded recursively. It exists on disk, so that call
                    // takes the real-file path.
                    if (zust != null && File.Exists(zust))
                    { Bitmap sub = Laden(zust); if (sub != null) return sub; }
                }
                // A missing path ending in a backslash gets the generic folder icon. Anything else
                // gets the generic icon for its extension, or for .exe when it has none, so
                // "D:\tool.txt" becomes "x.txt".
                if (pfad.EndsWith("\\")) { pfad = "ordner"; dateiattr = FILE_ATTRIBUTE_DIRECTORY; }
                else pfad = Path.HasExtension(pfad) ? "x" + Path.GetExtension(pfad) : "x.exe";
                // With this flag the shell uses only the name and attributes and does not touch
                // the disk, so the names set above need not exist.
                attr |= SHGFI_USEFILEATTRIBUTES;
            }

            Native.SHFILEINFO info = new Native.SHFILEINFO();
            // This first call only fills info.iIcon, the icon's index in the system image list.
            Native.SHGetFileInfo(pfad, dateiattr, ref info, Marshal.SizeOf(info), attr);

            // Großes Symbol (48 px) aus der Systemliste holen, wenn vorhanden.
            try
            {
                Guid iid = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950"); // IImageList
                IntPtr listePtr;
                // A zero return means the extra-large list is available.
                if (Native.SHGetImageList(SHIL_EXTRALARGE, ref iid, out listePtr) == 0)
                {
                    IntPtr hi = Native.ImageList_GetIcon(listePtr, info.iIcon, 0);
                    if (hi != IntPtr.Zero)
                    {
                        using (Icon ico = Icon.FromHandle(hi))
                        {
                            Bitmap b = ico.ToBitmap();
                            Native.DestroyIcon(hi);
                            return b;
                        }
                    }
                }
            }
            catch { }

            // sonst das reguläre große Symbol.
            info = new Native.SHFILEINFO();
            // The second call drops the index flag and asks for the large icon handle itself. It
            // keeps the file-attribute flag for targets that are not on disk.
            Native.SHGetFileInfo(pfad, dateiattr, ref info, Marshal.SizeOf(info), (attr & ~SHGFI_SYSICONINDEX) | SHGFI_ICON | SHGFI_LARGEICON);
            if (info.hIcon != IntPtr.Zero)
            {
                using (Icon ico = Icon.FromHandle(info.hIcon))
                {
                    Bitmap b = ico.ToBitmap();
                    Native.DestroyIcon(info.hIcon);
                    return b;
                }
            }
            // If both attempts fail, the generic application icon is returned.
            return SystemIcons.Application.ToBitmap();
        }

        private static Bitmap TrennerBild()
        {
            // The separator bitmap is built once, and every later call returns the same instance.
            if (trenner != null) return trenner;
            trenner = new Bitmap(64, 64);
            using (Graphics g = Graphics.FromImage(trenner))
            using (SolidBrush b = new SolidBrush(Color.FromArgb(160, 128, 128, 128)))
                g.FillRectangle(b, 30, 6, 4, 52);
            return trenner;
        }

        private static string Zustaendig(string protokoll)
        {
            try
            {
                uint len = 1024;
                StringBuilder sb = new StringBuilder((int)len);
                // Asks the system which program opens the protocol. A zero return means sb holds
                // its path; anything else, or an exception, gives null.
                if (Native.AssocQueryString(0, 2 /* ASSOCSTR_EXECUTABLE */, protokoll, "open", sb, ref len) == 0)
                    return sb.ToString();
            }
            catch { }
            return null;
        }

        // Bild aus dem Shell-System: der Name wird wie in den Explorer eingetippt
        // (shell:AppsFolder\..., ::{GUID}) - klappt auch für UWP-Einstellungsseiten.
        private static Bitmap ShellBild(string name)
        {
            try
            {
                // Requests a 64-pixel icon-only image and accepts a larger one. A non-zero result
                // or a null handle gives null.
                Guid ifid = new Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b");
                Native.IShellItemImageFactory fabrik;
                if (Native.SHCreateItemFromParsingName(name, IntPtr.Zero, ref ifid, out fabrik) != 0 || fabrik == null) return null;
                IntPtr h;
                if (fabrik.GetImage(new Native.SIZE { cx = 64, cy = 64 }, SIIGBF_BIGGERSIZEOK | SIIGBF_ICONONLY, out h) != 0 || h == IntPtr.Zero)
                    return null;
                try
                {
                    // The pixels are read through the raw bits and wrapped as 32-bit ARGB so alpha
                    // is kept. They are then copied with new Bitmap, so the result outlives the
                    // locked bits and the deleted handle.
                    using (Bitmap halb = Image.FromHbitmap(h))
                    {
                        Rectangle hr = new Rectangle(0, 0, halb.Width, halb.Height);
                        System.Drawing.Imaging.BitmapData bd = halb.LockBits(hr, System.Drawing.Imaging.ImageLockMode.ReadOnly, halb.PixelFormat);
                        try
                        {
                            using (Bitmap kopie = new Bitmap(bd.Width, bd.Height, bd.Stride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, bd.Scan0))
                                return new Bitmap(kopie);
                        }
                        finally { halb.UnlockBits(bd); }
                    }
                }
                finally { Native.DeleteObject(h); }
            }
            catch { return null; }
        }

        /// <summary>
        /// Maps a window handle to its process name plus ".exe", cached by process id. A process
        /// that cannot be read gives an empty string, which is cached as well.
        /// </summary>
        public static string Prozessname(IntPtr h)
        {
            int pid;
            Native.GetWindowThreadProcessId(h, out pid);
            string name;
            if (Namen.TryGetValue(pid, out name)) return name;
            try { using (Process p = Process.GetProcessById(pid)) name = p.ProcessName + ".exe"; }
            catch { name = ""; }
            // The cache is emptied completely once it holds more than 500 ids, so it cannot grow
            // without bound. The current id is added right after.
            if (Namen.Count > 500) Namen.Clear();
            Namen[pid] = name;
            return name;
        }
        private static readonly Dictionary<int, string> Namen = new Dictionary<int, string>();

        public static void Starten(Eintrag e)
        {
            // Variables in the target are expanded. Launching goes through the shell, so
            // documents, folders and links open with their handler.
            string ziel = Environment.ExpandEnvironmentVariables(e.Ziel);
            ProcessStartInfo si = new ProcessStartInfo(ziel) { UseShellExecute = true };
            if (!string.IsNullOrWhiteSpace(e.Argumente)) si.Arguments = e.Argumente;
            // Only an existing file gets its own folder as the working directory.
            if (File.Exists(ziel)) si.WorkingDirectory = Path.GetDirectoryName(ziel);
            // Start can return null when the shell starts no new process, and the null-conditional
            // call skips Dispose then.
            Process.Start(si)?.Dispose();
        }
    }
}
