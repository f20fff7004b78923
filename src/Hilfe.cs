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
        public sealed class Abschnitt
        {
            public string Titel;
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
            var teile = new List<string> { "DalnoNia " + Program.Version + "\n" + Eintrag(Neu[0], englisch) };
            if (!nurDieseVersion)
                teile.AddRange(Neu.Skip(1).Select(v => "Version: " + v.version + "\n" + Eintrag(v, englisch)));
            return string.Join("\n\n", teile);
        }

        private static string Eintrag((string version, string de, string en) v, bool englisch) => englisch ? v.en : v.de;

        public static List<Abschnitt> Laden(bool englisch)
        {
            var liste = new List<Abschnitt>();
            void Thema(string de, string en, params (string de, string en)[] absaetze)
            {
                liste.Add(new Abschnitt { Titel = englisch ? en : de, Absaetze = absaetze.Select(a => englisch ? a.en : a.de).ToList() });
            }
            string alt = Texte.Englisch ? "en" : "de";
            Texte.Setzen(englisch ? "en" : "de");
            string[] bedienung = Texte.Get("info_bedienung").Split('\n');
            liste.Add(new Abschnitt { Titel = Texte.Get("info_so_gehts"), Absaetze = bedienung.ToList() });
            Texte.Setzen(alt);

            Thema("Das Dock", "The dock",
                ("DalnoNia zeigt deine Programme, Ordner und Schnellzugriffe in einer Leiste am Bildschirmrand. Fährt die Maus darüber, wachsen die Symbole; ein Klick startet das Programm oder holt sein offenes Fenster nach vorn.",
                 "DalnoNia shows your programs, folders and shortcuts in a bar at the screen edge. When the mouse moves over it the icons grow; a click starts the program or brings its open window to the front."),
                ("• Unter „Leiste“ wählst du die Kante: oben, unten, links, rechts, direkt über der Taskleiste oder frei auf dem Desktop.",
                 "• Under “Bar” you choose the edge: top, bottom, left, right, right above the taskbar or free on the desktop."),
                ("• „Automatisch“ blendet das Dock aus, bis die Maus an die Kante kommt; „Fest“ lässt es stehen und hält auf Wunsch den Platz frei.",
                 "• “Auto-hide” hides the dock until the mouse reaches the edge; “Fixed” keeps it shown and can keep its space free."),
                ("• Ziehe Symbole mit der Maus an einen anderen Platz. Dateien, die du auf das Dock ziehst, kommen als neue Symbole hinein, auf einem Stapel in ihn; auf dem Papierkorb landen sie im Papierkorb.",
                 "• Drag icons with the mouse to another place. Files dropped on the dock become new icons, on a stack they go into it; on the recycle bin they go to the recycle bin."),
                ("• Rechtsklick auf ein Symbol zeigt sein Menü: öffnen, als Administrator ausführen, Dateipfad öffnen, umbenennen, entfernen und das Windows-Menü.",
                 "• Right-click an icon for its menu: open, run as administrator, open file location, rename, remove and the Windows menu."));
            Thema("Stapel und Ordner", "Stacks and folders",
                ("Ein Stapel fasst mehrere Einträge unter einem Symbol zusammen. Ein Klick öffnet ihn als Raster, mit „Beim Überfahren öffnen“ schon nach einer kurzen Wartezeit.",
                 "A stack groups several entries under one icon. A click opens it as a grid, with “Open on hover” already after a short delay."),
                ("• Im Raster startet ein Klick den Eintrag; ein Stapel darin öffnet sich im selben Raster.",
                 "• In the grid a click starts the entry; a stack inside opens in the same grid."),
                ("• Ein Ordner-Eintrag zeigt beim Rechtsklick seinen Inhalt.",
                 "• A folder entry shows its contents on right-click."));
            Thema("Startmenü", "Start menu",
                ("Das eigene Startmenü zeigt links deine Ordner und rechts deine Programme. Es öffnet sich mit Strg + Alt + Leertaste oder über den Knopf neben dem Start-Knopf.",
                 "The own start menu shows your folders on the left and your programs on the right. It opens with Ctrl + Alt + Space or through the button next to the Start button."),
                ("• Ordner gehen beim Überfahren auf; ein Klick startet, Escape oder ein Klick daneben schließt das Menü.",
                 "• Folders open on hover; a click starts, Escape or a click outside closes the menu."),
                ("• Unter „Menü“ stellst du Effekt, Tempo, Design und die Größe der Symbole ein und heftest das Menü neben den Start-Knopf.",
                 "• Under “Menu” you set effect, speed, theme and icon size, and pin the menu next to the Start button."));
            Thema("Symbole", "Icons",
                ("Jeder Eintrag kann ein eigenes Symbol bekommen: aus der mitgelieferten Sammlung (modern oder retro), aus einer Datei oder aus deinen eigenen Kategorien.",
                 "Every entry can get its own icon: from the built-in collection (modern or retro), from a file or from your own categories."),
                ("• Eine eigene Kategorie ist eine Kopie eines Ordners mit Symbolen. So bleiben die Symbole erhalten, auch wenn der Original-Ordner verschwindet.",
                 "• An own category is a copy of a folder of icons, so the icons stay even when the original folder goes away."),
                ("• Fehlt eine zugewiesene Datei, zeigt die Liste einen Hinweis und das Dock das Standardsymbol.",
                 "• When an assigned file is missing, the list shows a note and the dock shows the default icon."));
            Thema("Aussehen", "Appearance",
                ("Unter „Aussehen“ wählst du Design, Hintergrund, Deckkraft, Rahmen und Leuchten, die Größe der Vergrößerung und die Beschriftung der Symbole.",
                 "Under “Appearance” you choose theme, background, opacity, frame and glow, the amount of magnification and the labels of the icons."),
                ("• „Wie Windows“ folgt der hellen oder dunklen Einstellung von Windows.",
                 "• “Same as Windows” follows Windows’ light or dark setting."),
                ("• „Textgröße“ unter „Einstellungen“ macht das ganze Fenster größer.",
                 "• “Text size” under “Settings” makes the whole window larger."));
            Thema("Senden an und Autostart", "Send To and autostart",
                ("Rechtsklick auf eine Datei → „Senden an“ → „DalnoNia“ legt sie in das Dock. Mit „Mit Windows starten“ läuft DalnoNia nach der Anmeldung still im Infobereich.",
                 "Right-click a file → “Send to” → “DalnoNia” puts it into the dock. With “Start with Windows” DalnoNia runs silently in the notification area after sign-in."));
            Thema("Lizenz", "Licence",
                ("DalnoNia lässt sich sieben Tage lang ausprobieren. Danach bleibt das Dock aus, bis du eine Lizenz einträgst; deine Einstellungen bleiben erhalten.",
                 "You can try DalnoNia for seven days. After that the dock stays off until you enter a licence; your settings are kept."),
                ("• Den Token aus der Kaufbestätigung trägst du unter „Lizenz“ ein. Der Server prüft ihn einmal und danach gelegentlich wieder.",
                 "• Enter the token from your purchase confirmation under “Licence”. The server checks it once and now and then again."));
            Thema("Updates", "Updates",
                ("DalnoNia fragt beim Start und alle sechs Stunden nach einer neuen Version. Gibt es eine, erscheint ein Band im Fenster und ein Eintrag im Menü des Infobereichs.",
                 "DalnoNia asks for a new version at start and every six hours. When there is one, a band appears in the window and an entry in the notification area menu."),
                ("• Das Setup wird nur geladen, wenn seine Prüfsumme mit der beglaubigten Angabe des Servers übereinstimmt.",
                 "• The setup is only downloaded when its checksum matches the server's signed description."),
                ("• Unter „Lizenz“ siehst du die installierte Version und die auf dem Server und suchst von Hand nach Updates.",
                 "• Under “Licence” you see the installed version and the one on the server and can check for updates by hand."));
            liste.Add(new Abschnitt
            {
                Titel = englisch ? "What's new" : "Was ist neu",
                Absaetze = NeuText(englisch, false).Split('\n').Where(z => z.Trim() != "").Select(z => z.StartsWith("Version: ") ? z.Substring(9) : z).ToList()
            });
            return liste;
        }
    }
}
