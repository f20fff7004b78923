/*
 * Holds the launcher entries, categories and display options that persist across runs, stored as
 * indented JSON in a data folder. Laden reads that file, fills in lists the file left null and
 * prefills the menu; if reading fails, the file is copied aside and first-start defaults are built
 * instead. Because the JSON serializer creates objects without running constructors or field
 * initializers, each class resets its fields in an OnDeserializing hook so members missing from
 * older files keep their defaults, and OnDeserialized then migrates by the format number Stand.
 * Speichern writes to a side file and swaps it in.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace DalnoNia
{
    /// <summary>
    /// One launcher entry. Typ stapel or trenner marks the special kinds; any other value,
    /// including empty, is an ordinary entry.
    /// </summary>
    [DataContract]
    internal sealed class Eintrag
    {
        [DataMember] public string Name = "";
        [DataMember] public string Ziel = "";
        [DataMember] public string Argumente = "";
        [DataMember] public string Symbol = "";
        /// <summary>Wenn gesetzt: ein Trenner oder ein Stapel.</summary>
        [DataMember] public string Typ = "";
        /// <summary>
        /// Not reset in Vorher, so it stays null whenever the JSON has no such member.
        /// </summary>
        [DataMember] public List<Eintrag> Kinder;
        public bool IstStapel { get { return Typ == "stapel"; } }
        public bool IstTrenner { get { return Typ == "trenner"; } }

        /// <summary>
        /// Runs before the members are read, so strings absent from the file end up empty instead
        /// of null.
        /// </summary>
        [OnDeserializing]
        private void Vorher(StreamingContext c)
        {
            Name = Ziel = Argumente = Symbol = Typ = "";
        }
    }

    /// <summary>
    /// A category entry; its Vorher hook follows the same reset-before-read pattern as Eintrag.
    /// </summary>
    [DataContract]
    internal sealed class Kategorie
    {
        [DataMember] public string Name = "";
        [DataMember] public string Ordner = "";
        [DataMember] public string Quelle = "";

        [OnDeserializing]
        private void Vorher(StreamingContext c)
        {
            Name = Ordner = Quelle = "";
        }
    }

    /// <summary>
    /// Die Einstellungen der Taskleiste. Sie bleiben zwischen zwei Starts erhalten.
    /// </summary>
    [DataContract]
    internal sealed class Einstellungen
    {
        [DataMember] public List<Eintrag> Eintraege = new List<Eintrag>();
        [DataMember] public List<Kategorie> Kategorien = new List<Kategorie>();
        /// <summary>Die Einträge im Menü (vorbelegt: Dokumente, Downloads, Bilder …).</summary>
        [DataMember] public List<Eintrag> MenueEintraege;
        [DataMember] public bool SendenAn = true;
        [DataMember] public string Design = "system";        // system | hell | dunkel
        [DataMember] public string Sprache = "system";        // system | deutsch | englisch
        [DataMember] public string Groesse = "normal";        // klein | normal | gross | sehrgross | riesig

        /// <summary>Ein-/Ausgemacht – standardmäßig aus.</summary>
        [DataMember] public bool AutoAusblenden;
        [DataMember] public bool Gesperrt;
        [DataMember] public bool Aktiv = true;
        [DataMember] public bool Vollbild = true;
        [DataMember] public bool FensterGross;
        [DataMember] public int Abstand;
        [DataMember] public string Nur = "explorer";          // alle | explorer | windows | beide | ausser | meine
        [DataMember] public List<string> Ausnahmen = new List<string>();
        /// <summary>
        /// Format number read by Nachher. A freshly constructed object already has 2, so new
        /// settings skip every migration.
        /// </summary>
        [DataMember] public int Stand = 2;
        [DataMember] public List<string> Erlaubt = new List<string>();

        /// <summary>In Prozent der Symbolgröße.</summary>
        [DataMember] public int Zoom = 150;
        [DataMember] public int ZoomBreite = 1;               // in Symbolbreiten, wie weit es reicht
        [DataMember] public string ZoomTempo = "mittel";
        [DataMember] public bool Beschriftung = true;         // auch die Namen der Einträge
        [DataMember] public bool TitelKnopf;
        [DataMember] public bool Kurztaste = true;
        [DataMember] public string ExplorerArt = "leiste";
        [DataMember] public string Hintergrund = "design";    // design | keiner | farbe
        [DataMember] public string HgFarbe = "#1a1f26";
        [DataMember] public int Deckkraft = 95;
        [DataMember] public bool Rahmen = true;
        [DataMember] public string RahmenFarbe = "";          // leer = nach Design
        [DataMember] public int RahmenBreite = 1;
        [DataMember] public bool Huepfen = true;
        [DataMember] public int SymbolDeckkraft = 100;
        [DataMember] public bool LaufendPunkt = true;
        [DataMember] public bool FensterMax = true;
        [DataMember] public int Textgroesse = 100;
        [DataMember] public string Dock = "rand";
        [DataMember] public bool StapelHover = true;
        [DataMember] public int StapelVerzoegerung = 300;
        [DataMember] public string Ausrichtung = "rechts";    // links | mitte | rechts
        [DataMember] public string TitelArt = "dock";         // dock | knopf
        [DataMember] public string DockKante = "oben";       // oben | unten | links | rechts
        [DataMember] public string DockLage = "mitte";       // mitte | anfang | ende
        [DataMember] public string DockAnzeige = "auto";
        [DataMember] public bool DockAn = true;
        [DataMember] public string DockEbene = "vorn";
        [DataMember] public int DockPx = 48;                 // Größe der Symbole am Dock, in Pixel
        [DataMember] public int DockAbstand = 4;             // von der Kante weg
        [DataMember] public int DockVerzoegerung = 200;       // Wartezeit, bevor es erscheint, in Millisekunden
        [DataMember] public bool RahmenLeuchten = true;       // weicher Leuchtstreifen um den ganzen Rahmen
        [DataMember] public bool ZoomDeckend = true;          // nah am Cursor undurchlässig
        [DataMember] public bool FensterBeimStart = false;
        [DataMember] public int DockWegZeit = 500;             // Wartezeit, bevor das Dock wieder verschwindet
        [DataMember] public bool SymbolLeuchten = true;
        [DataMember] public int NamenGroesse = 100;            // Groesse der Namen unter den Symbolen
        [DataMember] public string NamenFarbe = "";            // leer = Design-Vordergrund
        [DataMember] public bool NamenSchatten = true;         // weicher Schatten unter den Namen
        [DataMember] public bool NamenFeld = true;             // kleines dunkles Feld hinter den Namen
        [DataMember] public bool NamenFett = false;
        [DataMember] public bool LaufendeZeigen = false;
        [DataMember] public bool LaufendHolen = true;          // schon offen → dorthin bringen statt neu starten
        [DataMember] public bool DockVollbild = false;
        [DataMember] public bool DockReservieren = false;

        /// <summary>
        /// Static and without DataMember, so it is never written to the file and only lasts for
        /// this run.
        /// </summary>
        public static bool NeuAngelegt;                       // einmal gesetzt, nachdem der Start die Vorbelegung eingetragen hat
        [DataMember] public string DockBildschirm = "";
        [DataMember] public double DockX = 0.5, DockY = 0.85;
        [DataMember] public string ZuletztVersion = "";
        [DataMember] public string UpdateAus = "";
        [DataMember] public string MenueDesign = "programm";
        [DataMember] public string MenueEffekt = "aufrollen";
        [DataMember] public string MenueTempo = "mittel";
        [DataMember] public string MenueLage = "neben";
        [DataMember] public string MenueLinksArt = "liste";   // liste | kacheln
        [DataMember] public string MenueRechtsArt = "kacheln";
        [DataMember] public int MenueLinksPx = 20;
        [DataMember] public int MenueRechtsPx = 24;
        [DataMember] public int MenueLinksText = 100;          // in Prozent, wie Zoom
        [DataMember] public int MenueRechtsText = 100;
        [DataMember] public int MenueLinksZeile = 3;
        [DataMember] public int MenueRechtsZeile = 4;
        [DataMember] public bool MenueGefragt = false;
        /// <summary>
        /// Null means the menu has not yet been split into two groups; MenueTeilen uses that as its
        /// marker.
        /// </summary>
        [DataMember] public List<Eintrag> MenueRechts;
        [DataMember] public bool MenueNamen = true;
        [DataMember] public int MenueVerzoegerung = 150;

        /// <summary>
        /// Runs after all members are read. Stand is what the file held, or 0 from Vorher when
        /// absent. Example: Stand 0 with Nur windows becomes explorer; Stand 1 keeps windows; both
        /// reset the title button to dock style. Afterwards Stand is 2, so a later save records the
        /// migrated format.
        /// </summary>
        [OnDeserialized]
        private void Nachher(StreamingContext c)
        {
            if (Stand < 1 && Nur == "windows") Nur = "explorer";
            if (Stand < 2) { TitelKnopf = false; TitelArt = "dock"; }
            Stand = 2;
        }

        /// <summary>
        /// Mirrors the field initializers, except Stand starts at 0 so a file without it counts as
        /// the oldest format. TitelKnopf and TitelArt start as true and knopf, but Nachher
        /// overwrites them when Stand is below 2, so they survive only for a Stand-2 file lacking
        /// those members.
        /// </summary>
        [OnDeserializing]
        private void Vorher(StreamingContext c)
        {
            Eintraege = new List<Eintrag>();
            Kategorien = new List<Kategorie>();
            Ausnahmen = new List<string>();
            Design = "system";
            Sprache = "system";
            Groesse = "normal";
            Aktiv = true;
            Vollbild = true;
            SendenAn = true;
            Nur = "explorer";
            Stand = 0;
            Erlaubt = new List<string>();
            Zoom = 150;
            ZoomBreite = 1;
            ZoomTempo = "mittel";
            Beschriftung = true;
            Hintergrund = "design";
            HgFarbe = "#1a1f26";
            Deckkraft = 95;
            Rahmen = true;
            RahmenFarbe = "";
            RahmenBreite = 1;
            Huepfen = true;
            SymbolDeckkraft = 100;
            LaufendPunkt = true;
            AutoAusblenden = false;
            Gesperrt = false;
            FensterMax = true;
            FensterGross = false;
            Textgroesse = 100;
            Dock = "rand";
            StapelHover = true;
            StapelVerzoegerung = 300;
            Ausrichtung = "rechts";
            // Left null so MenueVorbelegen can tell whether the file carried a menu at all.
            MenueEintraege = null;
            MenueRechts = null;
            MenueDesign = "programm";
            MenueEffekt = "aufrollen";
            MenueTempo = "mittel";
            MenueLage = "neben";
            MenueLinksArt = "liste";
            MenueRechtsArt = "kacheln";
            MenueLinksPx = 20;
            MenueRechtsPx = 24;
            MenueLinksText = 100;
            MenueRechtsText = 100;
            MenueLinksZeile = 3;
            MenueRechtsZeile = 4;
            MenueNamen = true;
            MenueVerzoegerung = 150;
            MenueGefragt = false;
            ZuletztVersion = "";
            UpdateAus = "";
            TitelKnopf = true;
            Kurztaste = true;
            FensterBeimStart = false;
            ExplorerArt = "leiste";
            TitelArt = "knopf";
            DockAn = true;
            DockKante = "oben";
            DockLage = "mitte";
            DockAnzeige = "auto";
            DockEbene = "vorn";
            DockReservieren = false;
            DockPx = 48;
            DockAbstand = 4;
            DockVerzoegerung = 200;
            DockVollbild = false;
            DockBildschirm = "";
            DockX = 0.5;
            DockY = 0.85;
            RahmenLeuchten = true;
            ZoomDeckend = true;
            DockWegZeit = 500;
            LaufendHolen = true;
            SymbolLeuchten = true;
            NamenGroesse = 100;
            NamenFarbe = "";
            NamenSchatten = true;
            NamenFeld = true;
            NamenFett = false;
            LaufendeZeigen = false;
        }

        /// <summary>Die Vorbelegung des Menüs, danach auf die beiden Gruppen verteilt.</summary>
        internal void MenueVorbelegen()
        {
            // A menu from the file is never replaced; it is only split, which does nothing if it
            // is split already.
            if (MenueEintraege != null) { MenueTeilen(); return; }
            string system = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            string profil = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Names are chosen in the current language once and stored as plain text, so later
            // language changes do not rename these entries.
            bool en = Texte.Englisch;
            MenueEintraege = new List<Eintrag>
            {
                new Eintrag { Name = en ? "Documents" : "Dokumente", Ziel = Environment.GetFolderPath(Environment.SpecialFolder.Personal) },
                new Eintrag { Name = "Downloads", Ziel = Path.Combine(profil, "Downloads") },
                new Eintrag { Name = en ? "Pictures" : "Bilder", Ziel = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) },
                new Eintrag { Name = "Explorer", Ziel = Path.Combine(system, "explorer.exe") },
                new Eintrag { Name = en ? "Notepad" : "Editor", Ziel = Path.Combine(system, "notepad.exe") },
                new Eintrag { Name = en ? "Settings" : "Einstellungen", Ziel = "ms-settings:" }
            };
            MenueTeilen();
        }

        /// <summary>Die alte eine Reihe geht in die beiden Gruppen: Ordner und Trenner links, alles andere rechts.</summary>
        internal void MenueTeilen()
        {
            // Splitting happens at most once: after MenueRechts exists, nothing moves. A null
            // MenueEintraege leaves both groups empty.
            if (MenueRechts != null) return;
            List<Eintrag> alle = MenueEintraege ?? new List<Eintrag>();
            MenueEintraege = new List<Eintrag>();
            MenueRechts = new List<Eintrag>();
            // Each entry goes left if MenueInhalt.IstOrdner accepts it or it is a separator,
            // otherwise right; the original order is kept inside each group.
            foreach (Eintrag ein in alle)
                (MenueInhalt.IstOrdner(ein) || ein.IstTrenner ? MenueEintraege : MenueRechts).Add(ein);
        }

        /// <summary>
        /// A non-empty LANVEDOR_TASKPRO_DATEN overrides the default folder under the roaming
        /// application data folder; the variable is read again on every access.
        /// </summary>
        public static string Ordner
        {
            get
            {
                string umgebung = Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN");
                return umgebung != null && umgebung != "" ? umgebung
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DalnoNia");
            }
        }

        /// <summary>
        /// Derived from Ordner on each access, so it follows the environment variable too.
        /// </summary>
        private static string Datei { get { return Path.Combine(Ordner, "einstellungen.json"); } }

        /// <summary>
        /// Lists are replaced when null because an explicit null in the JSON overrides the empty
        /// lists Vorher creates.
        /// </summary>
        public static Einstellungen Laden()
        {
            try
            {
                // A missing file skips the catch entirely and goes straight to first-start
                // defaults without making a copy.
                if (File.Exists(Datei))
                {
                    using (FileStream f = File.OpenRead(Datei))
                    {
                        Einstellungen e = (Einstellungen)new DataContractJsonSerializer(typeof(Einstellungen)).ReadObject(f);
                        e.Eintraege = e.Eintraege ?? new List<Eintrag>();
                        e.Kategorien = e.Kategorien ?? new List<Kategorie>();
                        e.Ausnahmen = e.Ausnahmen ?? new List<string>();
                        e.MenueVorbelegen();
                        return e;
                    }
                }
            }
            // The next save replaces a file that failed to load, so a copy of it is kept aside.
            catch { try { File.Copy(Datei, Datei + ".defekt", true); } catch { } }
            // Reached both when no file exists and when loading failed.
            return Erststart();
        }

        /// <summary>
        /// Builds defaults for a first run: four taskbar entries plus the prefilled and split menu,
        /// then sets NeuAngelegt.
        /// </summary>
        private static Einstellungen Erststart()
        {
            Einstellungen e = new Einstellungen();
            string system = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            e.Eintraege.Add(new Eintrag { Name = "Explorer", Ziel = Path.Combine(system, "explorer.exe") });
            e.Eintraege.Add(new Eintrag { Name = Texte.Englisch ? "Documents" : "Dokumente",
                Ziel = Environment.GetFolderPath(Environment.SpecialFolder.Personal) });
            e.Eintraege.Add(new Eintrag { Name = Texte.Englisch ? "Notepad" : "Editor", Ziel = Path.Combine(system, "notepad.exe") });
            e.Eintraege.Add(new Eintrag { Name = Texte.Englisch ? "Settings" : "Einstellungen", Ziel = "ms-settings:" });
            e.MenueVorbelegen();
            NeuAngelegt = true;
            return e;
        }

        /// <summary>
        /// Exceptions are not caught here and reach the caller. Writing to the .neu file first
        /// means an interrupted write leaves the previous settings file untouched.
        /// </summary>
        public void Speichern()
        {
            Directory.CreateDirectory(Ordner);
            string neueDatei = Datei + ".neu";
            using (FileStream f = File.Create(neueDatei))
            using (XmlDictionaryWriter w = JsonReaderWriterFactory.CreateJsonWriter(f, Encoding.UTF8, true, true))   // einrückt
                new DataContractJsonSerializer(typeof(Einstellungen)).WriteObject(w, this);
            // File.Replace needs an existing destination, so the first save moves the new file
            // into place instead.
            if (File.Exists(Datei)) File.Replace(neueDatei, Datei, null);
            else File.Move(neueDatei, Datei);
        }

        /// <summary>Die Symbolgröße in Pixeln, nach der gewählten Größe.</summary>
        public int SymbolPx
        {
            get
            {
                // normal and any unknown value both give 20 pixels.
                switch (Groesse)
                {
                    case "klein": return 16;
                    case "gross": return 24;
                    case "sehrgross": return 28;
                    case "riesig": return 32;
                    default: return 20;
                }
            }
        }
    }
}
