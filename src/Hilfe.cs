/*
 * Builds the help pages as a list of Abschnitt sections, each a title with paragraphs, in German
 * or English. Laden adds the sections in display order: first the operating lines from Texte, then
 * fixed topics through the local function Thema, then a "What's new" section. That last section
 * reuses NeuText, which formats the Neu table and is public, so the same changelog text serves
 * both the help page and the standalone notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalnoNia
{
    /// <summary>
    /// Die Hilfethemen der Seite „Hilfe“ und der Text „Was ist neu“, auf Deutsch und Englisch.
    /// Absätze mit „• “ oder „1.“ am Anfang rückt die Seite ein.
    /// </summary>
    internal static class Hilfe
    {
        /// <summary>
        /// One section of the help page: Titel is its heading, and each element of Absaetze is one
        /// paragraph.
        /// </summary>
        public sealed class Abschnitt
        {
            public string Titel;
            /// <summary>
            /// Starts as an empty list, so a section built without paragraphs still has a list to
            /// read.
            /// </summary>
            public List<string> Absaetze = new List<string>();
        }

        // Die Änderungen je Version, die neueste zuerst. Zeilen in Großbuchstaben sind Überschriften.
        private static readonly (string version, string de, string en)[] Neu =
        {
            ("0.6.1",
             "NEU\n• Fenster und Meldungen richten ihre Größe nach dem Bildschirm, auf dem der Mauszeiger steht.\n• Das Startmenü lässt sich neben den Start-Knopf heften.\nBESSER\n• Das Dock hält den Zeiger beim Vergrößern auf seinem Symbol.",
             "NEW\n• Windows and messages size themselves for the screen the mouse pointer is on.\n• The start menu can be pinned next to the Start button.\nBETTER\n• The dock keeps the pointer on its icon while it magnifies."),
            ("0.6.0",
             "NEU\n• Eigenes Startmenü mit zwei Spalten, Öffnen-Effekten und Ordnern, die beim Überfahren aufgehen.\n• Strg + Alt + Leertaste öffnet das Menü.",
             "NEW\n• Own start menu with two columns, opening effects and folders that open on hover.\n• Ctrl + Alt + Space opens the menu."),
            ("0.5.0",
             "NEU\n• Das Dock am Bildschirmrand: oben, unten, links, rechts, über der Taskleiste oder frei auf dem Desktop.\n• Stapel öffnen sich als Raster.",
             "NEW\n• The dock at the screen edge: top, bottom, left, right, above the taskbar or free on the desktop.\n• Stacks open as a grid."),
            ("0.4.7",
             "BESSER\n• Auswahlfelder und Schalter passen sich den Karten der Einstellungen an.",
             "BETTER\n• Drop-downs and switches match the cards of the settings."),
        };

        /// <summary>
        /// Der Text „Was ist neu“ im Format, das WasIstNeu zerlegt: „DalnoNia x.y.z“ als erste Zeile,
        /// dann die Punkte. Für ein Update (nurDieseVersion false) folgen die früheren Versionen.
        /// </summary>
        public static string NeuText(bool englisch, bool nurDieseVersion)
        {
            // The newest entry is headed "DalnoNia " plus Program.Version rather than
            // Neu[0].version, and it gets no "Version: " line. Neu[0] is read unconditionally, so
            // Neu must hold at least one row.
            var teile = new List<string> { "DalnoNia " + Program.Version + "\n" + Eintrag(Neu[0], englisch) };
            // For the full history each older row gets a "Version: x.y.z" line above its text.
            // Skip(1) keeps the newest row from appearing twice.
            if (!nurDieseVersion)
                teile.AddRange(Neu.Skip(1).Select(v => "Version: " + v.version + "\n" + Eintrag(v, englisch)));
            // Entries are separated by one blank line. With nurDieseVersion true the result is
            // only the heading line followed by the newest row's text, for example "DalnoNia
            // <Version>\nNEU\n• …".
            return string.Join("\n\n", teile);
        }

        /// <summary>
        /// Picks the language column of one Neu row; the version field isn't used here.
        /// </summary>
        private static string Eintrag((string version, string de, string en) v, bool englisch) => englisch ? v.en : v.de;

        /// <summary>
        /// Builds a fresh list on each call in the chosen language, and the order of the additions
        /// below is the order of the sections on the page.
        /// </summary>
        public static List<Abschnitt> Laden(bool englisch)
        {
            var liste = new List<Abschnitt>();
            // Local helper that captures liste and englisch. It takes one language from the title
            // and from every (German, English) paragraph pair and appends the section at the end,
            // so topics appear in the order they are called.
            void Thema(string de, string en, params (string de, string en)[] absaetze)
            {
                liste.Add(new Abschnitt { Titel = englisch ? en : de, Absaetze = absaetze.Select(a => englisch ? a.en : a.de).ToList() });
            }
            // Each line of the info_bedienung text becomes one paragraph, and nothing here filters
            // out blank lines.
            string[] bedienung = Texte.Get("info_bedienung", englisch).Split('\n');
            // The operating section always comes first, with its title also taken from Texte in
            // the chosen language.
            liste.Add(new Abschnitt { Titel = Texte.Get("info_so_gehts", englisch), Absaetze = bedienung.ToList() });

            // In each topic the first pair is unmarked intro text, and later pairs starting with
            // "• " are the indented points. Both strings of a pair should say the same thing,
            // since only one of them is shown.
            Thema("Das Dock", "The dock",
                ("DalnoNia zeigt deine Programme, Ordner und Schnellzugriffe in einer Leiste am Bildschirmrand. Fährt die Maus darüber, wachsen die Symbole; ein Klick startet das Programm oder holt sein offenes Fenster nach vorn.",
                 "DalnoNia shows your programs, folders and shortcuts in a bar at the screen edge. When the mouse moves over it the icons grow; a click starts the program or brings its open window to the front."),
                ("• Unter „Einstellungen“ → „Dock“ wählst du bei „Wo“ die Kante: „Oben“, „Unten“, „Links“, „Rechts“, „Über der Taskleiste“ oder „Auf dem Desktop“. Auf dem Desktop ziehst du das Dock an seinem Hintergrund an seinen Platz.",
                 "• Under “Settings” → “Dock” you choose the edge at “Where”: “Top”, “Bottom”, “Left”, “Right”, “Above the taskbar” or “On the desktop”. On the desktop you drag the dock by its background to its place."),
                ("• Bei „Anzeige“ blendet „Ausblenden“ das Dock aus, bis die Maus an die Kante kommt; „Fest“ lässt es stehen und hält mit „Platz am Rand freihalten“ den Platz für andere Fenster frei.",
                 "• At “Display”, “Auto-hide” hides the dock until the mouse reaches the edge; “Fixed” keeps it shown and, with “Reserve space at the edge”, keeps its space free of other windows."),
                ("• Ziehe Symbole mit der Maus an einen anderen Platz. Dateien, die du auf das Dock ziehst, kommen als neue Symbole hinein, auf einem Aufklapp-Ordner in ihn; auf dem Papierkorb landen sie im Papierkorb.",
                 "• Drag icons with the mouse to another place. Files dropped on the dock become new icons, on a drop-down folder they go into it; on the recycle bin they go to the recycle bin."),
                ("• Rechtsklick auf ein Symbol zeigt sein Menü, etwa „Öffnen“, „Als Administrator ausführen“, „Dateispeicherort öffnen“, „Umbenennen“, „Aus dem Dock entfernen“ und „Windows-Kontextmenü“.",
                 "• Right-click an icon for its menu, such as “Open”, “Run as administrator”, “Open file location”, “Rename”, “Remove from the dock” and “Windows context menu”."));
            // The setting names quoted in these texts have to match the wording of the settings
            // window by hand, because they are plain literals.
            Thema("Aufklapp-Ordner", "Drop-down folders",
                ("Ein Aufklapp-Ordner fasst mehrere Einträge unter einem Symbol zusammen. Ein Klick öffnet ihn als Raster, mit „Aufklapp-Ordner öffnen beim Überfahren“ schon, wenn die Maus die bei „Verzögerung beim Aufklappen“ gewählte Zeit auf ihm ruht.",
                 "A drop-down folder groups several entries under one icon. A click opens it as a grid, with “Open drop-down folders on hover” already when the mouse rests on it for the time chosen at “Delay before opening”."),
                ("• Im Raster startet ein Klick den Eintrag; ein Aufklapp-Ordner oder Ordner darin öffnet sich im selben Raster. Escape schließt es.",
                 "• In the grid a click starts the entry; a drop-down folder or folder inside opens in the same grid. Escape closes it."),
                ("• Bei einem Ordner im Dock öffnet „Inhalt zeigen“ im Rechtsklick-Menü seinen Inhalt als Raster.",
                 "• For a folder in the dock, “Show contents” in the right-click menu opens its contents as a grid."));
            // The shortcut Ctrl + Alt + Space is only named in text here, as it is in the Neu
            // table.
            Thema("Startmenü", "Start menu",
                ("Das eigene Startmenü zeigt links deine Ordner und rechts deine Programme. Es öffnet sich mit Strg + Alt + Leertaste oder über den Knopf neben dem Start-Knopf.",
                 "The own start menu shows your folders on the left and your programs on the right. It opens with Ctrl + Alt + Space or through the button next to the Start button."),
                ("• Ordner gehen beim Überfahren auf; ein Klick startet, Escape oder ein Klick daneben schließt das Menü.",
                 "• Folders open on hover; a click starts, Escape or a click outside closes the menu."),
                ("• Auf der Seite „Menü neben Start“ stellst du „Effekt“, „Tempo“, „Design“ und die „Größe“ der Symbole ein; „Neben Start ablegen“ führt dich dabei, das Menü neben den Start-Knopf zu heften.",
                 "• On the page “Menu next to Start” you set “Effect”, “Speed”, “Theme” and the icon “Size”; “Place next to Start” guides you to pin the menu next to the Start button."));
            // Three paragraphs: one intro and two bullet points, passed through the params array
            // of Thema.
            Thema("Symbole", "Icons",
                ("Jeder Eintrag kann ein eigenes Symbol bekommen, mit „Bild ändern…“ oder „Symbol ändern“ im Rechtsklick-Menü: aus der mitgelieferten „Sammlung“ („Modern“ oder „Retro“), mit „Datei…“ aus einer Datei oder aus deinen eigenen Sammlungen.",
                 "Every entry can get its own icon, with “Change image…” or “Change icon” in the right-click menu: from the built-in “Collection” (“Modern” or “Retro”), with “File…” from a file or from your own collections."),
                ("• „+“ (Eigene Sammlung hinzufügen) legt eine Kopie eines Ordners mit Symbolen an. So bleiben die Symbole erhalten, auch wenn der Original-Ordner verschwindet.",
                 "• “+” (Add your own collection) makes a copy of a folder of icons, so the icons stay even when the original folder goes away."),
                ("• Fehlt eine zugewiesene Datei, zeigt die Liste einen Hinweis und das Dock das Standardsymbol.",
                 "• When an assigned file is missing, the list shows a note and the dock shows the default icon."));
            // The names of the sections and switches are quoted inside the text, in typographic
            // quotes for each language.
            Thema("Aussehen", "Appearance",
                ("Unter „Aussehen“ stellst du „Vergrößern beim Überfahren“, die „Symbole“ und „Hintergrund und Rahmen“ des Docks ein; die Vorschau darüber zeigt jede Änderung sofort. Das „Design“ wählst du unter „Allgemein“, die „Namen“ der Symbole unter „Dock“.",
                 "Under “Appearance” you set “Zoom on hover”, the “Icons” and the dock's “Background and border”; the preview above shows every change at once. You choose the “Theme” under “General” and the “Names” of the icons under “Dock”."),
                ("• Das Design „Wie Windows“ folgt der hellen oder dunklen Einstellung von Windows.",
                 "• The theme “Same as Windows” follows Windows’ light or dark setting."),
                ("• „Textgröße“ unter „Allgemein“ macht das ganze Fenster größer.",
                 "• “Text size” under “General” makes the whole window larger."));
            // A topic with a single paragraph; params accepts any number of pairs, and here it is
            // one.
            Thema("Senden an und Autostart", "Send To and autostart",
                ("Mit „Im Kontextmenü unter „Senden an“ anbieten“ legt Rechtsklick auf eine Datei → „Senden an“ → „DalnoNia“ sie in das Dock. Mit „Mit Windows starten“ läuft DalnoNia nach der Anmeldung still im Infobereich, mit „Programmfenster beim Windows-Start zeigen“ samt Fenster. Beides steht unter „Allgemein“.",
                 "With “Offer in the “Send to” context menu”, right-click a file → “Send to” → “DalnoNia” puts it into the dock. With “Start with Windows” DalnoNia runs silently in the notification area after sign-in, with “Show the program window when Windows starts” together with its window. Both are under “General”."));
            // The seven-day trial and the server checks are described here as fixed text, so this
            // text has to be edited by hand if that behaviour changes.
            Thema("Lizenz", "Licence",
                ("DalnoNia lässt sich sieben Tage lang ausprobieren. Danach bleibt das Dock aus, bis du eine Lizenz einträgst; deine Einstellungen bleiben erhalten.",
                 "You can try DalnoNia for seven days. After that the dock stays off until you enter a licence; your settings are kept."),
                ("• Den Token aus der Kaufbestätigung trägst du unter „Lizenz und Updates“ ein und klickst „Freischalten“. Der Server prüft ihn einmal und danach gelegentlich wieder.",
                 "• Enter the token from your purchase confirmation under “Licence and updates” and click “Activate”. The server checks it once and now and then again."));
            // The six-hour interval and the checksum rule are likewise plain text that doesn't
            // follow any setting.
            Thema("Updates", "Updates",
                ("DalnoNia fragt beim Start und alle sechs Stunden nach einer neuen Version. Gibt es eine, erscheint ein Band im Fenster und ein Eintrag im Menü des Infobereichs.",
                 "DalnoNia asks for a new version at start and every six hours. When there is one, a band appears in the window and an entry in the notification area menu."),
                ("• Das Setup wird nur geladen, wenn seine Prüfsumme mit der beglaubigten Angabe des Servers übereinstimmt.",
                 "• The setup is only downloaded when its checksum matches the server's signed description."),
                ("• Unter „Lizenz und Updates“ siehst du die installierte Version und die auf dem Server; „Nach Updates suchen“ fragt von Hand nach.",
                 "• Under “Licence and updates” you see the installed version and the one on the server; “Check for updates” asks by hand."));
            // The changelog is split into single lines so that each becomes one paragraph. Blank
            // lines from the "\n\n" joins are dropped, and the 9-character "Version: " prefix is
            // cut, so "Version: 0.6.0" shows as "0.6.0". Lines starting with "• " stay indented
            // bullets, while the capitalised NEU/NEW and BESSER/BETTER lines come through as plain
            // paragraphs.
            liste.Add(new Abschnitt
            {
                Titel = englisch ? "What's new" : "Was ist neu",
                Absaetze = NeuText(englisch, false).Split('\n').Where(z => z.Trim() != "").Select(z => z.StartsWith("Version: ") ? z.Substring(9) : z).ToList()
            });
            return liste;
        }
    }
}
