using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>
    /// "Senden an > DalnoNia": die Verknüpfung im SendTo-Ordner und die Übergabe der Pfade an das laufende Exemplar.
    /// </summary>
    internal static class SendenAn
    {
        /// <summary>
        /// The file name is the label Explorer shows under "Send to"; Vorhanden and Setzen both use
        /// this path.
        /// </summary>
        private static string Verknuepfung =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SendTo), "DalnoNia.lnk");

        public static bool Vorhanden => File.Exists(Verknuepfung);

        /// <summary>Im Test (Umgebungsvariable LANVEDOR_TASKPRO_DATEN) keine fremden Verknüpfungen anlegen!</summary>
        public static void Setzen(bool an)
        {
            // When this environment variable is set, the shortcut is neither created nor removed.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN"))) return;
            try
            {
                if (!an)
                {
                    if (File.Exists(Verknuepfung)) File.Delete(Verknuepfung);
                    return;
                }
                // WScript.Shell is bound late through dynamic. CreateShortcut writes nothing to
                // disk until Save runs.
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                dynamic k = shell.CreateShortcut(Verknuepfung);
                k.TargetPath = Application.ExecutablePath;
                // Explorer appends the sent paths after this marker, and AusArgumenten reads them
                // from there.
                k.Arguments = "--hinzu";
                k.WorkingDirectory = Path.GetDirectoryName(Application.ExecutablePath);
                k.IconLocation = Application.ExecutablePath + ",0";
                k.Description = "DalnoNia";
                k.Save();
            }
            catch { }
        }

        // ---------- Eingangsordner: die einfache Übergabe ----------
        // Ein weiteres Exemplar legt die Pfade hier ab; das laufende Exemplar holt die Ablage und hängt sie an.
        private static string Eingang => Path.Combine(Einstellungen.Ordner, "eingang");

        public static void Ablegen(IEnumerable<string> pfade)
        {
            Directory.CreateDirectory(Eingang);
            // Each handover goes into its own GUID-named file, so instances writing at the same
            // time cannot overwrite each other's list.
            File.WriteAllLines(Path.Combine(Eingang, Guid.NewGuid().ToString("N") + ".txt"), pfade, Encoding.UTF8);
        }

        /// <summary>Alle abgelegten Pfadlisten nehmen, in der Reihenfolge des Eintreffens; leere Zeilen entfallen.</summary>
        public static List<string> Abholen()
        {
            var ausbeute = new List<string>();
            if (!Directory.Exists(Eingang)) return ausbeute;
            // Creation time gives the arrival order. OrderBy is stable, so files with equal times
            // keep the order GetFiles returned.
            foreach (string datei in Directory.GetFiles(Eingang, "*.txt").OrderBy(File.GetCreationTimeUtc))
            {
                try
                {
                    string[] zeilen = File.ReadAllLines(datei, Encoding.UTF8);
                    // A file whose read or delete throws is not taken, so it is tried again on
                    // the next call.
                    File.Delete(datei);
                    // Blank and whitespace-only lines are dropped. Kept lines are not trimmed.
                    ausbeute.AddRange(zeilen.Where(x => x.Trim() != ""));
                }
                catch { }
            }
            return ausbeute;
        }

        /// <summary>Die Pfade nach "--hinzu" in den Startargumenten.</summary>
        public static List<string> AusArgumenten(string[] args)
        {
            // Only the first "--hinzu" counts. Without it the result is empty.
            int i = Array.IndexOf(args, "--hinzu");
            if (i < 0) return new List<string>();
            return args.Skip(i + 1).Where(a => !a.StartsWith("--")).ToList();
        }
    }
}
