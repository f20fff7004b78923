using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace DalnoNia
{
    /// <summary>Der Papierkorb als Eintrag im Dock und als Ziel für abgelegte Dateien.</summary>
    internal static class Papierkorb
    {
        private const string GUID = "{645FF040-5081-101B-9F08-00AA002F954E}";

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT op);

        /// <summary>Ist der Eintrag der Papierkorb (shell:::{645FF040-…})?</summary>
        public static bool Ist(Eintrag e)
        {
            string z = (e?.Ziel ?? "").Trim();
            return z.EndsWith(GUID, StringComparison.OrdinalIgnoreCase) && (z.StartsWith("shell:::", StringComparison.OrdinalIgnoreCase) || z.StartsWith("::"));
        }

        /// <summary>Verschiebt die Dateien über die Shell in den Papierkorb; still: ohne Rückfrage. true, wenn es geklappt hat.</summary>
        public static bool Verschieben(string[] dateien, IntPtr fenster, bool still)
        {
            if (dateien == null || dateien.Length == 0) return false;
            // FO_DELETE mit FOF_ALLOWUNDO; still dazu FOF_NOCONFIRMATION | FOF_SILENT | FOF_NOERRORUI.
            var op = new SHFILEOPSTRUCT
            {
                hwnd = fenster, wFunc = 3,
                pFrom = string.Join("\0", dateien.Select(d => d.TrimEnd('\\'))) + "\0\0",
                fFlags = (ushort)(0x40 | (still ? 0x10 | 0x4 | 0x400 : 0))
            };
            try { return SHFileOperation(ref op) == 0 && !op.fAnyOperationsAborted; }
            catch { return false; }
        }
    }
}
