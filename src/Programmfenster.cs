/*
 * Finds the visible top-level application windows on the desktop and acts on them by executable
 * path: it lists running programs, toggles one program's window between front and minimized, and
 * asks a program's windows to close. Every entry point walks the windows with EnumWindows and
 * filters them through IstProgrammfenster. Each remaining window's process is then turned into a
 * full image path by Pfad. Paths are compared without regard to case, so the same file name in two
 * folders counts as two programs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace DalnoNia
{
    internal static class Programmfenster
    {
        private const int SW_RESTORE = 9;
        private const int SW_MINIMIZE = 6;
        private const int WM_CLOSE = 16;
        private const int PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        private const int GW_OWNER = 4;
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x80;
        private const int DWMWA_CLOAKED = 14;

        [DllImport("kernel32.dll")]
        private static extern IntPtr OpenProcess(int zugriff, bool erben, int pid);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr h);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool QueryFullProcessImageName(IntPtr h, int flags, StringBuilder name, ref int laenge);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr h, int art);

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr h, int cmd);

        [DllImport("user32.dll")]
        private static extern int GetWindowTextLength(IntPtr h);

        [DllImport("user32.dll")]
        private static extern void SwitchToThisWindow(IntPtr h, bool alt);

        /// <summary>
        /// Returns the full image path of the process, or null when the process cannot be opened or
        /// the query fails. laenge goes in as the buffer size (1024) and comes back as the number
        /// of characters written, which is why ToString takes that length. The handle is closed in
        /// finally on every path after a successful open.
        /// </summary>
        private static string Pfad(int pid)
        {
            IntPtr prozess = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, pid);
            if (prozess == IntPtr.Zero) return null;
            try
            {
                StringBuilder name = new StringBuilder(1024);
                int laenge = name.Capacity;
                return QueryFullProcessImageName(prozess, 0, name, ref laenge) ? name.ToString(0, laenge) : null;
            }
            finally { CloseHandle(prozess); }
        }

        private static bool IstProgrammfenster(IntPtr h)
        {
            // A window counts only if it is visible, has no owner window and has a non-empty
            // title; owned dialogs and untitled helper windows are dropped here.
            if (!Native.IsWindowVisible(h) || GetWindow(h, GW_OWNER) != IntPtr.Zero || GetWindowTextLength(h) == 0) return false;
            if ((Native.GetWindowLong(h, GWL_EXSTYLE) & WS_EX_TOOLWINDOW) != 0) return false;
            int verborgen = 0;
            // If the DWM query throws, verborgen stays 0 and the window is treated as not cloaked.
            try { Native.DwmGetWindowAttribute(h, DWMWA_CLOAKED, out verborgen, 4); } catch { }
            return verborgen == 0;
        }

        /// <summary>
        /// Returns the program windows whose process image path equals ziel, in the order
        /// EnumWindows reports them. It returns an empty list for blank input, a path that cannot
        /// be normalised, or a target not ending in .exe.
        /// </summary>
        public static List<IntPtr> Von(string ziel)
        {
            List<IntPtr> liste = new List<IntPtr>();
            if (string.IsNullOrWhiteSpace(ziel)) return liste;
            string exe;
            // Surrounding whitespace is trimmed first and quotes second, so a value like `
            // "%WINDIR%\app.exe" ` still resolves. Environment variables are expanded before
            // GetFullPath makes the path absolute.
            try { exe = Path.GetFullPath(Environment.ExpandEnvironmentVariables(ziel.Trim().Trim('"'))); }
            catch { return liste; }
            if (!exe.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) return liste;
            Dictionary<int, bool> pids = new Dictionary<int, bool>();
            Native.EnumWindows((h, x) =>
            {
                if (!IstProgrammfenster(h)) return true;
                int pid;
                Native.GetWindowThreadProcessId(h, out pid);
                bool passt;
                // The match result is cached per process id, so Pfad opens each process once even
                // when it owns several windows.
                if (!pids.TryGetValue(pid, out passt))
                {
                    passt = string.Equals(Pfad(pid), exe, StringComparison.OrdinalIgnoreCase);
                    pids[pid] = passt;
                }
                if (passt) liste.Add(h);
                return true;
            }, IntPtr.Zero);
            return liste;
        }

        /// <summary>
        /// Returns the distinct image paths of all processes that own at least one program window,
        /// ordered by ascending process id.
        /// </summary>
        public static List<string> AlleProgramme()
        {
            List<int> pids = new List<int>();
            Native.EnumWindows((h, x) =>
            {
                if (!IstProgrammfenster(h)) return true;
                int pid;
                Native.GetWindowThreadProcessId(h, out pid);
                if (!pids.Contains(pid)) pids.Add(pid);
                return true;
            }, IntPtr.Zero);
            pids.Sort();
            List<string> programme = new List<string>();
            foreach (int pid in pids)
            {
                string pfad = Pfad(pid);
                // Processes whose path cannot be read are skipped, and a second process of the
                // same executable adds nothing.
                if (string.IsNullOrEmpty(pfad) || programme.Contains(pfad, StringComparer.OrdinalIgnoreCase)) continue;
                string datei = Path.GetFileName(pfad).ToLowerInvariant();
                // These two host executables are excluded by lower-cased file name.
                if (datei == "applicationframehost.exe" || datei == "textinputhost.exe") continue;
                programme.Add(pfad);
            }
            return programme;
        }

        /// <summary>
        /// Returns false only when the target has no program window. Otherwise it returns true,
        /// even if bringing the window forward is refused.
        /// </summary>
        public static bool Umschalten(string ziel)
        {
            List<IntPtr> fenster = Von(ziel);
            if (fenster.Count == 0) return false;
            IntPtr vorne = Native.GetForegroundWindow();
            // The target acts as a toggle only when it has exactly one window that is already in
            // front and not minimized. With two or more windows, the first is always brought
            // forward instead.
            if (fenster.Count == 1 && fenster[0] == vorne && !Native.IsIconic(vorne))
            {
                ShowWindow(vorne, SW_MINIMIZE);
                return true;
            }
            IntPtr erstes = fenster[0];
            if (Native.IsIconic(erstes)) ShowWindow(erstes, SW_RESTORE);
            // SetForegroundWindow can be refused by the system's foreground rules, so
            // SwitchToThisWindow is tried as a fallback.
            if (!Native.SetForegroundWindow(erstes)) SwitchToThisWindow(erstes, true);
            return true;
        }

        /// <summary>
        /// Posts WM_CLOSE without waiting. Each program decides for itself whether to close, prompt
        /// or ignore the request.
        /// </summary>
        public static void Schliessen(string ziel)
        {
            foreach (IntPtr h in Von(ziel))
                Native.PostMessage(h, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
