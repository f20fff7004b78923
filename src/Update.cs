using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace DalnoNia
{
    /// <summary>
    /// Neue Versionen: fragt den Server des Herstellers (Lizenz.VersionHolen) und liest
    /// version.json an der Update-Adresse; lädt das Setup nur von der Adresse, die der Server für
    /// diese Lizenz herausgibt, und nur, wenn seine Prüfsumme zur unterschriebenen
    /// Versionsangabe passt.
    /// </summary>
    internal static class Update
    {
        private const string Adresse = "https://" + Lizenz.SERVER + "/dalnonia/version.json";
        private const long Hoechstens = 200L * 1024 * 1024;

        /// <summary>Die neue Version, "" wenn es keine gibt.</summary>
        public static string NeueVersion { get; private set; } = "";
        /// <summary>Die Hinweise zur neuen Version in der Sprache des Programms.</summary>
        public static string Hinweis { get; private set; } = "";
        /// <summary>Die Version auf dem Server, "" wenn er nicht gefragt werden konnte.</summary>
        public static string ServerVersion { get; private set; } = "";

        // Die zuletzt geprüfte Datei und ihre Prüfsumme, damit Starten sie noch einmal vergleicht.
        private static string geprueftPfad, geprueftSumme;

        /// <summary>Ist die Versionsnummer a neuer als b? Punktweise verglichen, fehlende Teile zählen 0.</summary>
        public static bool IstNeuer(string a, string b)
        {
            if (string.IsNullOrWhiteSpace(a)) return false;
            string[] x = a.Trim().Split('.'), y = (b ?? "").Trim().Split('.');
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                int p = i < x.Length && int.TryParse(x[i], out int xa) ? xa : 0;
                int q = i < y.Length && int.TryParse(y[i], out int yb) ? yb : 0;
                if (p != q) return p > q;
            }
            return false;
        }

        /// <summary>Fragt den Server und version.json und merkt die neueste Version, die neuer ist als diese.</summary>
        public static void Pruefen()
        {
            var auskunft = Lizenz.VersionHolen();
            string version = auskunft.Version, hinweis = Texte.Englisch && auskunft.HinweisEn != "" ? auskunft.HinweisEn : auskunft.Hinweis;
            var datei = VersionsDatei();
            if (datei != null && (version == "" || IstNeuer(datei.Value.Item1, version))) { version = datei.Value.Item1; hinweis = datei.Value.Item2; }
            ServerVersion = version ?? "";
            bool neu = IstNeuer(ServerVersion, Program.Version);
            NeueVersion = neu ? ServerVersion : "";
            Hinweis = neu ? hinweis ?? "" : "";
        }

        /// <summary>
        /// version.json an der Update-Adresse (LANVEDOR_TASKPRO_UPDATEADRESSE kann sie verlegen,
        /// auch auf eine Datei): Version und Hinweis in der Sprache des Programms, oder null für
        /// ein anderes Produkt, eine Seite ohne JSON oder eine fehlende Datei.
        /// </summary>
        public static (string, string)? VersionsDatei()
        {
            try
            {
                string adresse = Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_UPDATEADRESSE");
                var uri = new Uri(string.IsNullOrEmpty(adresse) ? Adresse : adresse);
                string text;
                if (uri.IsFile) text = File.ReadAllText(uri.LocalPath, Encoding.UTF8);
                else using (var web = new WebClient { Encoding = Encoding.UTF8 }) text = web.DownloadString(uri);
                var d = Lizenz.JsonLesen(text);
                if (d == null || Lizenz.Feld(d, "produkt") != Lizenz.PRODUKT || Lizenz.Feld(d, "version") == "") return null;
                string en = Lizenz.Feld(d, "hinweis_en");
                return (Lizenz.Feld(d, "version"), Texte.Englisch && en != "" ? en : Lizenz.Feld(d, "hinweis"));
            }
            catch { return null; }
        }

        /// <summary>Eine vorgetäuschte neue Version für die Bilder; leere Texte beenden sie.</summary>
        public static void ProbeNeu(string version, string hinweis)
        {
            NeueVersion = version ?? "";
            Hinweis = hinweis ?? "";
        }

        /// <summary>
        /// Lädt das Setup und prüft es gegen die SHA-256-Summe der unterschriebenen Versionsangabe.
        /// fortschritt bekommt Prozent, oder -1 ohne bekannte Größe. null heißt geklappt, sonst der Fehlertext.
        /// </summary>
        public static string Holen(Action<int> fortschritt, out string pfad)
        {
            pfad = null;
            string link = Lizenz.UpdateLink();
            if (link == "") return Texte.Get("upd_lizenz_noetig");
            Uri ziel;
            try { ziel = new Uri(link); } catch { return Texte.Get("upd_adresse"); }
            if (!Lizenz.EigeneAdresse(ziel)) return Texte.Get("upd_adresse");
            var angabe = Lizenz.GemerkteVersion();
            if (angabe.Nutzlast == "" || angabe.Signatur == "") return Texte.Get("upd_ohne_angabe");
            if (!Lizenz.SignaturPruefen(angabe.Nutzlast, angabe.Signatur)) return Texte.Get("upd_unterschrift");
            var d = Lizenz.JsonLesen(angabe.Nutzlast);
            if (d == null || Lizenz.Feld(d, "produkt") != Lizenz.PRODUKT) return Texte.Get("upd_fremd");
            string summe = Lizenz.Feld(d, "sha256").ToLowerInvariant();
            // Geladen wird nur die angekündigte Version, und nur mit einem freigegebenen Setup.
            if (NeueVersion != "" && Lizenz.Feld(d, "version") != NeueVersion) return Texte.Get("upd_noch_nicht", NeueVersion);
            if (summe == "") return Texte.Get("upd_noch_nicht", Lizenz.Feld(d, "version"));
            string datei = Path.Combine(Path.GetTempPath(), "DalnoNia-Setup-" + Lizenz.Feld(d, "version") + ".exe");
            try
            {
                var anfrage = (HttpWebRequest)WebRequest.Create(ziel);
                anfrage.Timeout = 30000;
                anfrage.AllowAutoRedirect = false;
                using (var antwort = (HttpWebResponse)anfrage.GetResponse())
                {
                    long laenge = antwort.ContentLength;
                    if (laenge > Hoechstens) return Texte.Get("upd_zu_gross");
                    using (Stream ein = antwort.GetResponseStream())
                    using (FileStream aus = File.Create(datei))
                    {
                        var puffer = new byte[81920];
                        long gelesen = 0;
                        int n;
                        while ((n = ein.Read(puffer, 0, puffer.Length)) > 0)
                        {
                            gelesen += n;
                            if (gelesen > Hoechstens) { aus.Close(); File.Delete(datei); return Texte.Get("upd_zu_gross"); }
                            aus.Write(puffer, 0, n);
                            fortschritt?.Invoke(laenge > 0 ? (int)(gelesen * 100 / laenge) : -1);
                        }
                    }
                }
            }
            catch (Exception f)
            {
                try { File.Delete(datei); } catch { }
                return Texte.Get("upd_laden_fehler", f.Message);
            }
            if (Summe(datei) != summe)
            {
                try { File.Delete(datei); } catch { }
                return Texte.Get("upd_pruefsumme");
            }
            geprueftPfad = datei;
            geprueftSumme = summe;
            pfad = datei;
            return null;
        }

        /// <summary>Prüft die geladene Datei noch einmal und startet das Setup; null oder der Fehlertext.</summary>
        public static string Starten(string pfad)
        {
            if (string.IsNullOrEmpty(pfad) || !File.Exists(pfad)) return Texte.Get("upd_datei_weg");
            if (pfad != geprueftPfad || Summe(pfad) != geprueftSumme)
            {
                try { File.Delete(pfad); } catch { }
                return Texte.Get("upd_veraendert");
            }
            try { Process.Start(new ProcessStartInfo(pfad) { UseShellExecute = true }); }
            catch (Exception f) { return Texte.Get("upd_start_fehler", f.Message); }
            return null;
        }

        private static string Summe(string datei)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream s = File.OpenRead(datei))
                return BitConverter.ToString(sha.ComputeHash(s)).Replace("-", "").ToLowerInvariant();
        }
    }
}
