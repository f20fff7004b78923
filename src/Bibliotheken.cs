using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DalnoNia
{
    /// <summary>
    /// Eigene Symbol-Kategorien. Jede ist eine Kopie eines Ordners mit Symbolen unter Wurzel, damit
    /// ein Symbol bleibt, wenn sein Original-Ordner verschwindet. Quelle merkt sich das Original.
    /// </summary>
    internal static class Bibliotheken
    {
        private static readonly HashSet<string> Endungen = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { ".ico", ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".dll", ".exe", ".icl" };

        public static string Wurzel { get { return Path.Combine(Einstellungen.Ordner, "Bibliotheken"); } }

        /// <summary>Kopiert den Ordner unter Wurzel und gibt die neue Kategorie zurück.</summary>
        public static Kategorie Anlegen(string name, string quelle)
        {
            string ordner = FreierOrdner(name);
            Directory.CreateDirectory(ordner);
            Nachziehen(quelle, ordner);
            return new Kategorie { Name = name, Ordner = ordner, Quelle = quelle };
        }

        /// <summary>Kopiert, was in der Quelle neu ist, in die Kopie; die Anzahl der neuen Dateien.</summary>
        public static int Nachziehen(string quelle, string ordner)
        {
            if (string.IsNullOrEmpty(quelle) || !Directory.Exists(quelle)) return 0;
            int neu = 0;
            foreach (string datei in Directory.EnumerateFiles(quelle, "*.*", SearchOption.AllDirectories))
            {
                if (!Endungen.Contains(Path.GetExtension(datei))) continue;
                string ziel = Path.Combine(ordner, datei.Substring(quelle.TrimEnd('\\', '/').Length + 1));
                if (File.Exists(ziel)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(ziel));
                File.Copy(datei, ziel);
                neu++;
            }
            return neu;
        }

        /// <summary>Kategorien, deren Original-Ordner fehlt.</summary>
        public static List<Kategorie> OhneOriginal(Einstellungen e)
        {
            return e.Kategorien.Where(k => !string.IsNullOrEmpty(k.Quelle) && !Directory.Exists(k.Quelle)).ToList();
        }

        /// <summary>
        /// Ältere Einstellungen: eine Kategorie, die noch auf ihren Original-Ordner zeigt, bekommt
        /// ihre Kopie, und jede Zuweisung in diesen Ordner, auch in Stapeln, zeigt danach auf die
        /// Kopie. true, wenn sich etwas geändert hat.
        /// </summary>
        public static bool Pruefen(Einstellungen e)
        {
            bool geaendert = false;
            foreach (Kategorie k in e.Kategorien)
            {
                if (string.IsNullOrEmpty(k.Ordner) || Unter(k.Ordner, Wurzel) || !Directory.Exists(k.Ordner)) continue;
                string alt = k.Ordner;
                Kategorie kopie = Anlegen(k.Name, alt);
                k.Ordner = kopie.Ordner;
                k.Quelle = alt;
                foreach (var liste in new[] { e.Eintraege, e.MenueEintraege, e.MenueRechts })
                    Umbiegen(liste, alt, k.Ordner);
                geaendert = true;
            }
            return geaendert;
        }

        /// <summary>
        /// Eine einzelne Symboldatei von außerhalb wird nach Wurzel\Einzeln kopiert; eine
        /// Bibliotheks-Kennung oder eine Datei unter Wurzel bleibt, wie sie ist.
        /// </summary>
        public static string Sichern(string pfad)
        {
            if (string.IsNullOrEmpty(pfad) || Symbolbibliothek.IstKennung(pfad) || Unter(pfad, Wurzel)) return pfad;
            string datei = pfad, nummer = "";
            int komma = pfad.LastIndexOf(',');
            if (komma > 2 && int.TryParse(pfad.Substring(komma + 1), out _)) { datei = pfad.Substring(0, komma); nummer = pfad.Substring(komma); }
            if (!File.Exists(datei)) return pfad;
            string einzeln = Path.Combine(Wurzel, "Einzeln");
            Directory.CreateDirectory(einzeln);
            string ziel = Path.Combine(einzeln, Path.GetFileName(datei));
            // Eine andere Datei gleichen Namens bekommt einen freien Namen.
            for (int i = 2; File.Exists(ziel) && new FileInfo(ziel).Length != new FileInfo(datei).Length; i++)
                ziel = Path.Combine(einzeln, Path.GetFileNameWithoutExtension(datei) + " " + i + Path.GetExtension(datei));
            if (!File.Exists(ziel)) File.Copy(datei, ziel);
            return ziel + nummer;
        }

        /// <summary>false nur, wenn eine zugewiesene Datei fehlt.</summary>
        public static bool Vorhanden(string symbol)
        {
            if (string.IsNullOrEmpty(symbol) || Symbolbibliothek.IstKennung(symbol)) return true;
            string datei = Environment.ExpandEnvironmentVariables(symbol);
            int komma = datei.LastIndexOf(',');
            if (komma > 2 && int.TryParse(datei.Substring(komma + 1), out _)) datei = datei.Substring(0, komma);
            return File.Exists(datei);
        }

        private static void Umbiegen(List<Eintrag> liste, string alt, string neu)
        {
            if (liste == null) return;
            foreach (Eintrag x in liste)
            {
                if (!string.IsNullOrEmpty(x.Symbol) && Unter(x.Symbol, alt))
                    x.Symbol = Path.Combine(neu, x.Symbol.Substring(alt.TrimEnd('\\', '/').Length + 1));
                Umbiegen(x.Kinder, alt, neu);
            }
        }

        private static bool Unter(string pfad, string ordner)
        {
            string o = ordner.TrimEnd('\\', '/');
            return pfad.StartsWith(o + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
                || pfad.StartsWith(o + "\\", StringComparison.OrdinalIgnoreCase);
        }

        private static string FreierOrdner(string name)
        {
            string sauber = string.Concat((name ?? "").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)).Trim();
            if (sauber == "") sauber = "Kategorie";
            string ordner = Path.Combine(Wurzel, sauber);
            for (int i = 2; Directory.Exists(ordner); i++) ordner = Path.Combine(Wurzel, sauber + " " + i);
            return ordner;
        }
    }
}
