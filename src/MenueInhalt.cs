using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DalnoNia
{
    /// <summary>Das, was ein Eintrag im Popup anzeigt und startet: ein Stapel zeigt
    /// seine eigenen Kinder, ein Ordner liefert – begrenzt auf höchstens 40 Einträge – seinen
    /// Inhalt (Ordner zuerst, dann nach Namen).</summary>
    internal static class MenueInhalt
    {
        /// <summary>
        /// Cap on the number of folder entries that Kinder returns; stacks are not capped.
        /// </summary>
        public const int HOECHSTENS = 40;

        public static bool IstOrdner(Eintrag x)
        {
            // A separator is never a folder. A stack always counts as one, so it gets a submenu
            // arrow.
            if (x == null || x.IstTrenner) return false;
            if (x.IstStapel) return true;
            try
            {
                // Any error while resolving the target, such as an invalid path, counts as "not a
                // folder".
                return !string.IsNullOrEmpty(x.Ziel) &&
                    Directory.Exists(Environment.ExpandEnvironmentVariables(x.Ziel));
            }
            catch { return false; }
        }

        /// <summary>Die Kinder (gekürzt, in gekuerzt) – ohne Trenner; Stapel liefern ihre Einträge.</summary>
        public static List<Eintrag> Kinder(Eintrag x, out bool gekuerzt)
        {
            gekuerzt = false;
            // A stack returns a copy of its children, or an empty list if they are null. The
            // gekuerzt flag stays false.
            if (x.IstStapel) return (x.Kinder ?? new List<Eintrag>()).ToList();
            var erg = new List<Eintrag>();
            try
            {
                var di = new DirectoryInfo(Environment.ExpandEnvironmentVariables(x.Ziel));
                // One entry beyond the cap is read, so truncation can be detected without listing
                // the whole folder. For example, 41 hits give 40 entries and gekuerzt = true.
                var infos = di.EnumerateFileSystemInfos()
                    .Where(f => (f.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                    .OrderBy(f => (f.Attributes & FileAttributes.Directory) != 0 ? 0 : 1)
                    .ThenBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase)
                    .Take(HOECHSTENS + 1).ToList();
                gekuerzt = infos.Count > HOECHSTENS;
                foreach (var f in infos.Take(HOECHSTENS))
                    erg.Add(new Eintrag
                    {
                        Name = (f.Attributes & FileAttributes.Directory) != 0
                            ? f.Name : Path.GetFileNameWithoutExtension(f.Name),
                        Ziel = f.FullName
                    });
            }
            catch { }
            // A missing, null or unreadable target gives an empty list.
            return erg;
        }
    }
}
