/*
 * Builds the ordered list of places a user can jump to: shell namespace targets, every drive, a
 * settings URI and the user's standard folders. Each entry pairs a localized label from Texte with
 * a target string, and user folders are added only if they exist on disk, so the list length
 * varies by machine.
 */
using System; using System.Collections.Generic; using System.IO;
namespace DalnoNia {
    internal static class Systemorte {
        /// <summary>
        /// Name is the display label; Ziel holds a file-system path, a shell: moniker or a URI.
        /// </summary>
        public sealed class Ort { public string Name; public string Ziel; }
        public static List<Ort> Alle() {
            List<Ort> l = new List<Ort>();
            // Dieser PC: Shell-Namespace-GUID
            l.Add(new Ort { Name = Texte.Get("ort_diese_pc"), Ziel = @"shell:::{20D04FE0-3AEA-1069-A2D8-08002B30309D}" });
            // Adds to l only when the resolved folder exists, so an undefined folder, whose path
            // comes back empty, is skipped.
            Action<string, Environment.SpecialFolder> ordner = (k, h) => {
                string p = Environment.GetFolderPath(h);
                if (Directory.Exists(p)) l.Add(new Ort { Name = Texte.Get(k), Ziel = p });
            };
            foreach (DriveInfo d in DriveInfo.GetDrives()) {
                // Uses the generic local-drive text when the drive is not ready or its label is
                // blank; the catch covers VolumeLabel throwing.
                string art; try { art = d.IsReady && !string.IsNullOrWhiteSpace(d.VolumeLabel) ? d.VolumeLabel : Texte.Get("laufwerk_lokal"); }
                catch { art = Texte.Get("laufwerk_lokal"); }
                // A drive labelled "Data" at "D:\" is listed as "Data (D:)" while Ziel keeps
                // "D:\".
                l.Add(new Ort { Name = art + " (" + d.Name.TrimEnd('\\') + ")", Ziel = d.Name });
            }
            // Papierkorb, Systemsteuerung, Einstellungen, Netzwerk
            l.Add(new Ort { Name = Texte.Get("ort_papierkorb"), Ziel = @"shell:::{645FF040-5081-101B-9F08-00AA002F954E}" });
            l.Add(new Ort { Name = Texte.Get("ort_systemsteuerung"), Ziel = @"shell:::{26EE0668-A00A-44D7-9371-BEB064C98683}" });
            l.Add(new Ort { Name = Texte.Get("ort_einstellungen"), Ziel = "ms-settings:" });
            l.Add(new Ort { Name = Texte.Get("ort_netzwerk"), Ziel = @"shell:::{F02C1A0D-BE21-4350-88B0-7367FC96EF3C}" });
            // Benutzerordner
            ordner("ort_desktop", Environment.SpecialFolder.DesktopDirectory);
            ordner("ort_dokumente", Environment.SpecialFolder.Personal);
            // Downloads has no SpecialFolder value, so its path is built under the profile folder
            // and checked for existence before it is added.
            string dl = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            if (Directory.Exists(dl)) l.Add(new Ort { Name = Texte.Get("ort_downloads"), Ziel = dl });
            ordner("ort_bilder", Environment.SpecialFolder.MyPictures);
            ordner("ort_musik", Environment.SpecialFolder.MyMusic);
            ordner("ort_videos", Environment.SpecialFolder.MyVideos);
            return l;
        }
    }
}
