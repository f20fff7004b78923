/*
 * Runs the program's self-tests and writes the PNG images they produce, all by driving the real
 * forms, drawing classes and settings in the same process. Each test builds its own Einstellungen
 * in memory, calls one component after another and passes each result to a small check helper. The
 * helper adds an OK or FEHLER line to a StringBuilder and raises a shared failure count, and the
 * log is written to disk when the run ends. The image routines show or draw a form, copy it to a
 * bitmap and save it under a fixed name. The Dock, Knopf and Strich tests look at the top-level
 * window of a second process, found by its process id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace DalnoNia
{
 /// <summary>
 /// Self-test entry points. Most write a log of OK and FEHLER lines and return 1 when any check
 /// failed and 0 otherwise. Several return 9 when LANVEDOR_TASKPRO_DATEN is empty.
 /// </summary>
 internal static class Proben
 {
  /// <summary>
  /// Used only by Strich, which asks the foreign test window to paint itself into the device
  /// context of a local bitmap.
  /// </summary>
  [DllImport("user32.dll")]
  private static extern bool PrintWindow(IntPtr h, IntPtr dc, uint flags);
  /// <summary>
  /// Strich uses the client rectangle's right edge, together with ClientToScreen below, to work out
  /// where the minimize stroke should be on the screen.
  /// </summary>
  [DllImport("user32.dll")]
  private static extern bool GetClientRect(IntPtr h, out Native.RECT r);
  [DllImport("user32.dll")]
  private static extern bool ClientToScreen(IntPtr h, ref Point p);

  // Prüft die Bibliotheken: Kopie anlegen, Original gelöscht oder
  // verschoben, fehlende Datei, Altbestand umbiegen, Einzeln-Kopie.
  public static int Bibliotheken_(string ordner)
  {
   // The log and the failure count go to Pruef by reference, so every check in this method adds to
   // the same pair.
   StringBuilder log = new StringBuilder();
   int fehler = 0;
   // The variable is checked before the test folder is created, so a missing setup leaves nothing
   // on disk, and 9 keeps it apart from the 1 of a failed check.
   if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN")))
   {
    Console.WriteLine("LANVEDOR_TASKPRO_DATEN fehlt");
    return 9;
   }
   // Eigener Testordner, damit die echten Bibliotheken des Benutzers
   // unangetastet bleiben.
   Directory.CreateDirectory(ordner);

   // These settings exist only in memory, and their Kategorien and Eintraege lists are what
   // OhneOriginal and Pruefen inspect later in the method.
   Einstellungen es = new Einstellungen();

   // 1. Anlegen: eine Kopie unter AppData, Symbole dorthin umgebogen.
   string original = Anlegen(ordner, "sammlung-a", ref log, ref fehler);
   // Bibliotheken.Anlegen gets the source folder, and the checks below expect the returned
   // category's Ordner to be a copy under Bibliotheken.Wurzel, not the source itself.
   Kategorie k = Bibliotheken.Anlegen("Sammlung A", original);
   es.Kategorien.Add(k);
   // Anlegen at the end of this class writes three files: zahnrad.ico at the top and two PNGs in
   // the subfolder "unter". A count of 3 therefore also shows that the copy includes the
   // subfolder.
   List<string> kopie = Symbole.InOrdner(k.Ordner, 800);
   Pruef(kopie.Count == 3, "Anlegen: 3 Symbole in der Kopie (" + kopie.Count + ")", ref log, ref fehler);
   Pruef(k.Ordner.StartsWith(Bibliotheken.Wurzel), "Kopie liegt unter " + Bibliotheken.Wurzel, ref log, ref fehler);
   // The symbol is taken from the copy, so the entry points into AppData. First throws if no file
   // ends in stern.png, and nothing in this method catches that.
   string eintrag = kopie.First(d => d.EndsWith("stern.png"));
   Eintrag e = new Eintrag();
   // Only the symbol is examined below, so the target may be a path that does not exist.
   e.Name = "Test"; e.Ziel = @"C:\gibt-es-nicht.exe";
   e.Symbol = eintrag;
   es.Eintraege.Add(e);

   // 2. Original gelöscht: Symbol bleibt, Rückfrage wird ausgelöst.
   Directory.Delete(original, true);
   Symbole.Vergessen();
   // The original folder was deleted recursively, but e.Symbol still points into the copy, so the
   // file must still be there.
   Pruef(Bibliotheken.Vorhanden(e.Symbol), "Original geloescht: Symbol-Datei der Kopie noch da", ref log, ref fehler);
   Bitmap bild = Symbole.Von(e);
   // Farbig rejects grey or almost empty bitmaps, so a greyed-out placeholder would fail this
   // check.
   Pruef(bild != null && Farbig(bild), "Original geloescht: Symbol wird farbig gezeigt", ref log, ref fehler);
   // The category's source folder is gone, so OhneOriginal must return it, and it is matched by
   // its display name.
   List<Kategorie> weg = Bibliotheken.OhneOriginal(es);
   Pruef(weg.Any(x => x.Name == "Sammlung A"), "Original geloescht: Rueckfrage wird ausgeloest", ref log, ref fehler);

   // 3. Original verschoben: Rückfrage, nach dem Zuweisen wandert das
   //    Neue hinein, nichts geht verloren.
   string original2 = Anlegen(ordner, "sammlung-b", ref log, ref fehler);
   // This is the second collection with its own copy, used to test a source folder that was moved.
   Kategorie k2 = Bibliotheken.Anlegen("Sammlung B", original2);
   es.Kategorien.Add(k2);
   // A target left over from an earlier run is removed first, because Directory.Move throws when
   // the destination already exists.
   string neuerOrt = Path.Combine(ordner, "verschoben-b");
   // Same as above.
   if (Directory.Exists(neuerOrt)) Directory.Delete(neuerOrt, true);
   // After the move, the category's Quelle still names the old path, which no longer exists.
   Directory.Move(original2, neuerOrt);
   Pruef(Bibliotheken.OhneOriginal(es).Any(x => x.Name == "Sammlung B"),
       "Verschoben: Rueckfrage wird ausgeloest", ref log, ref fehler);
   // Das Fenster tut nach dem Nachfragen dasselbe: neuen Ort eintragen,
   // mitnehmen.
   Symbolbibliothek.Bild("bib:retro/herz").Save(Path.Combine(neuerOrt, "herz-neu.png"), ImageFormat.Png);
   // This does what the window does once the user has named the new place: Quelle is set to the
   // moved folder.
   k2.Quelle = neuerOrt;
   // Nachziehen returns how many files it brought into the copy. Only herz-neu.png is new, because
   // the three earlier files are already in the copy, so 1 is expected and the file must appear in
   // k2.Ordner.
   int neu = Bibliotheken.Nachziehen(k2.Quelle, k2.Ordner);
   Pruef(neu == 1 && File.Exists(Path.Combine(k2.Ordner, "herz-neu.png")),
       "Verschoben: neues Symbol in die Kopie nachgezogen (" + neu + ")", ref log, ref fehler);
   // With Quelle pointing at an existing folder, OhneOriginal must no longer list this category.
   Pruef(!Bibliotheken.OhneOriginal(es).Any(x => x.Name == "Sammlung B"),
       "Verschoben: keine Rueckfrage mehr", ref log, ref fehler);

   // 4. Datei weg: wird erkannt, zeigt Standard.
   Eintrag kaputt = new Eintrag();
   // The target is the user's documents folder, while the symbol path points at a file that was
   // never created.
   kaputt.Name = "Weg"; kaputt.Ziel = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
   // The file name is never created in the test folder, so the missing-file checks below rely on
   // it staying absent.
   kaputt.Symbol = Path.Combine(ordner, "gibt-es-nicht.ico");
   // Vorhanden must report false for the missing file.
   Pruef(!Bibliotheken.Vorhanden(kaputt.Symbol), "Datei fehlt: wird erkannt (Hinweis in der Liste)", ref log, ref fehler);
   Bitmap ersatz = Symbole.Von(kaputt);
   // Symbole.Von must still return a coloured bitmap, so a missing file gives a standard symbol
   // and not a grey image.
   Pruef(ersatz != null && Farbig(ersatz), "Datei fehlt: Standardsymbol statt grau", ref log, ref fehler);

   // 5. Altbestand: Zuweisung im Originalordner wird umgebogen.
   string original3 = Anlegen(ordner, "sammlung-alt", ref log, ref fehler);
   // This is an old-style category: Ordner points straight at the source folder and Quelle is left
   // unset, the layout that Pruefen is expected to migrate.
   Kategorie k3 = new Kategorie();
   k3.Name = "Alt"; k3.Ordner = original3;
   es.Kategorien.Add(k3);
   Eintrag alt = new Eintrag();
   // The entry's symbol points into the original folder, and the entry is only added as a child of
   // a stapel entry.
   alt.Name = "Alt"; alt.Symbol = Path.Combine(original3, "zahnrad.ico");
   // Because the entry sits inside Kinder, the check at 111 only passes if Pruefen looks into
   // child lists as well.
   es.Eintraege.Add(new Eintrag()
       {
        Name = "Stapel", Typ = "stapel", Kinder = new List<Eintrag>() { alt }
       });
   // Pruefen runs over the whole settings object, which now holds both collections already checked
   // above and the old one.
   Bibliotheken.Pruefen(es);
   // After migration, Ordner must lie under Wurzel and Quelle must keep the old source path.
   Pruef(k3.Ordner.StartsWith(Bibliotheken.Wurzel) && k3.Quelle == original3,
       "Alt: Kategorie zeigt jetzt auf die Kopie", ref log, ref fehler);
   // The nested entry's symbol path must have been moved to start with the category's new Ordner.
   Pruef(alt.Symbol.StartsWith(k3.Ordner), "Alt: Zuweisung im Aufklapp-Ordner umgebogen", ref log, ref fehler);

   // 6. Einzeln-Kopie landet in Bibliotheken\Einzeln.
   string symbolpfad = Path.Combine(original3, "zahnrad.ico");
   // Sichern copies one file on its own. The result must lie under Wurzel and exist, and the log
   // text names the Einzeln subfolder.
   string kopiert = Bibliotheken.Sichern(symbolpfad);
   Pruef(kopiert.StartsWith(Bibliotheken.Wurzel) && File.Exists(kopiert),
       "Einzeln: Datei nach Bibliotheken\\Einzeln kopiert", ref log, ref fehler);

   // The log goes into the test folder as bibprobe.txt, replacing the file of any earlier run.
   File.WriteAllText(Path.Combine(ordner, "bibprobe.txt"), log.ToString(), Encoding.UTF8);
   // Any failed check gives 1, and the log shows which ones failed.
   return fehler > 0 ? 1 : 0;
  }

  // Logikproben: Symbole für Sonderziele, selbst gezeichnete Titelleisten,
  // Remote-Fenster, Hilfe, Papierkorb, alte Einstellungen, Windows-Orte
  // und Zoom.
  public static int Logik(string datei)
  {
   // Gleich compares only every fourth pixel in each direction. A 64×64 pair is tested at 16×16 =
   // 256 points, and a null bitmap or a size difference counts as unequal.
   bool Gleich(Bitmap a, Bitmap b)
   {
    if (a == null || b == null || a.Size != b.Size) return false;
    // Checking a sparse grid is enough to tell two different symbols apart, and it keeps the
    // GetPixel calls few.
    for (int y = 0; y < a.Height; y += 4)
     for (int x = 0; x < a.Width; x += 4)
      if (a.GetPixel(x, y) != b.GetPixel(x, y)) return false;
    return true;
   }
   // This log and count are captured by the pruef lambda below instead of being passed by
   // reference.
   StringBuilder log = new StringBuilder();
   int fehler = 0;
   // This works like Pruef: one line per check, and every false result raises fehler by one.
   Action<bool, string> pruef = (gl, s) =>
    {
     log.AppendLine((gl ? "OK    " : "FEHLER ") + s);
     if (!gl) fehler++;
    };

   // These are the two reference images that the settings symbol must not match: the library's
   // gear symbol and the program's own icon.
   Bitmap zahnrad = Symbolbibliothek.Bild("bib:modern/zahnrad");
   Bitmap eigenes;
   // The icon is turned into a 64×64 bitmap, because Gleich rejects pairs of different sizes.
   using (Icon selbst = Programmsymbol.Holen(64))
    eigenes = new Bitmap(selbst.ToBitmap(), 64, 64);

   // The target is a URI scheme with no file behind it, so any symbol must come from Symbole's
   // handling of special targets.
   Bitmap ms = Symbole.Von("ms-settings:");
   pruef(ms != null && Farbig(ms), "ms-settings: hat ein farbiges Symbol");
   // Both sides are scaled to 64×64 first, so a match is found even when Von returns another size.
   pruef(!Gleich(new Bitmap(ms, 64, 64), new Bitmap(zahnrad, 64, 64))
       && !Gleich(new Bitmap(ms, 64, 64), eigenes),
       "ms-settings: ist weder das Sammlungs-Zahnrad noch das Programmsymbol");

   // For a web address, only colour is checked. The check's own text expects the browser's symbol.
   Bitmap ziel = Symbole.Von("https://www.beispiel.example/");
   pruef(ziel != null && Farbig(ziel), "https:// zeigt ein farbiges Symbol (Browser)");

   // An unknown protocol must still give a bitmap, and it must not be the program's own icon.
   Bitmap frei = Symbole.Von("gibtsnicht-protokoll:xyz");
   pruef(frei != null && !Gleich(new Bitmap(frei, 64, 64), eigenes),
       "Unbekanntes Ziel: Windows-Symbol, nicht das Programmsymbol");

   // Selbst gezeichnete Titelleisten (Browser, Office) werden erkannt;
   // richtige Fenster bleiben erlaubt.
   foreach (string kl in new[] { "Chrome_WidgetWin_1", "MozillaWindowClass", "OpusApp", "XLMAIN" })
    pruef(Waechter.SelbstGezeichnet(kl), "Selbst gezeichnete Titelleiste erkannt: " + kl);
   // Windows' own dialog, Explorer and WinForms classes must not count as self-drawn, so they keep
   // the title-bar handling.
   foreach (string kl in new[] { "CabinetWClass", "Notepad", "WindowsForms10.Window.8.app.0.1", "#32770" })
    pruef(!Waechter.SelbstGezeichnet(kl), "Windows-Fenster bleibt erlaubt: " + kl);

   // Remote-Fenster (Remotedesktop, Citrix und andere) sind ausgeschlossen.
   foreach (string pr in new[] { "mstsc.exe", "msrdc.exe", "wfica32.exe", "CDViewer.exe" })
    pruef(Waechter.RemoteProzesse.Contains(pr), "Remote-Fenster ausgeschlossen: " + pr);
   // RemoteProzesse is matched by exact process file name, and explorer.exe must not be in it.
   pruef(!Waechter.RemoteProzesse.Contains("explorer.exe"), "Explorer bleibt erlaubt");
   // ExplorerFenster decides from both the process and the window class.
   pruef(Waechter.ExplorerFenster(new Lage() { Prozess = "explorer.exe", Klasse = "CabinetWClass" }),
       "Nur Explorer: Explorer-Fenster erlaubt");
   // explorer.exe with the class Shell_TrayWnd is rejected, so a matching process name alone is
   // not enough.
   foreach ((string proz, string klasse) in new[] { ("notepad.exe", "Notepad"),
        ("LANVEDOR Mail.exe", "WindowsForms10.Window.8.app.0.1"), ("explorer.exe", "Shell_TrayWnd"),
        ("mmc.exe", "MMCMainFrame") })
    pruef(!Waechter.ExplorerFenster(new Lage() { Prozess = proz, Klasse = klasse }),
        "Nur Explorer: kein Leiste bei " + proz + " / " + klasse);
   // A freshly created settings object must hold "explorer" in Nur.
   pruef(new Einstellungen().Nur == "explorer", "Neue Einstellungen: Standard nur Explorer");

   // Hilfe: mindestens acht Themen, eines zum Update, jedes mit Absätzen.
   foreach (bool en in new[] { false, true })
   {
    // Both the German and the English help are loaded. Each must have at least 8 sections, at
    // least one title starting with "Update", and no section without paragraphs.
    List<Hilfe.Abschnitt> abs = Hilfe.Laden(en);
    // This check allows extra sections and only fixes the minimum.
    bool ok = abs.Count >= 8 && abs.Any(x => x.Titel.StartsWith("Update")) && abs.All(x => x.Absaetze.Count > 0);
    pruef(ok, "Hilfe " + (en ? "EN" : "DE") + ": " + abs.Count + " Themen ("
        + string.Join(", ", abs.Select(x => x.Titel)) + ")");
   }

   // Papierkorb-Symbol wird erkannt.
   Eintrag pap = new Eintrag(); pap.Ziel = "shell:::{645FF040-5081-101B-9F08-00AA002F954E}";
   // Ist must accept the target that the test labels as the recycle bin and reject a plain drive
   // root.
   pruef(Papierkorb.Ist(pap) && !Papierkorb.Ist(new Eintrag() { Ziel = @"C:\" }), "Papierkorb-Symbol wird erkannt");
   // Richtiger Papierkorb: eine Probedatei wandert ohne Nachfrage hinein
   // und ist danach aus dem Ordner verschwunden.
   {
    // This works on a real file in the temp folder, so the check reaches the shell.
    string tmp = System.IO.Path.GetTempPath();
    string proben = "LANVEDOR-TaskPro-Papierkorbprobe-";
    // The name uses the first 8 of the 32 hex digits of a fresh GUID in "N" format, so repeated
    // runs do not collide.
    string kand = System.IO.Path.Combine(tmp, proben + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt");
    File.WriteAllText(kand, "Probe DalnoNia - darf geloescht werden");
    // The check passes only if Verschieben returns true and the file is gone from the temp folder
    // afterwards.
    pruef(Papierkorb.Verschieben(new[] { kand }, IntPtr.Zero, true) && !File.Exists(kand),
        "Datei auf den Papierkorb: verschoben (" + Path.GetFileName(kand) + ")");
   }

   // Ältere Einstellungen bleiben gültig: die alten Nur-Werte werden
   // übersetzt.
   foreach ((string alttext, string alt) in new[] { ("{\"Nur\":\"windows\"}", "explorer"),
        ("{\"Nur\":\"alle\"}", "alle"), ("{\"Nur\":\"windows\",\"Stand\":1}", "windows") })
   {
    // Old settings JSON is read through the normal DataContract serializer, so the translation of
    // Nur happens during or right after reading.
    System.Runtime.Serialization.Json.DataContractJsonSerializer js =
        new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Einstellungen));
    using (MemoryStream strom = new MemoryStream(Encoding.UTF8.GetBytes(alttext)))
    {
     Einstellungen alteEs = (Einstellungen)js.ReadObject(strom);
     // The expected results are: "windows" with no Stand becomes "explorer", "alle" stays "alle",
     // and "windows" with Stand 1 stays "windows". So Stand decides whether "windows" is an old
     // value.
     pruef(alteEs.Nur == alt, "Alte Einstellung \"" + alttext + "\" -> \"" + alteEs.Nur + "\"");
    }
   }

   // Windows-Orte: Dieser PC, Papierkorb und Systemlaufwerk vorhanden,
   // jeder mit Windows-Menue, und nur Orte und Ordner bekommen das
   // Windows-Menue, Programme ihr eigenes.
   List<Systemorte.Ort> orte = Systemorte.Alle();
   // Alle must hold entries whose targets contain the two identifiers the code labels "Dieser PC"
   // and "Papierkorb", plus the system drive root, for example "C:\".
   pruef(orte.Any(o => o.Ziel.Contains("20D04FE0")) && orte.Any(o => o.Ziel.Contains("645FF040"))
       && orte.Any(o => o.Ziel == Path.GetPathRoot(Environment.SystemDirectory)),
       "Windows-Orte: Dieser PC, Papierkorb und Systemlaufwerk dabei (" + orte.Count + " Orte)");
   // These are the same three places. ProbePunkte must find at least two shell menu items for
   // each.
   foreach ((string name, string ort) in new[] {
        ("Dieser PC", "shell:::{20D04FE0-3AEA-1069-A2D8-08002B30309D}"),
        ("Papierkorb", "shell:::{645FF040-5081-101B-9F08-00AA002F954E}"),
        ("Laufwerk", Path.GetPathRoot(Environment.SystemDirectory)) })
   {
    // The returned texts are joined into the log, so a failure shows which items were found.
    List<string> wm = Shellmenue.ProbePunkte(ort);
    pruef(wm.Count >= 2, "Windows-Menue " + name + ": " + string.Join(" | ", wm));
   }
   // Passt must accept a place and a drive root, and reject an executable and a URI target.
   pruef(Shellmenue.Passt(new Eintrag() { Ziel = "shell:::{645FF040-5081-101B-9F08-00AA002F954E}" })
       && Shellmenue.Passt(new Eintrag() { Ziel = Path.GetPathRoot(Environment.SystemDirectory) })
       && !Shellmenue.Passt(new Eintrag() { Ziel = Path.Combine(Environment.SystemDirectory, "notepad.exe") })
       && !Shellmenue.Passt(new Eintrag() { Ziel = "ms-settings:" }),
       "Windows-Menue nur fuer Orte/Ordner, Programme behalten das eigene Menue");
   {
    // Der letzte Befehl im Menue des Systemlaufwerks wird ausgefuehrt; er
    // oeffnet ein Fenster mit dem Laufwerksnamen im Titel. Ist es zu
    // finden, wurde der Befehl ausgefuehrt.
    string lw = Path.GetPathRoot(Environment.SystemDirectory);
    // With an empty menu, LastOrDefault gives null and ?? turns it into "", which ProbeAusfuehren
    // then receives.
    string letzte = Shellmenue.ProbePunkte(lw).LastOrDefault() ?? "";
    bool fuehrt = Shellmenue.ProbeAusfuehren(lw, letzte);
    // Polling, not waiting, is used because the command opens its window asynchronously.
    IntPtr dlg = IntPtr.Zero;
    System.Diagnostics.Stopwatch uhr = System.Diagnostics.Stopwatch.StartNew();
    // The loop polls for up to 8 seconds in steps of about 100 ms. DoEvents lets this thread
    // process the messages that create the window.
    while (dlg == IntPtr.Zero && uhr.ElapsedMilliseconds < 8000)
    {
     Application.DoEvents();
     System.Threading.Thread.Sleep(100);
     // Returning false from the callback stops EnumWindows as soon as a match is found.
     Native.EnumWindows((h, l) =>
         { int pid; Native.GetWindowThreadProcessId(h, out pid);
           StringBuilder sb = new StringBuilder(256); Native.GetWindowText(h, sb, 256);
           // Only windows of this process whose title contains the drive without the trailing
           // separator count, so for "C:\" the text searched for is "C:".
           if (pid == System.Diagnostics.Process.GetCurrentProcess().Id && sb.ToString().Contains(lw.TrimEnd(Path.DirectorySeparatorChar)))
           { dlg = h; return false; }
           return true; }, IntPtr.Zero);
    }
    // The check passes only if ProbeAusfuehren reported success and the window was found within
    // the timeout.
    pruef(fuehrt && dlg != IntPtr.Zero, "Windows-Menue fuehrt aus: \"" + letzte + "\" von " + lw + " geoeffnet (verdeckt)");
    // Das Fenster wieder schliessen.
    if (dlg != IntPtr.Zero) Native.PostMessage(dlg, 0x010, IntPtr.Zero, IntPtr.Zero);
   }

   // Zoom 200 means a 2.0 factor at the centre, and ZoomBreite 1 narrows the spread.
   Einstellungen tz = new Einstellungen { Zoom = 200, ZoomBreite = 1 };
   float[] zl = LeistenZeichner.Ziele(5, 2, tz);
   // The checks read the result as five factors: index 2 must be 2.0, its neighbour index 1 must
   // lie strictly between 1 and 2, and the edge index 0 must be 1.0. All comparisons allow 0.01.
   pruef(Math.Abs(zl[2] - 2f) < 0.01f && zl[1] > 1f && zl[1] < 2f
       && Math.Abs(zl[0] - 1f) < 0.01f, "Zoom: Mitte 200 %, Nachbar dazwischen, Rand 100 %");
   // At Zoom 100 the same call must return 1.0 for every slot.
   tz.Zoom = 100;
   pruef(LeistenZeichner.Ziele(5, 2, tz).All(f => Math.Abs(f - 1f) < 0.01f), "Zoom aus: nichts waechst");

   // The log path comes from the caller, and the file is replaced on each run.
   File.WriteAllText(datei, log.ToString(), Encoding.UTF8);
   return fehler > 0 ? 1 : 0;
  }

  // Hauptfenster maximiert und normal, Aufklapp-Ordner der Leiste,
  // Windows-Orte mit Symbolen und die Textgröße.
  public static int Fenster(string datei)
  {
   StringBuilder log = new StringBuilder();
   int fehler = 0;
   Action<bool, string> pruef = (gl, was) => { log.AppendLine((gl ? "OK    " : "FEHLER ") + was); if (!gl) fehler++; };

   // The window is opened twice, once as if it was last maximized and once as normal, with a new
   // Hauptfenster each time.
   foreach (bool gross in new[] { true, false })
   {
    // FensterGross is the saved state that the constructor reads.
    Einstellungen e = new Einstellungen { FensterGross = gross };
    // The settings getter returns the local e, and the second callback does nothing.
    using (Hauptfenster f = new Hauptfenster(() => e, () => { }))
    {
     f.Show();
     Application.DoEvents();
     Application.DoEvents();
     // The working area of the window's own monitor, excluding the taskbar, is the reference for
     // the normal-state checks.
     Rectangle arbeit = Screen.FromHandle(f.Handle).WorkingArea;
     if (gross)
     {
      // FensterGross = true must lead to Maximized right after Show.
      pruef(f.WindowState == FormWindowState.Maximized, "Start maximiert, weil zuletzt maximiert (" + f.WindowState + ")");
      using (Bitmap b = f.AlsBild())
       b.Save(Path.ChangeExtension(datei, ".max.png"), ImageFormat.Png);
      // Each page is shown and saved next to the log. For a log named fenster.txt, ChangeExtension
      // gives fenster.max-info.png and so on.
      foreach (string seite in new[] { "aussehen", "einstellungen", "leiste", "programme", "lizenz", "info", "menue", "symbole" })
      {
       f.SeiteZeigen(seite);
       Application.DoEvents();
       using (Bitmap b = f.AlsBild())
        b.Save(Path.ChangeExtension(datei, ".max-" + seite + ".png"), ImageFormat.Png);
      }
      pruef(f.MaximizeBox, "Maximieren-Knopf aktiv");
      // The first child control is taken as the page stage, and null is handled in case the form
      // has none.
      Control buehne = f.Controls.Cast<Control>().FirstOrDefault();
      // The DPI factor turns the font limit into pixels: at 144 DPI, skala is 1.5 and the limit is
      // 13.333 × 1.5 + 0.1 ≈ 20.1.
      float skala = Native.Dpi(f.Handle) / 96f;
      // The stage must stay inside the client area and be at most 2 px smaller in each direction,
      // and the font must not have grown when maximized.
      bool fuellt = buehne != null
          && buehne.Right <= f.ClientSize.Width && buehne.Bottom <= f.ClientSize.Height
          && buehne.Width >= f.ClientSize.Width - 2 && buehne.Height >= f.ClientSize.Height - 2
          && f.Font.Size <= 13.333333f * skala + 0.1f;
      // The stage bounds are kept only for the log text, and they are null without a stage.
      Rectangle? lage = buehne?.Bounds;
      pruef(fuellt, "Maximiert: Seite fuellt das ganze Fenster, Schrift bleibt normal ("
          + f.Font.Size.ToString("0.0") + " px, " + lage + " in " + f.ClientSize + ")");
     }
     else
     {
      // Bounds includes the frame, so the whole window must fit inside the working area.
      Rectangle r = f.Bounds;
      pruef(arbeit.Contains(r), "Normal: ganz im Arbeitsbereich (" + r + " in " + arbeit + ")");
      // The left and right margins may differ by at most 2 px.
      int links = r.Left - arbeit.Left, rechts = arbeit.Right - r.Right;
      pruef(Math.Abs(links - rechts) <= 2, "Normal: waagerecht zentriert (links " + links + ", rechts " + rechts + ")");
      // On a 1920 px wide working area, the allowed width runs from 768 to 1344 px.
      pruef(r.Width >= arbeit.Width * 0.4 && r.Width <= arbeit.Width * 0.7,
          "Normal: mittelgross, 40-70 % der Breite (" + r.Width + " von " + arbeit.Width + ")");
      float vorher = f.Font.Size;
      // The client area is cut to 60 percent with integer math, for example 1000×700 becomes
      // 600×420.
      f.ClientSize = new Size(f.ClientSize.Width * 6 / 10, f.ClientSize.Height * 6 / 10);
      // ProbeGroesseUebernehmen is called right after the resize and before the font is read, so
      // the smaller size is applied.
      f.ProbeGroesseUebernehmen();
      Application.DoEvents();
      float nachher = f.Font.Size;
      Control buehne = f.Controls.Cast<Control>().FirstOrDefault();
      // The font must drop below 70 percent of its earlier size, which is more than the 60 percent
      // size cut alone would force.
      pruef(nachher < vorher * 0.7f, "Kleineres Fenster: Schrift kleiner (" + vorher.ToString("0.0") + " -> " + nachher.ToString("0.0") + " px)");
      // Every visible control of the stage that reaches more than 2 px past the stage's right or
      // bottom edge is listed with its type, text and bounds.
      List<string> raus = buehne != null
          ? buehne.Controls.Cast<Control>()
              .Where(c => c.Visible && (c.Right > buehne.Width + 2 || c.Bottom > buehne.Height + 2))
              .Select(c => c.GetType().Name + " '" + c.Text + "' " + c.Bounds + " in " + buehne.Size).ToList()
          : new List<string> { "keine Buehne" };
      // The stage itself is also added if it reaches more than 2 px past the client area.
      if (buehne != null && (buehne.Right > f.ClientSize.Width + 2 || buehne.Bottom > f.ClientSize.Height + 2))
       raus.Add("Buehne " + buehne.Bounds + " in " + f.ClientSize);
      pruef(raus.Count == 0, "Kleineres Fenster: alle Knoepfe und Felder passen hinein"
          + (raus.Count > 0 ? " - raus: " + string.Join("; ", raus) : ""));
      using (Bitmap b = f.AlsBild())
       b.Save(Path.ChangeExtension(datei, ".klein.png"), ImageFormat.Png);
     }
     f.Close();
    }
   }

   // Aufklapp-Ordner der Leiste: per Klick und per Überfahren, und er
   // klappt wieder zu, wenn die Maus weggeht.
   Einstellungen es = new Einstellungen();
   // There is one stapel entry with a single child at index 0 and a plain program entry at index
   // 1.
   es.Eintraege.Add(new Eintrag { Name = "System", Typ = "stapel", Kinder = new List<Eintrag> { new Eintrag { Name = "Editor", Ziel = @"C:\Windows\notepad.exe" } } });
   es.Eintraege.Add(new Eintrag { Name = "Explorer", Ziel = @"C:\Windows\explorer.exe" });
   // Skala is set in the initializer, before ZeigenBei lays the bar out.
   using (LeistenFenster lf = new LeistenFenster(() => es, () => Thema.DunkelT) { Skala = 1.5f })
   {
    // The bar is placed at a fixed screen point, so the menu checks below work in screen
    // coordinates.
    lf.ZeigenBei(800, 100);
    Application.DoEvents();
    // Hovering index 0 before opening must show the name or the zoom of that entry.
    lf.ProbeHover(0);
    pruef(lf.ZeigtBeschriftungOderZoom, "Vor dem Oeffnen: Name/Vergroesserung sichtbar");
    // The menu opened by click must start at or below the bottom of the strip on the screen.
    ContextMenuStrip menue = lf.StapelOeffnen(0);
    Application.DoEvents();
    pruef(menue.Top >= lf.StreifenAufBildschirm.Bottom, "Aufklapp-Ordner offen: Liste beginnt unter dem Symbol");
    // The strip rectangle is read once and then used both for this check and for the cursor point
    // below.
    Rectangle streifen = lf.StreifenAufBildschirm;
    pruef(menue.Visible && menue.Bounds.Top >= streifen.Bottom,
        "Menue liegt unter der Leiste (Menue oben " + menue.Bounds.Top + ", Leiste unten " + streifen.Bottom + ")");
    menue.Close();
    Application.DoEvents();
    // The second way of opening is by hovering, and HoverMenueOffen reports it.
    lf.ProbeHoverOeffnen(0);
    Application.DoEvents();
    pruef(lf.HoverMenueOffen, "Aufklapp-Ordner per Ueberfahren offen");
    // The fake cursor sits 5 px inside the strip's top-right corner, which is on the bar but away
    // from index 0.
    lf.probeCursor = new Point(streifen.Right - 5, streifen.Top + 5);
    Stopwatch uhr = Stopwatch.StartNew();
    // ProbeHoverPruefen is called about every 30 ms for at most 1.5 s, until the hover menu
    // closes.
    while (lf.HoverMenueOffen && uhr.ElapsedMilliseconds < 1500)
    {
     lf.ProbeHoverPruefen();
     Application.DoEvents();
     System.Threading.Thread.Sleep(30);
    }
    // The elapsed time is logged, so a slow close that still ends within 1.5 s can be seen.
    pruef(!lf.HoverMenueOffen, "Maus vom Ordner weg: Liste klappt zu (" + uhr.ElapsedMilliseconds + " ms)");
    // The fake cursor is cleared before the bar is closed.
    lf.probeCursor = null;
    lf.Close();
   }

   // Windows-Orte: Laufwerke und die festen Orte mit farbigem Symbol.
   List<Systemorte.Ort> orte = Systemorte.Alle();
   // A drive is recognised as a three-character target with ':' at index 1, for example "D:\".
   pruef(orte.Any(o => o.Ziel.Length == 3 && o.Ziel[1] == ':'),
       "Laufwerke werden angeboten (" + string.Join(", ", orte.Where(o => o.Ziel.Length == 3).Select(o => o.Ziel)) + ")");
   // These are the three fixed places, looked up by their localized names.
   foreach (string name in new[] { "ort_diese_pc", "ort_papierkorb", "ort_systemsteuerung" })
   {
    // Texte.Get gives the name in the current language, so the lookup matches whatever language
    // Systemorte.Alle used.
    Systemorte.Ort ort = orte.FirstOrDefault(x => x.Name == Texte.Get(name));
    Bitmap bild = ort == null ? null : Symbole.Von(ort.Ziel);
    pruef(ort != null && bild != null && Farbig(bild), Texte.Get(name) + ": angeboten, mit echtem farbigem Symbol");
   }
   // The drive is given without a trailing separator, and the symbol must still be coloured.
   Bitmap laufwerk = Symbole.Von("C:");
   pruef(laufwerk != null && Farbig(laufwerk), "Laufwerk C: hat ein Laufwerkssymbol");

   // Textgröße 130 %: Schrift und Knöpfe wachsen mit.
   float schrift100 = 0f, schrift130 = 0f;
   int knopf100 = 0, knopf130 = 0;
   // Two windows are opened with text size 100 and 130, and the font size and first button height
   // of each are recorded.
   foreach (int groesse in new[] { 100, 130 })
   {
    Einstellungen e = new Einstellungen { Textgroesse = groesse };
    using (Hauptfenster f = new Hauptfenster(() => e, () => { }))
    {
     f.Show();
     Application.DoEvents();
     // The button is the first LanvedorKnopf on the first child control, and First throws if there
     // is none.
     LanvedorKnopf knopf = f.Controls.Cast<Control>().First().Controls.OfType<LanvedorKnopf>().First();
     if (groesse == 100) { schrift100 = f.Font.Size; knopf100 = knopf.Height; }
     else { schrift130 = f.Font.Size; knopf130 = knopf.Height; }
     if (groesse == 130)
      using (Bitmap b = f.AlsBild())
       b.Save(Path.ChangeExtension(datei, ".text130.png"), ImageFormat.Png);
     f.Close();
    }
   }
   // Both values must grow by more than 20 percent. For a 13.3 px font, 130 percent must give more
   // than 16.0 px.
   pruef(schrift130 > schrift100 * 1.2f && knopf130 > knopf100 * 1.2f,
       string.Format("Textgroesse 130 %: Schrift {0:0.0} -> {1:0.0} px, Knopf {2} -> {3} px", schrift100, schrift130, knopf100, knopf130));

   File.WriteAllText(datei, log.ToString(), Encoding.UTF8);
   return fehler > 0 ? 1 : 0;
  }

  // Bildtafeln aller Symbolstile in dunkel und hell, dazu die Symbolwahl
  // in beiden Designs.
  public static void Zusatzbilder(string ordner, Einstellungen e)
  {
   // Each style is drawn on a dark and on a light theme, one PNG per pair.
   foreach (string stil in Symbolbibliothek.Stile)
   {
    foreach (bool dunkel in new[] { true, false })
    {
     Thema t = dunkel ? Thema.DunkelT : Thema.HellT;
     // The names are listed once per bitmap, and the grid size is worked out from their count.
     List<string> namen = System.Linq.Enumerable.ToList<string>(Symbolbibliothek.Namen());
     // There are 8 columns of 72 px cells, and the row count is rounded up. For 20 names, (20 + 7)
     // / 8 = 3 rows and a bitmap of 596 × 236 px including the 10 px margin.
     int cols = 8, z = 72, zeilen = (namen.Count + cols - 1) / cols;
     using (Bitmap bi = new Bitmap(cols * z + 20, zeilen * z + 20))
     {
      using (Graphics g = Graphics.FromImage(bi))
      {
       g.Clear(t.Panel);
       // Retro symbols are scaled with nearest neighbour, so their pixel edges stay hard, while
       // the other styles get smooth bicubic scaling.
       g.InterpolationMode = stil == "retro" ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic;
       // Each symbol is drawn at 64 px, offset 4 px inside its 72 px cell.
       g.PixelOffsetMode = PixelOffsetMode.Half;
       for (int i = 0; i < namen.Count; i++)
        g.DrawImage(Symbolbibliothek.Bild("bib:" + stil + "/" + namen[i]),
            new Rectangle(10 + (i % cols) * z + 4, 10 + (i / cols) * z + 4, 64, 64));
      }
      // The file name is made from the style and dark or light, for example
      // sammlung-retro-hell.png.
      bi.Save(Path.Combine(ordner, "sammlung-" + stil + "-" + (dunkel ? "dunkel" : "hell") + ".png"), ImageFormat.Png);
     }
    }
   }
   // Die Symbolwahl, dunkel auf Deutsch, hell auf Englisch.
   foreach (string design in new[] { "dunkel", "hell" })
   {
    // The caller's settings object is changed in place: the design, and the language tied to it.
    e.Design = design;
    e.Sprache = design == "dunkel" ? "de" : "en";
    // The language is set before the Symbolwahl is created.
    Texte.Setzen(e.Sprache);
    Thema t = Thema.Aus(design);
    // The window opens with a retro folder symbol as its current choice, at scale 1.
    using (Symbolwahl s = new Symbolwahl(e, t, 1, "bib:retro/ordner-blau-zu"))
    {
     s.Show(); Application.DoEvents();
     // Only the client area is saved, through Fensterbild.
     using (Bitmap bi = Fensterbild(s))
      bi.Save(Path.Combine(ordner, "symbolwahl-" + design + ".png"), ImageFormat.Png);
     s.Close();
    }
   }
  }

  // Fensterinhalt als Bitmap: nur der Innenbereich, ohne Rahmen.
  public static Bitmap Fensterbild(Form f)
  {
   // The whole form, frame included, is drawn first, and the client part is cut out of it
   // afterwards.
   using (Bitmap alles = new Bitmap(f.Width, f.Height))
   {
    // DrawToBitmap draws the form itself, so windows lying over it on the screen do not appear.
    f.DrawToBitmap(alles, new Rectangle(0, 0, f.Width, f.Height));
    // The screen position of the client origin, minus the form's Left and Top, gives the frame's
    // offset inside the full bitmap.
    Point o = f.PointToScreen(Point.Empty);
    // For a form at (100,100) whose client area starts at (108,131), the copy begins at (8,31) in
    // the full bitmap.
    Bitmap innen = new Bitmap(f.ClientSize.Width, f.ClientSize.Height);
    using (Graphics g = Graphics.FromImage(innen))
     g.DrawImage(alles, new Rectangle(0, 0, innen.Width, innen.Height),
         new Rectangle(o.X - f.Left, o.Y - f.Top, innen.Width, innen.Height), GraphicsUnit.Pixel);
    // The full bitmap is disposed by the using block, and the returned client bitmap belongs to
    // the caller.
    return innen;
   }
  }

  // Bilder des Was-ist-neu-Fensters, einmal für die laufende Version und
  // einmal beim Update, jeweils vom Bildschirm abfotografiert.
  internal static int WasIstNeuBild(string ordner, string design)
  {
   // The run happens twice: first for the current version, then as shown for an update.
   Directory.CreateDirectory(ordner);
   foreach (bool beiUpdate in new[] { false, true })
   {
    // The hook is set again for each run. Because the foreach variable is new on each pass, each
    // lambda sees its own beiUpdate and file name.
    WasIstNeu.Probe = f =>
     {
      f.StartPosition = FormStartPosition.Manual;
      f.Location = new Point(10, 10);
      // Sichtbar stellen, zeichnen lassen und nur das Fenster abfotografieren.
      f.Show();
      // The window gets about 700 ms of message pumping to paint itself before it is captured.
      DateTime start = DateTime.Now;
      while ((DateTime.Now - start).TotalMilliseconds < 700)
      {
       Application.DoEvents();
       System.Threading.Thread.Sleep(30);
      }
      // CopyFromScreen copies whatever is on the screen at the window's place, so anything
      // covering it ends up in the image.
      using (Bitmap bild = new Bitmap(f.Width, f.Height))
      {
       using (Graphics gr = Graphics.FromImage(bild))
        gr.CopyFromScreen(f.Location, Point.Empty, f.Size);
       bild.Save(Path.Combine(ordner, design + (beiUpdate ? "-wn-update.png" : "-wn.png")), ImageFormat.Png);
      }
      f.Close();
     };
    // The update run passes the literal version text, the longer NeuText variant and the install
    // caption, while the normal run passes the title, the current version and the close caption.
    if (beiUpdate)
     WasIstNeu.Zeigen(Thema.Aus(design), 1f, Texte.Get("upd_neu", "0.6.2"), Texte.Get("wn_du_nutzt", Program.Version),
         Hilfe.NeuText(false, false), Texte.Get("wn_installieren"));
    else
     WasIstNeu.Zeigen(Thema.Aus(design), 1f, Texte.Get("wn_titel"), Texte.Get("version", Program.Version),
         Hilfe.NeuText(false, true), Texte.Get("mn_schliessen"));
   }
   // The hook is cleared after both runs, so later WasIstNeu calls in the same process do not go
   // through it.
   WasIstNeu.Probe = null;
   return 0;
  }

  // Seitenbilder: die Bedienoberfläche, jede Seite für sich.
  internal static int Seitenbilder(string ordner, string design)
  {
   // The output folder is created if missing, and existing PNGs of the same name are overwritten.
   Directory.CreateDirectory(ordner);
   // FensterGross = false keeps the window from opening maximized, so the fixed Bounds below
   // decide its size.
   Einstellungen es = new Einstellungen { FensterGross = false, Design = design };
   es.Eintraege.Add(new Eintrag() { Name = "Explorer", Symbol = "bib:modern/haus" });
   es.Eintraege.Add(new Eintrag() { Name = "Einstellungen", Symbol = "bib:modern/zahnrad" });
   es.Eintraege.Add(new Eintrag() { Name = "Ordner", Typ = "stapel", Kinder = new List<Eintrag>() });
   using (Hauptfenster f = new Hauptfenster(() => es, () => { }))
   {
    // A manual start position is needed so that the Bounds set at the origin are kept.
    f.StartPosition = FormStartPosition.Manual;
    // Feste Größe, damit die Bilder vergleichbar sind.
    f.Bounds = new Rectangle(0, 0, 1400, 900);
    f.Show();
    // Pages that throw are logged to the console, and the screen at that moment is captured
    // anyway.
    foreach (string seite in new[] { "symbole", "aussehen", "leiste", "allgemein", "lizenz", "hilfe", "menue" })
    {
     try { f.SeiteZeigen(seite); }
     catch (Exception ex) { Console.WriteLine(seite + ": " + ex.Message); }
     // Kacheln bebildern sich nach: etwas warten, bevor fotografiert wird.
     DateTime warte = DateTime.Now;
     // This waits about 900 ms while pumping messages, so that tiles loading their images later
     // are finished.
     while ((DateTime.Now - warte).TotalMilliseconds < 900) { Application.DoEvents(); System.Threading.Thread.Sleep(30); }
     // The image is copied from the screen at the form's position, with the same size as the form.
     using (Bitmap bild = new Bitmap(f.Width, f.Height))
     {
      using (Graphics g = Graphics.FromImage(bild))
       g.CopyFromScreen(f.Location, Point.Empty, f.Size);
      bild.Save(Path.Combine(ordner, design + "-" + seite + ".png"), ImageFormat.Png);
     }
    }
   }
   return 0;
  }

  // Bilder: ein gefüllter Aufklapp-Ordner als Stapelraster in zwei Designs
  // und das Farbwahl-Fenster.
  internal static int Bilder060(string ordner)
  {
   Directory.CreateDirectory(ordner);
   // Viele Einträge, ein sehr langer Name und ein Unterordner.
   Eintrag st = new Eintrag() { Name = "Coding Workspace", Typ = "stapel", Kinder = new List<Eintrag>() };
   // There are twelve names, one of them very long, to fill the grid.
   string[] namen = { "LANVEDOR Mail", "LANVEDOR Cloud", "LANVEDOR Studio", "Task Pro", "Radio",
       "Media Server", "Notizen", "Ein sehr langer Programmname zum Testen", "Bilder",
       "Musik", "Videos", "Downloads" };
   // The symbols repeat through i % 4, so entry 5 gets "bib:modern/zahnrad".
   string[] sym = { "bib:modern/haus", "bib:modern/zahnrad", "bib:retro/herz",
       "bib:modern/ordner-tuerkis-zu" };
   // Every named child gets a symbol, while the last child added below is an empty sub-stapel.
   for (int i = 0; i < namen.Length; i++)
    st.Kinder.Add(new Eintrag() { Name = namen[i], Symbol = sym[i % sym.Length] });
   // The sub-stapel has an empty Kinder list, so the grid draws a folder with no content.
   st.Kinder.Add(new Eintrag() { Name = "Unterordner", Typ = "stapel", Kinder = new List<Eintrag>() });
   // The grid is built for two designs, and both callbacks passed in do nothing.
   foreach (string design in new[] { "lanvedor", "hell" })
    using (Stapelraster sr = new Stapelraster(st, Thema.Aus(design), 1.25f, new Size(1600, 900),
        x => { }, () => { }))
    using (Bitmap bi = new Bitmap(sr.Width, sr.Height))
    {
     // The grid is drawn at its own size without being shown on the screen.
     sr.DrawToBitmap(bi, new Rectangle(Point.Empty, sr.Size));
     bi.Save(Path.Combine(ordner, "stapel-" + design + ".png"), ImageFormat.Png);
    }

   // The colour window is a non-public nested type, so it is reached through reflection and built
   // with the four arguments shown. If GetNestedType finds nothing, CreateInstance throws.
   using (Form r = (Form)Activator.CreateInstance(typeof(Farbwahl).GetNestedType("Fenster", BindingFlags.NonPublic),
       new object[] { Thema.Aus("lanvedor"), 1.25f, "Rahmenfarbe wählen", "#18c8ff" }))
   {
    // CreateControl creates the handle and children without showing the window, which DrawToBitmap
    // needs.
    r.CreateControl();
    // Only the client area is drawn.
    using (Bitmap bi = new Bitmap(r.ClientSize.Width, r.ClientSize.Height))
    {
     r.DrawToBitmap(bi, new Rectangle(Point.Empty, r.ClientSize));
     bi.Save(Path.Combine(ordner, "farbwahl.png"), ImageFormat.Png);
    }
   }
   return 0;
  }

  // Das Kontextmenü des Docks für Programm, Ordner und freie Fläche als
  // Text auf der Konsole.
  internal static int DockMenue()
  {
   // The settings hold a program and a stapel, and the dock menu is printed for each of them and
   // for null.
   Einstellungen es = new Einstellungen();
   // The target only has to be non-empty, because the menu is built and never run.
   Eintrag programm = new Eintrag() { Name = "Notepad", Ziel = @"/bin/sh" };
   Eintrag ordner = new Eintrag() { Name = "Ordner", Typ = "stapel" };
   es.Eintraege.Add(programm); es.Eintraege.Add(ordner);
   // The dock is built from the local settings with a fixed design.
   DockFenster d = new DockFenster(() => es, () => Thema.Aus("lanvedor"));
   // A null entry stands for a right-click on empty dock space.
   foreach ((string name, Eintrag ziel) in new[] { ("Programm", programm), ("Ordner", ordner), ("Freie Flaeche", null) })
   {
    Console.WriteLine("== " + name);
    // The menu is disposed after printing, and Ausgeben walks its items recursively.
    using (ContextMenuStrip m = d.KontextmenueProbe(ziel)) Ausgeben(m.Items, "  ");
   }
   return 0;
  }
  /// <summary>
  /// Ausgeben prints one line per item, with children indented four more spaces per level.
  /// </summary>
  private static void Ausgeben(ToolStripItemCollection items, string ein)
  {
   foreach (ToolStripItem it in items)
   {
    // A separator is printed as "----", and nothing else about it is printed.
    if (it is ToolStripSeparator) { Console.WriteLine(ein + "----"); continue; }
    ToolStripMenuItem m = it as ToolStripMenuItem;
    // A checked item gets the prefix "[x] ", and a disabled one the suffix " (grau)".
    Console.WriteLine(ein + (m != null && m.Checked ? "[x] " : "") + it.Text + (it.Enabled ? "" : " (grau)"));
    // Only ToolStripMenuItem children are followed, and other item types are printed flat.
    if (m != null && m.HasDropDownItems) Ausgeben(m.DropDownItems, ein + "    ");
   }
  }

  // Ruhe im Dock: die Maus fährt über das Dock, die Symbole wachsen Takt
  // für Takt nach. Gemessen wird, ob das Dock im Fenster bleibt, wie weit
  // es pro Takt springt und ob Maus und getroffenes Symbol übereinstimmen.
  internal static int DockRuhe()
  {
   // The dock is simulated only through DockZeichner's static functions, with no window created.
   Einstellungen es = new Einstellungen();
   // 9 Einträge, darunter ein Ordner und ein Trenner.
   for (int i = 0; i < 9; i++) es.Eintraege.Add(i == 5 ? new Eintrag { Name = "Ordner", Typ = "stapel" }
       : i == 3 ? new Eintrag { Typ = "trenner" } : new Eintrag { Name = "P" + i });
   // mangel counts scenarios in which the dock left its window and is returned, so 0 means all
   // three fit.
   int mangel = 0;
   // The settings are changed cumulatively: "zoom 200" stays set while "breite 3" is run.
   foreach (string lage in new[] { "mitte", "zoom 200", "breite 3" })
   {
    // Zoom 200 means a factor of 2.0 under the mouse.
    if (lage == "zoom 200") es.Zoom = 200;
    if (lage == "breite 3") es.ZoomBreite = 3;
    float s = 1.25f;
    int px = es.DockPx;
    float lang = DockZeichner.Laenge(es.Eintraege, null, px, s);
    int zus = DockZeichner.Zusatz(es.Eintraege, es, px, s);
    // The window width is the resting length, twice the extra width from Zusatz, and 24 scaled
    // units. At s = 1.25 that last part is 30 px.
    int breite = (int)Math.Ceiling(lang) + 2 * zus + (int)(6 * 4 * s);
    // rueck is the left margin that centres the resting dock in that window.
    float rueck = (breite - lang) / 2f;
    // The animated factors start from Eins and are then eased toward each step's target.
    float[] sym = DockZeichner.Eins(es.Eintraege.Count);
    float min = 1e9f, max = -1e9f, schritt = 0, zuvor = float.NaN;
    int uneinig = 0;
    // For the 20 steps with u < 0 the mouse is off the dock (zeig = -1), and the factors settle.
    // After that the mouse moves from 0 to lang in 400 steps.
    for (int u = -20; u <= 400; u++)
    {
     // The mouse position is measured along the resting dock, with no margin.
     float zeig = u < 0 ? -1 : lang * u / 400;
     // Fisch gives the target factor of every entry for this mouse position.
     float[] zielr = DockZeichner.Fisch(es.Eintraege, zeig, es, px, s);
     for (int i = 0; i < sym.Length; i++)
     {
      float d = zielr[i] - sym[i];
      // Each step covers a quarter of the remaining distance and snaps once that distance is under
      // 0.01. From 1 toward 2 this gives 1.25, then 1.4375, then 1.578.
      sym[i] = Math.Abs(d) < 0.01f ? zielr[i] : sym[i] + d * 0.25f;
     }
     // The width is worked out from the current eased factors, not from the targets.
     float breit = DockZeichner.Laenge(es.Eintraege, sym, px, s);
     // The grown dock stays centred on the resting one, so its start moves left by half of the
     // extra width.
     float anf = rueck - (breit - lang) / 2f;
     // schritt keeps the largest jump of the start between two steps, and the first step has
     // nothing to compare with.
     if (!float.IsNaN(zuvor)) schritt = Math.Max(schritt, Math.Abs(anf - zuvor));
     zuvor = anf;
     min = Math.Min(min, anf); max = Math.Max(max, anf + breit);
     // Every tenth step with the mouse on the dock, the hit test is compared.
     if (zeig >= 0 && u % 10 == 0)
     {
      // RuheIndex picks the entry from the resting layout.
      int rein = DockZeichner.RuheIndex(es.Eintraege, zeig, px, s);
      // Welches Symbol liegt gerade unter der Maus: das, in dessen
      // gezeichnetem Bereich die Mausstelle liegt.
      float zp = anf + DockZeichner.Rand(s);
      // The mouse position is converted into window coordinates with the same margin that centres
      // the resting dock.
      float zeigp = rueck + zeig;
      int traf = -1;
      int slot = DockZeichner.Slot(px, s);
      for (int i = 0; i < sym.Length; i++)
      {
       // A separator takes 0.4 of a slot, and other entries take their factor times the slot
       // width.
       float e = es.Eintraege[i].IstTrenner ? slot * 0.4f : slot * sym[i];
       if (zeigp >= zp && zeigp < zp + e) traf = i;
       zp += e;
      }
      // A miss counts only when RuheIndex found an entry and the drawn hit is a different one.
      if (rein >= 0 && traf != rein) uneinig++;
     }
    }
    // The dock is inside only if its leftmost start and rightmost end never left 0 to breite
    // during the whole sweep.
    bool drin = min >= 0 && max <= breite;
    Console.WriteLine($"{lage}: Fenster {breite}px, Dock von {min:0} bis {max:0} -> {(drin ? "ganz drin" : "ABGESCHNITTEN")}, groesster Schritt pro Takt {schritt:0.0}px, Maus/Symbol uneinig {uneinig}x");
    // Only a cut-off dock counts as a fault, while jump size and hit mismatches are just printed.
    if (!drin) mangel++;
   }
   // The return value is the number of cut-off scenarios, from 0 to 3.
   return mangel;
  }

  // Bilder des Docks: alle vier Kanten in zwei Designs, die freie
  // Beschriftung und die Vorschau am Einstellungsreiter.
  internal static int DockBilder(string ordner)
  {
   // The entries cover plain symbols, a separator, a stapel and a very long name.
   Directory.CreateDirectory(ordner);
   Einstellungen es = new Einstellungen();
   es.Eintraege.Add(new Eintrag() { Name = "Explorer", Symbol = "bib:modern/haus" });
   es.Eintraege.Add(new Eintrag() { Name = "Einstellungen", Symbol = "bib:modern/zahnrad" });
   es.Eintraege.Add(new Eintrag() { Typ = "trenner" });
   es.Eintraege.Add(new Eintrag() { Name = "Ordner", Typ = "stapel" });
   es.Eintraege.Add(new Eintrag() { Name = "Lieblingsprogramm mit langem Namen", Symbol = "bib:retro/herz" });
   es.Eintraege.Add(new Eintrag() { Name = "Bilder", Symbol = "bib:retro/ordner-blau-zu" });

   // Two designs times four edges gives eight images. The edge numbers go in as ints, and the
   // names are used only in the file names.
   foreach (string design in new[] { "lanvedor", "hell" })
   foreach ((int kante, string name) in new[] { (1, "oben"), (3, "unten"), (0, "links"), (2, "rechts") })
   {
    float s = 1.25f;
    int px = es.DockPx;
    bool waag = DockZeichner.Waagrecht(kante);
    // The image length is the resting length plus the extra width from Zusatz plus 20 px of slack.
    int breite = (int)DockZeichner.Laenge(es.Eintraege, null, px, s) + DockZeichner.Zusatz(es.Eintraege, es, px, s) + 20;
    // The image thickness adds scaled shares of the symbol size and the space for the names to the
    // dock's own thickness.
    int hoehe = DockZeichner.Dicke(px, s) + (int)(px * s * 0.5f) + (int)(px * s * 0.45f) + DockZeichner.NamenPlatz(es.Eintraege, es, waag, s) + 10;
    // For vertical edges, width and height are swapped.
    Size gr = waag ? new Size(breite, hoehe) : new Size(hoehe, breite);
    // The factors come from Ziele for these entries, so the dock is drawn as if zoomed, not at
    // rest.
    float[] sym = DockZeichner.Ziele(es.Eintraege, 4, es);
    using (Bitmap bi = new Bitmap(gr.Width, gr.Height))
    {
     using (Graphics g = Graphics.FromImage(bi))
     {
      g.Clear(Color.FromArgb(70, 90, 110));
      float lang = DockZeichner.Laenge(es.Eintraege, sym, px, s);
      // The start offset (breite - lang) / 2 centres the zoomed dock along its length. Explorer is
      // the only entry for which the predicate returns true.
      DockZeichner.Malen(g, kante, gr, (breite - lang) / 2f, 4f * s, es.Eintraege, es, px, s,
          Thema.Aus(design), sym, 4, false, true, new float[es.Eintraege.Count], x => x.Name == "Explorer", -1);
     }
     bi.Save(Path.Combine(ordner, "dock-" + design + "-" + name + ".png"), ImageFormat.Png);
    }
   }

   // Beschriftung unten, frei ohne Feld, golden, groß und fett.
   es.NamenFeld = false; es.NamenFarbe = "#d4af37"; es.NamenGroesse = 130; es.NamenFett = true;
   {
    // This block repeats the size math for the bottom edge only, now with the changed name
    // settings.
    float s = 1.25f;
    int px = es.DockPx;
    int breite = (int)DockZeichner.Laenge(es.Eintraege, null, px, s) + DockZeichner.Zusatz(es.Eintraege, es, px, s) + 20;
    int hoehe = DockZeichner.Dicke(px, s) + (int)(px * s * 0.5f) + (int)(px * s * 0.45f) + DockZeichner.NamenPlatz(es.Eintraege, es, true, s) + 10;
    Size gr = new Size(breite, hoehe);
    float[] sym = DockZeichner.Ziele(es.Eintraege, 4, es);
    using (Bitmap bi = new Bitmap(gr.Width, gr.Height))
    {
     using (Graphics g = Graphics.FromImage(bi))
     {
      g.Clear(Color.FromArgb(70, 90, 110));
      float lang = DockZeichner.Laenge(es.Eintraege, sym, px, s);
      DockZeichner.Malen(g, 3, gr, (breite - lang) / 2f, 4f * s, es.Eintraege, es, px, s,
          Thema.Aus("lanvedor"), sym, 4, false, true, new float[es.Eintraege.Count], x => false, -1);
     }
     bi.Save(Path.Combine(ordner, "dock-namen-frei.png"), ImageFormat.Png);
    }
   }
   // The name settings are set back to field on, no colour, size 100 and not bold before the
   // previews are drawn.
   es.NamenFeld = true; es.NamenFarbe = ""; es.NamenGroesse = 100; es.NamenFett = false;

   // Vorschau am Einstellungsreiter.
   foreach (string kante in new[] { "unten", "links" })
   {
    // The preview is drawn for two edges, and the edge is set on the shared settings.
    es.DockKante = kante;
    // The preview's height comes from Vorschau.Hoehe for the current settings, and its width is
    // fixed at 900.
    using (Vorschau v = new Vorschau { E = es, T = Thema.Aus("lanvedor"), Skala = 1f, Width = 900, Height = Vorschau.Hoehe(es) })
    using (Bitmap bi = new Bitmap(v.Width, v.Height))
    {
     // The hover on index 1 is set before drawing, so the image shows a hovered entry.
     v.ProbeHover(1);
     v.DrawToBitmap(bi, new Rectangle(0, 0, v.Width, v.Height));
     bi.Save(Path.Combine(ordner, "vorschau-" + kante + ".png"), ImageFormat.Png);
    }
   }
   return 0;
  }

  /// <summary>
  /// Pruef is used by Bibliotheken_, and the other tests use local lambdas with the same line
  /// format.
  /// </summary>
  private static void Pruef(bool ok, string was, ref StringBuilder log, ref int fehler)
  {
   log.AppendLine((ok ? "OK    " : "FEHLER ") + was);
   if (!ok) fehler++;
  }
  // Legt im Testordner eine kleine Sammlung an: ein Icon und zwei
  // Bilder in einem Unterordner.
  private static string Anlegen(string ordner, string name, ref StringBuilder log, ref int fehler)
  {
   // The collection is rebuilt from scratch on each call, so the file count checked by the caller
   // is predictable.
   string dir = Path.Combine(ordner, name);
   // Anything left from an earlier run is deleted recursively first.
   if (Directory.Exists(dir)) Directory.Delete(dir, true);
   Directory.CreateDirectory(Path.Combine(dir, "unter"));
   // The program's embedded app.ico is copied as zahnrad.ico. GetManifestResourceStream returns
   // null when no such resource exists.
   using (Stream s = typeof(Proben).Assembly.GetManifestResourceStream("app.ico"))
   using (FileStream f = File.Create(Path.Combine(dir, "zahnrad.ico")))
    s.CopyTo(f);
   // Two library symbols are saved as PNGs into the subfolder, which makes three files in all.
   foreach (string n in new[] { "ordner-rot-zu", "stern" })
    Symbolbibliothek.Bild("bib:modern/" + n).Save(Path.Combine(dir, "unter", n + ".png"), ImageFormat.Png);
   return dir;
  }
  /// <summary>
  /// Farbig decides whether a bitmap has real colour, and the tests use it to tell a real symbol
  /// from a grey or empty fallback.
  /// </summary>
  private static bool Farbig(Bitmap b)
  {
   int bunt = 0, gesamt = 0;
   // Every second pixel is sampled in each direction, so a 16×16 bitmap gives 64 samples.
   for (int y = 0; y < b.Height; y += 2)
    for (int x = 0; x < b.Width; x += 2)
    {
     Color c = b.GetPixel(x, y);
     // Samples with an alpha below 40 are treated as background and skipped.
     if (c.A < 40) continue;
     gesamt++;
     // A sample counts as coloured when its largest and smallest channels differ by more than 30.
     // Grey (128,128,128) differs by 0, and (200,60,60) differs by 140.
     if (Math.Max(c.R, Math.Max(c.G, c.B)) - Math.Min(c.R, Math.Min(c.G, c.B)) > 30) bunt++;
    }
   // At least 21 visible samples and 6 coloured ones are needed, so a tiny or mostly transparent
   // image fails.
   return gesamt > 20 && bunt > 5;
  }
  /// <summary>
  /// This is the largest test, covering the start menu, pinning, update notes, dock math and
  /// images.
  /// </summary>
  public static int Menue(string ordner)
  {
   // It quits with 9 before touching the folder when the data variable is missing.
   if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN"))) return 9;
   Directory.CreateDirectory(ordner);
   StringBuilder log = new StringBuilder();
   int fehler = 0;
   // The log is rewritten after every check, so the file on disk is up to date up to the last
   // check reached.
   Action<bool, string> ok = (bo, was) =>
   {
    log.AppendLine((bo ? "OK    " : "FEHLER ") + was);
    if (!bo) fehler++;
    // This is the same path as the final write at the end of the method.
    File.WriteAllText(Path.Combine(ordner, "menueprobe.txt"), log.ToString(), Encoding.UTF8);
   };
   // Felder dürfen sich nicht überlappen und müssen im Menü liegen.
   Action<MenueBild, string> probe = (mb, name) =>
   {
    // Every pair of fields is tested, and each overlapping pair logs its own failure.
    for (int i = 0; i < mb.Punkte.Count; i++)
     for (int j = i + 1; j < mb.Punkte.Count; j++)
      if (mb.Punkte[i].Feld.IntersectsWith(mb.Punkte[j].Feld))
       ok(false, name + ": Felder ueberlappen " + i + "," + j);
    // Containment is tested once for all fields together, against a rectangle at the origin with
    // the menu's size.
    ok(mb.Punkte.All(p => new RectangleF(0, 0, mb.Groesse.Width, mb.Groesse.Height).Contains(p.Feld)), name + ": alle Felder liegen im Menue");
   };
   try
   {
    Einstellungen es = new Einstellungen();
    Texte.Setzen("de");
    // Real folders are used, so that the folder reading below has known content: one text file and
    // one subfolder holding another file.
    string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
    string testordner = Path.Combine(ordner, "Testordner");
    Directory.CreateDirectory(Path.Combine(testordner, "Unterordner"));
    File.WriteAllText(Path.Combine(testordner, "Notiz.txt"), "x");
    File.WriteAllText(Path.Combine(testordner, "Unterordner", "Tief.txt"), "x");
    // There are nine entries in one list: folders, a stapel, a separator and programs, in the old
    // single-list layout.
    es.MenueEintraege = new List<Eintrag>
        {
            new Eintrag { Name = "Arbeit", Ziel = testordner },
            new Eintrag { Name = "Werkzeuge", Typ = "stapel", Symbol = "bib:modern/zahnrad",
                Kinder = new List<Eintrag> { new Eintrag { Name = "Rechner",
                    Ziel = Path.Combine(windows, "System32", "calc.exe") } } },
            new Eintrag { Name = "Trenner", Typ = "trenner" },
            new Eintrag { Name = "Windows", Ziel = windows },
            new Eintrag { Name = "Explorer", Ziel = Path.Combine(windows, "explorer.exe") },
            new Eintrag { Name = "Editor", Ziel = Path.Combine(windows, "notepad.exe") },
            new Eintrag { Name = "Einstellungen", Ziel = "ms-settings:" },
            new Eintrag { Name = "Rechner", Ziel = Path.Combine(windows, "System32", "calc.exe") },
            new Eintrag { Name = "Paint", Ziel = Path.Combine(windows, "System32", "mspaint.exe") },
        };

    // Eine alte, gemeinsame Liste wird geteilt: Ordner links, Programme
    // rechts.
    es.MenueTeilen();
    // After MenueTeilen, the left list holds Arbeit, Werkzeuge, Trenner and Windows (4), and the
    // right list holds the five programs and the settings URI (5).
    ok(es.MenueEintraege.Count == 4 && es.MenueRechts.Count == 5, "Alte Liste wird geteilt: Ordner links, Programme rechts");

    // Aufteilung und Geometrie.
    Thema t = Thema.Aus("lanvedor");
    // The layout is computed at scale 1.5 with no window.
    MenueBild bild = new MenueBild(es, t, 1.5f);
    // The separator counts as neither a folder nor a tile, which gives 3 and 5.
    int ordners = bild.Punkte.Count(p => p.IstOrdner), kach = bild.Punkte.Count(p => p.IstKachel);
    ok(ordners == 3 && kach == 5, "Aufteilung: 3 Ordner, 5 Kacheln (" + ordners + ", " + kach + ")");
    // The rightmost folder edge must be left of the leftmost tile edge.
    ok(bild.Punkte.Where(p => p.IstOrdner).Max(p => p.Feld.Right)
        < bild.Punkte.Where(p => p.IstKachel).Min(p => p.Feld.Left), "Linke Spalte steht links der rechten");
    probe(bild, "Standard");

    // With "unter", the same check is done on the vertical axis.
    es.MenueLage = "unter";
    MenueBild unten = new MenueBild(es, t, 1f);
    // The lowest folder must end above the highest tile.
    ok(unten.Punkte.Where(p => p.IstOrdner).Max(p => p.Feld.Bottom)
        < unten.Punkte.Where(p => p.IstKachel).Min(p => p.Feld.Top), "Untereinander");
    probe(unten, "Untereinander");

    // Getauscht, große Kacheln links, kleine Liste rechts.
    es.MenueLage = "neben";
    // Both sides switch kind: tiles on the left and a list on the right.
    es.MenueLinksArt = "kacheln"; es.MenueRechtsArt = "liste";
    // The symbol sizes 64 and 16 are set per column, and the check below finds them on each point.
    es.MenueLinksPx = 64; es.MenueRechtsPx = 16;
    es.MenueLinksText = 150; es.MenueRechtsText = 85;
    // This layout is computed at scale 1.75.
    MenueBild gross = new MenueBild(es, t, 1.75f);
    probe(gross, "Getauscht und gross");
    // Points with no entry are left out of the size check.
    ok(gross.Punkte.Where(p => p.E != null && p.IstKachel).All(p => p.Px == 64)
        && gross.Punkte.Where(p => p.E != null && !p.IstKachel).All(p => p.Px == 16), "Jede Spalte hat ihre eigene Groesse");
    // The three folders keep IstOrdner while they are drawn as tiles.
    ok(gross.Punkte.Where(p => p.IstKachel).Count(p => p.IstOrdner) == 3, "Ordner als Kachel bleibt Ordner");

    // Leere Spalte fällt weg.
    es.MenueLinksArt = "liste"; es.MenueRechtsArt = "kacheln";
    // The settings are put back to list on the left and tiles on the right, for the later steps
    // that still use es.
    es.MenueLinksPx = 20; es.MenueRechtsPx = 32;
    es.MenueLinksText = 100; es.MenueRechtsText = 100;
    // This is a fresh settings object, so nothing else from es carries over.
    Einstellungen nurRechts = new Einstellungen();
    nurRechts.MenueEintraege = new List<Eintrag>();
    nurRechts.MenueRechts = es.MenueRechts;
    // nurRechts has an empty left list and shares the right list with es, so no folder may appear.
    ok(new MenueBild(nurRechts, t, 1f).Punkte.All(p => !p.IstOrdner), "Leere Spalte faellt weg");

    // Alles leer.
    Einstellungen nirgends = new Einstellungen(); nirgends.MenueEintraege = new List<Eintrag>(); nirgends.MenueRechts = new List<Eintrag>();
    // An empty menu on both sides must still give a bitmap with a positive width.
    using (Bitmap b = new MenueBild(nirgends, t, 1f).Malen(null, -1f, -1, -1))
     ok(b.Width > 0, "Leeres Menue laesst sich zeichnen");

    // Vorschau der Ordner.
    using (ContextMenuStrip cm = OrdnerAufklapper.Bauen(es.MenueEintraege[1], t, 1.5f))
     ok(cm.Items.Count == 1, "Vorschau: Aufklapp-Ordner zeigt seinen Inhalt");
    // The real folder holds Notiz.txt and Unterordner, so 2 items are expected, while the stapel
    // at index 1 has one child.
    using (ContextMenuStrip cm = OrdnerAufklapper.Bauen(es.MenueEintraege[0], t, 1.5f))
     ok(cm.Items.Count == 2, "Vorschau: echter Ordner zeigt seinen Inhalt");

    // Inhalt echter Ordner.
    bool kurz; List<Eintrag> soll = MenueInhalt.Kinder(es.MenueEintraege[0], out kurz);
    // The subfolder comes before the text file, and kurz stays false for this small folder.
    ok(soll.Count == 2 && soll[0].Name == "Unterordner" && !kurz, "Echter Ordner: Inhalt gelesen, Ordner zuerst (" + soll.Count + ")");
    // After the split, index 3 on the left is the Windows folder, which holds far more than the
    // limit.
    MenueInhalt.Kinder(es.MenueEintraege[3], out kurz);
    // Only the kurz flag is tested, not the exact count returned.
    ok(kurz, "Grosser Ordner wird auf " + MenueInhalt.HOECHSTENS + " gekuerzt");
    // A path on a drive that may not exist must give an empty list without throwing.
    ok(MenueInhalt.Kinder(new Eintrag { Ziel = @"Z:\gibt\es\nicht" }, out kurz).Count == 0, "Fehlender Ordner: leer, kein Absturz");

    // Arbeitsbereich: unten links und oben rechts.
    Screen bildschirm = Screen.PrimaryScreen;
    // Flaeche is the area the menu may use on the primary screen.
    Rectangle be = MenueFenster.Flaeche(bildschirm);
    Size gr = bild.Groesse;
    // This cursor is 70 px right of the area's left edge and 5 px above the screen bottom, close
    // to a bottom taskbar.
    Point unten_links = MenueFenster.Lage(gr, bildschirm, new Point(be.Left + 70, bildschirm.Bounds.Bottom - 5));
    // This cursor is 3 px inside the area's top-right corner.
    Point oben_rechts = MenueFenster.Lage(gr, bildschirm, new Point(be.Right - 3, be.Top + 3));
    ok(be.Contains(new Rectangle(unten_links, gr)) && be.Contains(new Rectangle(oben_rechts, gr)),
        "Menue bleibt im Arbeitsbereich " + unten_links + " " + oben_rechts);

    // Bündig an der Taskleiste.
    Native.Taskleiste(out int taskrand, out int taskdicke);
    // The check applies only when taskrand is 3 and passes otherwise. On a 1080 px screen with a
    // 48 px taskbar, the menu must end at y = 1032.
    ok(taskrand != 3 || unten_links.Y + gr.Height == bildschirm.Bounds.Bottom - taskdicke, "Menue liegt buendig auf der Taskleiste (Rand " + taskrand + ", Dicke " + taskdicke + ", Bildschirm " + bildschirm.Bounds + ", Arbeitsbereich " + bildschirm.WorkingArea + ")");

    // Effekte: Zwischenstände auf dunklem Grund als Bilder, am Ende steht
    // das fertige Bild.
    using (Bitmap b = bild.Malen(null, -1f, -1, -1))
     foreach (string eff in new[] { "aufrollen", "pixel", "kristall", "gleiten" })
     {
      // A new particle set is built for each effect, sized to the menu image.
      Kristalle teilchen = new Kristalle(b.Size, new PointF(70f, b.Height), 7);
      // There are four progress values per effect, and each frame is saved as its own PNG.
      foreach (float f in new[] { 0.15f, 0.40f, 0.70f, 1f })
      {
       // The frame is drawn on a transparent premultiplied bitmap and then laid over a dark
       // background, so the saved image shows see-through parts.
       using (Bitmap rahmen = new Bitmap(b.Width, b.Height, PixelFormat.Format32bppPArgb))
       {
        using (Graphics g = Graphics.FromImage(rahmen))
        {
         g.Clear(Color.Transparent);
         // The finished menu bitmap b goes in as the source, and f is the progress from 0.15 to 1.
         MenueEffekt.Malen(g, b, eff, f, t, teilchen);
        }
        using (Bitmap drauf = new Bitmap(rahmen.Width, rahmen.Height))
        {
         using (Graphics g = Graphics.FromImage(drauf))
         {
          // The dark background exists only in the saved images, while the centre check below uses
          // the transparent frame.
          g.Clear(Color.FromArgb(28, 34, 44));
          g.DrawImageUnscaled(rahmen, 0, 0);
         }
         drauf.Save(Path.Combine(ordner, $"effekt-{eff}-{(int)(f * 100):000}.png"), ImageFormat.Png);
        }
        // Beim Fertigsein steht das fertige Bild.
        if (f >= 1) ok(rahmen.GetPixel(rahmen.Width / 2, rahmen.Height / 2).ToArgb() == b.GetPixel(b.Width / 2, b.Height / 2).ToArgb(), "Effekt " + eff + " endet im fertigen Bild");
       }
      }
     }

    // Jedes Design wird einmal gezeichnet, auf passendem Grund.
    foreach ((string dname, _, _) in Thema.Designs)
    {
     // Only the first element of each design tuple is used.
     Thema th = Thema.Aus(dname);
     using (Bitmap b = new MenueBild(es, th, 1.5f).Malen(null, -1f, -1, -1))
     using (Bitmap rand = new Bitmap(b.Width + 20, b.Height + 20))
     {
      using (Graphics g = Graphics.FromImage(rand))
      {
       // The background follows th.Dunkel, and there is a 10 px margin around the menu.
       g.Clear(th.Dunkel ? Color.FromArgb(40, 44, 52) : Color.FromArgb(205, 210, 218));
       g.DrawImageUnscaled(b, 10, 10);
      }
      rand.Save(Path.Combine(ordner, "design-" + dname + ".png"), ImageFormat.Png);
     }
    }

    // Aufklappen und wieder zuklappen.
    es.MenueEffekt = "aus";
    // With the effect off and no delay, the menu opens at once.
    es.MenueVerzoegerung = 0;
    // The live menu window reads the same settings through a getter.
    MenueFenster m = new MenueFenster(() => es);
    // The fake cursor is 80 px in from the left of the area and 4 px above the screen bottom.
    m.probeCursor = new Point(be.Left + 80, bildschirm.Bounds.Bottom - 4);
    // Oeffnen uses the fake cursor, and the check below needs the window inside the area.
    m.Oeffnen();
    Application.DoEvents();
    ok(m.Offen && be.Contains(m.Bounds), "Menue offen im Arbeitsbereich " + m.Bounds);

    // Ordner klappt an der Maus auf, und verlassen klappt ihn wieder zu.
    List<MenuePunkt> pkt = m.Bild_.Punkte;
    // FindIndex returns -1 when there is no folder. pkt[-1] then throws, and the outer catch logs
    // that.
    int idx = pkt.FindIndex(p => p.IstOrdner);
    // The point is 30 px right of and 10 px below the folder field's corner, turned into screen
    // coordinates.
    Point ordnermitte = new Point(m.Left + (int)(pkt[idx].Feld.X + 30), m.Top + (int)(pkt[idx].Feld.Y + 10));
    // Two ticks at the same point are sent before the submenu count is checked.
    m.ProbeTakt(ordnermitte);
    m.ProbeTakt(ordnermitte);
    Application.DoEvents();
    ok(m.UnterAnzahl == 1, "Ueberfahren klappt den Ordner auf");
    // The corner point lies inside the menu but off the folder, so the menu stays open while the
    // submenu closes.
    Point eck = new Point(m.Left + 2, m.Top + 2);
    m.ProbeTakt(eck);
    m.ProbeTakt(eck);
    // The third tick comes after a 660 ms pause, and only then must the submenu be closed.
    System.Threading.Thread.Sleep(660);
    m.ProbeTakt(eck);
    // UnterAnzahl counts open submenus, and 0 means none.
    ok(m.UnterAnzahl == 0, "Verlassen klappt ihn wieder zu");
    // Das Menü selbst zählt auch: einmal drinnen gewesen, offen lassen.
    ok(m.ProbeWarDrin && m.Visible, "Maus war im Menue, Menue noch offen");

    // Maus verlässt Menü und Taskleiste: das Menü klappt zu.
    Point draussen = new Point(be.Left + be.Width / 2, be.Top + 5);
    // The top middle of the area is outside both the menu and a bottom taskbar.
    m.ProbeTakt(draussen);
    // After 720 ms and a second tick, the menu must report that it is closed.
    System.Threading.Thread.Sleep(720);
    m.ProbeTakt(draussen);
    // Offen is checked here, while later steps check Visible.
    ok(!m.Offen, "Maus verlaesst Menue und Taskleiste: Menue klappt zu");

    // The close is followed by a 750 ms wait, so the next Oeffnen is outside the short time after
    // closing.
    m.Schliessen(true);
    // Same as above.
    System.Threading.Thread.Sleep(750);
    m.Oeffnen();
    m.Schliessen(true);
    ok(!m.Visible, "Schliessen");
    // Umschalten right after Schliessen must not reopen the menu.
    m.Umschalten();
    // This checks the short block that follows a close.
    ok(!m.Visible, "Klick direkt nach dem Schliessen oeffnet nicht wieder");
    System.Threading.Thread.Sleep(750);
    // After another 750 ms the same toggle must open the menu again.
    m.Umschalten();
    ok(m.Visible, "Spaeter oeffnet der Klick wieder");
    m.Schliessen(true);
    m.Dispose();

    // Verknüpfung zum Anheften an die Taskleiste: anlegen, erkennen,
    // entfernen.
    ok(!Anheften.Vorhanden, "Vorher keine Verknuepfung");
    // Anlegen must return true and leave Vorhanden true, and the log shows the shortcut's path.
    ok(Anheften.Anlegen() && Anheften.Vorhanden, "Verknuepfung angelegt: " + Anheften.Datei);
    // Die Verknüpfung trägt die eigene AppUserModelID.
    ok(Anheften.GeleseneAumid() == "LANVEDORTools.DalnoNia.Menue", "Eigene AppUserModelID: " + Anheften.GeleseneAumid());
    // Right after creation the shortcut is not counted as pinned.
    ok(!Anheften.Angeheftet, "Noch nicht angeheftet");
    // Angeheftet-Ordner für diesen Lauf.
    string anges = System.IO.Path.Combine(Einstellungen.Ordner, "angeheftet");
    // The check uses an angeheftet folder inside the settings folder, and putting a copy of the
    // shortcut there is enough for Angeheftet.
    Directory.CreateDirectory(anges);
    // The copy keeps the shortcut's file name and overwrites any older copy.
    File.Copy(Anheften.Datei, Path.Combine(anges, Path.GetFileName(Anheften.Datei)), true);
    // Angeheftet must now be true.
    ok(Anheften.Angeheftet, "Angeheftet wird erkannt");
    Directory.Delete(anges, true);
    // The test folder is removed first, then the shortcut itself, so the final check expects
    // Vorhanden to be false.
    Anheften.Entfernen();
    ok(!Anheften.Vorhanden, "Verknuepfung entfernt");

    // Update-Hinweis aus version.json lesen.
    string vd = Path.Combine(ordner, "version.json");
    // The file is written as UTF-8 without a BOM. The \\n in the C# literal becomes a \n escape
    // inside the JSON text.
    File.WriteAllText(vd,
        "{\"version\":\"9.9.9\",\"produkt\":\"dalnonia\","
        + "\"hinweis\":\"Version: 9.9.9\\n\\n- Neu fuer die Probe\","
        + "\"hinweis_en\":\"Version: 9.9.9\\n\\n- New for the test\"}", new UTF8Encoding(false));
    // The update address points at the local file as a file URI, and it is cleared again at the
    // end of this section.
    Environment.SetEnvironmentVariable("LANVEDOR_TASKPRO_UPDATEADRESSE", new Uri(vd).AbsoluteUri);
    // VersionsDatei returns a nullable pair of version and note, and null means no update.
    var ist = Update.VersionsDatei();
    ok(ist != null && ist.Value.Item1 == "9.9.9", "version.json wird gelesen");
    // BandText must drop the "Version:" header and the "- " bullet, leaving "Neu fuer die Probe".
    ok(Hauptfenster.BandText(ist?.Item2) == "Neu fuer die Probe", "Band zeigt den ersten Stichpunkt ohne Kopfzeile");
    // Fremdes Produkt, Fehlerseite und fehlende Datei melden kein Update
    // und stürzen nicht ab.
    File.WriteAllText(vd, "{\"version\":\"9.9.9\",\"produkt\":\"lanvedor-fotos\"}", new UTF8Encoding(false));
    // A file for another product must give null.
    ok(Update.VersionsDatei() == null, "Fremdes Produkt wird nicht angezeigt");
    File.WriteAllText(vd, "<html>404</html>", new UTF8Encoding(false));
    // HTML instead of JSON must give null without an exception.
    ok(Update.VersionsDatei() == null, "Fehlerseite statt JSON: kein Update, kein Absturz");
    File.Delete(vd);
    // A missing file must also give null.
    ok(Update.VersionsDatei() == null, "Datei fehlt: kein Update, kein Absturz");
    // Setting the variable to null removes it, so later code in the process uses the normal
    // address again.
    Environment.SetEnvironmentVariable("LANVEDOR_TASKPRO_UPDATEADRESSE", null);

    // Dock-Hover: bleibt, solange die Maus im Feld ist, und wechselt nach 90 ms.
    ok(LeistenFenster.Halten(2, 3, true, 500) == 2, "Hover: bleibt, solange die Maus im alten Feld ist");
    // Halten is tested with four cases. With the third argument true, the old index 2 is kept even
    // at 500. With false, it switches to 3 only past the 90 ms limit (30 keeps 2, 120 gives 3). A
    // new index of -1 takes effect at once.
    ok(LeistenFenster.Halten(2, 3, false, 30) == 2, "Hover: kein Wechsel unter 90 ms");
    ok(LeistenFenster.Halten(2, 3, false, 120) == 3, "Hover: Wechsel nach Ablauf der Frist");
    ok(LeistenFenster.Halten(2, -1, false, 10) == -1, "Hover: Verlassen wirkt sofort");

    // Dock-Zoom: Vergrößerung um die Maus, stetig und ohne Springen.
    Einstellungen zs = new Einstellungen { Zoom = 250, ZoomBreite = 1, Groesse = "gross" };
    // Six plain entries with different targets give no separators or stapels, so each one takes a
    // full slot.
    for (int i = 0; i < 6; i++) zs.Eintraege.Add(new Eintrag { Name = "S" + i, Ziel = "x" + i });
    // Scale 1.5 and the size "gross" decide the slot width through SymbolPx.
    float skala = 1.5f;
    // Slot is the width of one entry at rest.
    int slot = LeistenZeichner.Slot(zs.SymbolPx, skala);
    // Maus mitten ueber dem dritten Symbol.
    float leiste = (float)Math.Round(3f * skala) + 2.5f * slot;
    // The mouse is at Round(3 × 1.5) + 2.5 slots. Math.Round(4.5) rounds to even and gives 4, so
    // the mouse sits at the middle of the third entry (index 2).
    float[] ziel = LeistenZeichner.Fisch(zs.Eintraege, leiste, zs, skala);
    // Zoom 250 gives 2.5 at the centre. The neighbours 1 and 3 must be equal and between 1 and
    // 2.5, and the last entry must be exactly 1.
    ok(Math.Abs(ziel[2] - 2.5f) < 0.01f && ziel[1] > 1f && ziel[1] < ziel[2]
        && Math.Abs(ziel[1] - ziel[3]) < 0.01f && ziel[5] == 1f, "Dock: Mitte voll, Nachbarn abgestuft, Rand normal");
    // Kleine Mausbewegung, kleine Änderung.
    float[] ziel2 = LeistenZeichner.Fisch(zs.Eintraege, leiste + 2, zs, skala);
    // A 2 px move may change no factor by 0.1 or more.
    ok(ziel2.Zip(ziel, (a, b) => Math.Abs(a - b)).Max() < 0.1f, "Dock: kleine Mausbewegung, kleine Aenderung (kein Springen)");
    // The resting layout must put index 2 under this mouse position.
    ok(LeistenZeichner.RuheIndex(zs.Eintraege, leiste, zs.SymbolPx, skala) == 2, "Dock: Ziel aus der ruhenden Leiste");
    // With all factors at 1, Abbilden must return the mouse position unchanged.
    float[] gleich = Enumerable.Repeat(1f, 6).ToArray();
    // Same as above.
    ok(Math.Abs(LeistenZeichner.Abbilden(zs.Eintraege, gleich, leiste, zs.SymbolPx, skala) - leiste) < 0.01f, "Dock: ohne Vergroesserung bleibt alles am Platz");
    // With zoom, the mapped position must fall inside the grown third entry.
    float abb = LeistenZeichner.Abbilden(zs.Eintraege, ziel, leiste, zs.SymbolPx, skala);
    // unter is the start of that entry: the margin plus the two grown entries before it.
    float unter = (float)Math.Round(3f * skala) + slot * (ziel[0] + ziel[1]);
    // The position must lie between unter and unter plus the third entry's grown width.
    ok(abb > unter && abb < unter + slot * ziel[2], "Dock: die Maus bleibt auf ihrem Symbol");
    // Ueber das Ganze hinweg: nie ein Zielkonflikt, und die Bewegung ist stetig.
    float gesamt = LeistenZeichner.Breite(zs.Eintraege, gleich, zs.SymbolPx, skala);
    // The sweep keeps track of the largest move per mouse pixel, whether every hit matched, and
    // the previous left edges.
    float groesstesStueck = 0; bool einig = true; float[] zuvor = null;
    // Every whole pixel across the resting width is tested, except the outermost ones.
    for (float px = 1; px < gesamt - 1; px++)
    {
     float[] f = LeistenZeichner.Fisch(zs.Eintraege, px, zs, skala);
     // offset is how far the grown dock shifts so that the mouse stays over the same spot.
     float offset = px - LeistenZeichner.Abbilden(zs.Eintraege, f, px, zs.SymbolPx, skala);
     float[] lin = new float[6];
     float abst = (float)Math.Round(3f * skala);
     // lin holds the left edge of each entry: the shift, the rounded margin and the grown widths
     // before it.
     for (int i = 0; i < 6; i++) { lin[i] = offset + abst; abst += slot * f[i]; }
     int i2 = LeistenZeichner.RuheIndex(zs.Eintraege, px, zs.SymbolPx, skala);
     // A hit must lie inside the grown entry that RuheIndex picked, allowing 0.5 px.
     if (i2 >= 0 && (px < lin[i2] - 0.5f || px > lin[i2] + slot * f[i2] + 0.5f)) einig = false;
     // The largest move of any edge between two neighbouring mouse pixels is kept.
     if (zuvor != null) groesstesStueck = Math.Max(groesstesStueck, lin.Zip(zuvor, (a, b) => Math.Abs(a - b)).Max());
     zuvor = lin;
    }
    ok(einig, "Dock: beim Ueberfahren liegt immer das Ziel unter der Maus");
    // The largest move must stay under 6 px per mouse pixel.
    ok(groesstesStueck < 6, "Dock: Symbole bewegen sich stetig (hoechstens " + groesstesStueck.ToString("0.0") + " px je Mauspixel)");

    // Hauptfenster: nach dem Start kein weiterer Neuaufbau und kaum
    // Neuzeichnungen, ebenso auf der Seite Menü.
    Einstellungen rh = new Einstellungen { Design = "system" };
    // MenueVorbelegen fills the menu lists, so the menu page has content.
    rh.MenueVorbelegen();
    using (Hauptfenster fm = new Hauptfenster(() => rh, () => { }))
    {
     fm.Show();
     // The window gets 1.5 s to settle before counting starts.
     System.Diagnostics.Stopwatch w = System.Diagnostics.Stopwatch.StartNew();
     while (w.ElapsedMilliseconds < 1500) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
     // Neuaufbauten and Zeichnungen are static counters, so only the difference over the next
     // window of time is used.
     int vor = Hauptfenster.Neuaufbauten, vorZeichnungen = Hauptfenster.Zeichnungen;
     w.Restart();
     while (w.ElapsedMilliseconds < 2000) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
     // No rebuild may happen within the 2 s after settling.
     ok(Hauptfenster.Neuaufbauten == vor, "Hauptfenster: nach dem Start kein weiterer Neuaufbau (" + (Hauptfenster.Neuaufbauten - vor) + ")");
     // At most two repaints are allowed in those 2 s.
     ok(Hauptfenster.Zeichnungen - vorZeichnungen <= 2, "Hauptfenster: steht still, " + (Hauptfenster.Zeichnungen - vorZeichnungen) + " Neuzeichnungen in 2 s");
     fm.SeiteZeigen("menue");
     w.Restart();
     while (w.ElapsedMilliseconds < 1200) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
     vorZeichnungen = Hauptfenster.Zeichnungen;
     w.Restart();
     while (w.ElapsedMilliseconds < 2000) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
     // The same still-window check is run on the menu page, after a 1.2 s settling time.
     ok(Hauptfenster.Zeichnungen - vorZeichnungen <= 2, "Seite Menue: steht still, " + (Hauptfenster.Zeichnungen - vorZeichnungen) + " Neuzeichnungen in 2 s");
    }

    // LANVEDOR-Meldung: ohne Windows-Rahmen, als Bild festgehalten.
    LanvedorMeldung.Design = () => Thema.Aus("lanvedor");
    // The hook receives the message window, saves its client area and closes it, so Show below
    // returns.
    LanvedorMeldung.Probe = mf =>
    {
     mf.Show();
     Application.DoEvents();
     using (Bitmap bi = Fensterbild(mf))
      bi.Save(Path.Combine(ordner, "meldung.png"), ImageFormat.Png);
     ok(mf.Width > 0 && mf.FormBorderStyle == FormBorderStyle.None, "Meldung im LANVEDOR-Stil");
     mf.Close();
    };
    // The message text is built from nested Texte.Get calls with a version literal.
    LanvedorMeldung.Show(Texte.Get("upd_fehler", Texte.Get("upd_noch_nicht", "0.5.1")), "DalnoNia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    // The hook is cleared, so later messages in the process are not routed through it.
    LanvedorMeldung.Probe = null;

    // Was ist neu: die Fassung für die laufende Version beginnt mit der
    // Versionsnummer, die für das Update ist länger.
    foreach (bool en in new[] { false, true })
    {
     // The true variant is for the running version, and the false variant is for the update.
     string ohne = Hilfe.NeuText(en, true), mit = Hilfe.NeuText(en, false);
     // The text for the running version must begin with "DalnoNia " plus Program.Version, compared
     // ordinally, and the update text must be longer.
     ok(ohne.StartsWith("DalnoNia " + Program.Version, StringComparison.Ordinal) && mit.Length > ohne.Length, "Was ist neu " + (en ? "EN" : "DE") + ": beginnt mit " + Program.Version);
    }
    // The language is set back to German, because the help title is looked up in German next.
    Texte.Setzen("de");
    // The help must contain a section titled exactly "Was ist neu".
    ok(Hilfe.Laden(false).Any(x => x.Titel == "Was ist neu"), "Hilfe hat das Thema Was ist neu");
    // Das Was-ist-neu-Fenster wird sichtbar gestellt, als Bild
    // festgehalten und wieder geschlossen.
    WasIstNeu.Probe = wf =>
    {
     wf.Show();
     Application.DoEvents();
     using (Bitmap bi = Fensterbild(wf))
      bi.Save(Path.Combine(ordner, "was-ist-neu.png"), ImageFormat.Png);
     wf.Close();
    };
    // This runs at scale 1.5 with a version literal, and the hook above takes the image.
    WasIstNeu.Zeigen(Thema.Aus("lanvedor"), 1.5f, Texte.Get("upd_neu", "0.4.4"), Texte.Get("wn_du_nutzt", Program.Version),
        Hilfe.NeuText(false, true), Texte.Get("wn_installieren"));
    // The hook is cleared again after use.
    WasIstNeu.Probe = null;

    // Hinzufügen trifft die gerade sichtbare Spalte; dazu Bilder der
    // Seiten und Reiter.
    Einstellungen lis = new Einstellungen { MenueEintraege = new List<Eintrag>() };
    // The bar starts with one entry, so the later counts go from 1 to 2.
    lis.Eintraege.Add(new Eintrag { Name = "Leiste", Ziel = "x" });
    using (Hauptfenster fm = new Hauptfenster(() => lis, () => { }))
    {
     // The handle is created before Show.
     fm.CreateControl(); fm.Show(); Application.DoEvents();

     // Seite Menü in zwei Designs und Sprachen.
     foreach ((string design, string sprache) in new[] { ("lanvedor", "de"), ("hell", "en") })
     {
      // The menu lists are shared with es, so the page shows the menu built earlier.
      lis.Sprache = sprache; lis.Design = design; lis.MenueEintraege = es.MenueEintraege; lis.MenueRechts = es.MenueRechts;
      fm.SeiteZeigen("menue");
      Application.DoEvents();
      using (Bitmap b = fm.AlsBild()) b.Save(Path.Combine(ordner, "seite-menue-" + design + "-" + sprache + ".png"), ImageFormat.Png);
     }
     // The lists are emptied before adding, so each count below shows which list received the
     // program.
     lis.MenueEintraege = new List<Eintrag>(); lis.MenueRechts = new List<Eintrag>();
     // With the left column shown, Aufnehmen must add only to MenueEintraege.
     fm.ProbeSpalte("links");
     fm.Aufnehmen(new[] { Path.Combine(windows, "notepad.exe") });
     // The counts are left 1, right 0 and bar 1.
     ok(lis.MenueEintraege.Count == 1 && lis.MenueRechts.Count == 0 && lis.Eintraege.Count == 1, "Hinzufuegen bei Linke Spalte trifft nur die linke Liste");
     fm.ProbeSpalte("rechts");
     // With the right column shown, the same file must go only to MenueRechts.
     fm.Aufnehmen(new[] { Path.Combine(windows, "notepad.exe") });
     ok(lis.MenueEintraege.Count == 1 && lis.MenueRechts.Count == 1 && lis.Eintraege.Count == 1, "Hinzufuegen bei Rechte Spalte trifft nur die rechte Liste");
     // Switching to the symbols page makes the bar the target.
     fm.SeiteZeigen("symbole");
     fm.Aufnehmen(new[] { Path.Combine(windows, "explorer.exe") });
     // The bar grows to 2, while the left list stays at 1.
     ok(lis.MenueEintraege.Count == 1 && lis.Eintraege.Count == 2, "Hinzufuegen auf der Seite Symbole trifft nur die Leiste");

     // Bilder der Seiten mit angezeigtem Update und der Reiter.
     lis.Sprache = "de"; lis.Design = "lanvedor";
     lis.MenueEintraege = es.MenueEintraege; lis.MenueRechts = es.MenueRechts;
     // This no-op callback is set before the fake update, so that clicks on an update control in
     // the images do nothing.
     Hauptfenster.UpdateGewuenscht = () => { };
     // ProbeNeu fakes an available update with a version and a note, and every page is saved with
     // the note visible.
     Update.ProbeNeu("0.4.5", "Version: 0.4.5\n\n- Neuer Effekt beim Öffnen des Menüs.");
     foreach (string sei in new[] { "symbole", "menue", "allgemein", "leiste", "aussehen", "programme", "lizenz", "ueber", "hilfe" })
     {
      fm.SeiteZeigen(sei);
      Application.DoEvents();
      using (Bitmap b = fm.AlsBild()) b.Save(Path.Combine(ordner, "neu-" + sei + ".png"), ImageFormat.Png);
     }
     // Empty strings clear the fake update before the column images.
     Update.ProbeNeu("", "");
     // Each of the three column tabs is selected and saved.
     foreach (string sp in new[] { "links", "rechts", "menue" })
     {
      fm.ProbeSpalte(sp); Application.DoEvents();
      using (Bitmap b = fm.AlsBild()) b.Save(Path.Combine(ordner, "reiter-" + sp + ".png"), ImageFormat.Png);
     }
     // The pin guide opens at scale 1.5 with null as its third argument.
     using (AnheftenFenster anl = new AnheftenFenster(Thema.Aus("lanvedor"), 1.5f, null))
     {
      anl.Show(); Application.DoEvents();
      using (Bitmap bi = Fensterbild(anl))
       bi.Save(Path.Combine(ordner, "anleitung-de.png"), ImageFormat.Png);
      anl.Close();
     }
    }
   }
   catch (Exception ex)
   {
    // Any exception becomes a single failure whose log line holds the full ToString text, stack
    // included.
    ok(false, "Ausnahme: " + ex);
   }
   // A closing summary line is added: ALLES OK, or the failure count.
   log.AppendLine(fehler == 0 ? "ALLES OK" : fehler + " FEHLER");
   File.WriteAllText(Path.Combine(ordner, "menueprobe.txt"), log.ToString(), Encoding.UTF8);
   // The exit code is 1 if any check failed, so a caught exception also gives 1.
   return fehler > 0 ? 1 : 0;
  }

  // Ein fremdes Dock-Fenster liegt über der Leiste: die Leiste erkennt das
  // und holt sich davor. Dazu läuft eine Kopie des Programms als
  // RocketDock.exe mit einem Probefenster.
  public static int Dock(string datei)
  {
   StringBuilder log = new StringBuilder();
   int fehler = 0;
   // As in the other process tests, 9 means the data variable is missing.
   if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN"))) return 9;
   Action<bool, string> pruef = (gl, was) => { log.AppendLine((gl ? "OK    " : "FEHLER ") + was); if (!gl) fehler++; };
   // The dock process is killed in finally if it is still running, and errors while killing are
   // ignored.
   Process dock = null;
   try
   {
    // Eine Probe-Kopie unter dem Namen eines Docks, damit das Probefenster
    // als fremdes Dock zählt, nicht als eigene Leiste.
    string dort = System.IO.Path.Combine(Einstellungen.Ordner, "dock");
    // The copy goes into a dock folder inside the settings folder.
    Directory.CreateDirectory(dort);
    // The file name RocketDock.exe makes the window count as a foreign dock.
    string kopie = System.IO.Path.Combine(dort, "RocketDock.exe");
    // The running executable is copied, so the child runs the same program with different
    // arguments.
    File.Copy(Application.ExecutablePath, kopie, true);
    // A .config file next to the executable is copied too, when one exists.
    if (File.Exists(Application.ExecutablePath + ".config")) File.Copy(Application.ExecutablePath + ".config", kopie + ".config", true);
    Einstellungen e = new Einstellungen();
    e.Eintraege.Add(new Eintrag { Name = "Explorer", Ziel = @"C:\Windows\explorer.exe" });
    e.Eintraege.Add(new Eintrag { Name = "Editor", Ziel = @"C:\Windows\notepad.exe" });
    // This is a bar with two programs at scale 1.5 in the dark theme.
    using (LeistenFenster f = new LeistenFenster(() => e, () => Thema.DunkelT) { Skala = 1.5f })
    {
     // The bar is placed at a fixed screen point so it can overlap the test window.
     f.ZeigenBei(300, 200);
     Application.DoEvents();
     // Before the dock starts, VorDocks must report that nothing needs doing.
     pruef(!f.VorDocks(), "Ohne Dock: Leiste bleibt, wie sie ist");
     // --probefenster oben tells the copy to open its test window. UseShellExecute is false, so
     // the file is started directly.
     dock = Process.Start(new ProcessStartInfo(kopie, "--probefenster oben") { UseShellExecute = false });
     // Warten, bis das Probefenster sichtbar ist.
     Stopwatch wart = Stopwatch.StartNew();
     // This waits up to 10 s in 50 ms steps until the child has a visible main window.
     while (wart.ElapsedMilliseconds < 10000
         && (Native.HauptfensterVon(dock.Id) == IntPtr.Zero || !Native.IsWindowVisible(Native.HauptfensterVon(dock.Id))))
     { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
     // Ten more short pumps let the child finish painting.
     for (int i = 0; i < 10; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
     // Die Fenster des Docks nach ganz oben, die Leiste aus dem Vordergrund
     // nach hinten.
     Native.EnumWindows((hw, x) =>
     {
      Native.GetWindowThreadProcessId(hw, out int pid);
      Native.RECT a; Native.GetWindowRect(hw, out a);
      // Only visible windows of the child that are wider than 100 px are raised to the topmost
      // band.
      if (pid == dock.Id && Native.IsWindowVisible(hw) && a.W > 100) Native.SetWindowPos(hw, Native.HWND_TOPMOST, 0, 0, 0, 0, 0x13);
      return true;
     }, IntPtr.Zero);
     Native.SetWindowPos(f.Handle, new IntPtr(-2), 0, 0, 0, 0, 0x13);
     Native.SetWindowPos(f.Handle, new IntPtr(1), 0, 0, 0, 0, 0x13);
     // Die obersten sichtbaren Fenster fürs Protokoll.
     StringBuilder reihe = new StringBuilder();
     // The log records up to six visible windows, in the order EnumWindows returns them.
     int zaehl = 0; IntPtr eigenH = f.Handle;
     Native.EnumWindows((hw, x) =>
     {
      // Hidden windows are skipped and do not count toward the six.
      if (!Native.IsWindowVisible(hw)) return true;
      Native.RECT a; Native.GetWindowRect(hw, out a);
      reihe.Append(" | " + Symbole.Prozessname(hw) + (hw == eigenH ? "(Leiste)" : "") + (Native.Verhuellt(hw) ? " verhuellt" : "") + " " + a.L + "," + a.T + "," + a.W + "x" + a.H);
      // Returning false after the sixth visible window stops the enumeration.
      return ++zaehl < 6;
     }, IntPtr.Zero);
     var s = f.StreifenAufBildschirm;
     // With the dock above it, VorDocks must report true. The wait time, the strip and the window
     // list go into the log.
     pruef(f.VorDocks(), $"Dock liegt ueber der Leiste: Leiste holt sich davor ({wart.ElapsedMilliseconds} ms; Streifen {s}" + reihe + ")");
     Application.DoEvents();
     // After one DoEvents, the bar must be in front and VorDocks must report false.
     pruef(!f.VorDocks(), "Danach liegt die Leiste vorn und bleibt ruhig");
    }
   }
   catch (Exception ex) { pruef(false, "Ausnahme: " + ex.Message); }
   finally { try { if (dock != null && !dock.HasExited) dock.Kill(); } catch { } }
   log.AppendLine(fehler == 0 ? "ALLES OK" : fehler + " FEHLER");
   File.WriteAllText(datei, log.ToString(), Encoding.UTF8);
   return fehler > 0 ? 1 : 0;
  }

  // Titelleisten-Knopf an einem Probefenster eines anderen Prozesses: der
  // Knopf sitzt direkt links neben Minimieren und ist so hoch wie die
  // Windows-Knöpfe; Knopf-Fenster und Leiste liegen an der richtigen Stelle.
  public static int Knopf(string datei, int pid)
  {
   // The pid of the test window comes from the caller, and 9 means the data variable is missing.
   if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN"))) return 9;
   StringBuilder log = new StringBuilder();
   int fehler = 0;
   Action<bool, string> pruef = (gl, was) => { log.AppendLine((gl ? "OK    " : "FEHLER ") + was); if (!gl) fehler++; };
   try
   {
    IntPtr h = IntPtr.Zero;
    // This makes up to 50 tries 200 ms apart, about 10 s, to find the process's main window.
    for (int i = 0; i < 50 && h == IntPtr.Zero; i++) { h = Native.HauptfensterVon(pid); if (h == IntPtr.Zero) System.Threading.Thread.Sleep(200); }
    pruef(h != IntPtr.Zero, "Probefenster gefunden");
    Einstellungen e = new Einstellungen();
    // The title button's place is worked out for that window, with this process's id passed in.
    Rectangle k = TitelKnopf.Lage(h, e, Process.GetCurrentProcess().Id);
    Native.RECT r = Native.Rahmen(h);
    pruef(!k.IsEmpty, "Knopf hat eine Lage: " + k + " im Fenster " + r);
    // The DPI factor of the test window scales the tolerances below.
    float skala = Native.Dpi(h) / 96f;
    Native.RECT knoepfe;
    // The check depends on being able to measure the Windows caption buttons, and it fails
    // outright otherwise.
    if (Waechter.KnoepfeMessen(h, r, skala, out knoepfe))
    {
     // The button's right edge may be up to 6 scaled pixels left of minimize. At skala 1.5 that is
     // 9 px.
     pruef(k.Right <= knoepfe.L && k.Right >= knoepfe.L - 6 * skala,
         "Knopf sitzt direkt links neben Minimieren (" + k.Right + " / " + knoepfe.L + ")");
     // Top and height must equal the measured caption buttons exactly.
     pruef(k.Top == knoepfe.T && k.Height == knoepfe.H, "Knopf so hoch wie die Windows-Knoepfe (" + k.Height + ")");
    }
    else
     pruef(false, "Windows-Knoepfe nicht messbar");
    // Ausnahmen schalten den Knopf ab.
    e.Ausnahmen.Add(Symbole.Prozessname(h));
    // With the process's name in Ausnahmen, Lage must return an empty rectangle. The exception
    // list is cleared again afterwards.
    pruef(TitelKnopf.Lage(h, e, 0).IsEmpty, "Ausnahme: kein Knopf");
    e.Ausnahmen.Clear();
    // Knopf-Fenster an der Lage.
    using (KnopfFenster kf = new KnopfFenster(() => Thema.Aus("lanvedor")))
    {
     // The button window is placed at the computed rectangle over the test window.
     kf.ZeigenBei(k, h);
     Application.DoEvents();
     Native.RECT innen;
     Native.GetWindowRect(kf.Handle, out innen);
     // The window's screen rectangle must match the left, top and width of the computed place.
     pruef(kf.Visible && innen.L == k.Left && innen.T == k.Top && innen.W == k.Width, "Knopf-Fenster liegt an der Stelle " + innen);
     kf.Verstecken();
    }
    // Leiste neben dem Knopf, auf Knopfhöhe.
    Einstellungen le = new Einstellungen();
    le.Eintraege.Add(new Eintrag { Name = "Explorer", Ziel = @"C:\Windows\explorer.exe" });
    le.Eintraege.Add(new Eintrag { Name = "Editor", Ziel = @"C:\Windows\notepad.exe" });
    // The bar uses the test window's scale and right alignment.
    using (LeistenFenster lf = new LeistenFenster(() => le, () => Thema.DunkelT) { Skala = skala, Ausrichtung = "rechts" })
    {
     // LeisteAmKnopf places the bar from the button's rectangle, the bar's size, the scale and the
     // monitor rectangle.
     Point p = Waechter.LeisteAmKnopf(k, lf.Masse(), skala, Native.Monitor(h).rcMonitor);
     lf.ZeigenBei(p.X, p.Y);
     Application.DoEvents();
     Rectangle l = lf.StreifenAufBildschirm;
     // The bar's right edge must be at the button's left edge or up to 8 scaled pixels before it.
     pruef(lf.Visible && l.Right <= k.Left && l.Right >= k.Left - 8 * skala, $"Leiste steht links neben dem Knopf ({l} / Knopf {k})");
     // The vertical centres may differ by 1 px. The check also passes when the bar's top equals
     // the monitor's top.
     pruef(Math.Abs(l.Top + l.Height / 2 - (k.Top + k.Height / 2)) <= 1 || l.Top == Native.Monitor(h).rcMonitor.T, "Leiste mittig auf Knopfhoehe");
     lf.Hide();
    }
    // Kurztaste Strg + Alt + Leertaste: anmelden und wieder abmelden. Hält
    // sie schon ein laufendes Task Pro, zählt das nur mit
    // LANVEDOR_PROBE_TASTE_BELEGT=1 als bestanden.
    using (Kurztaste kt = new Kurztaste(() => { }))
    {
     // The hotkey is registered, checked, and unregistered before the object is disposed.
     kt.Setzen(true);
     // Passes without the hotkey only when LANVEDOR_PROBE_TASTE_BELEGT is exactly 1.
     pruef(kt.Aktiv || Environment.GetEnvironmentVariable("LANVEDOR_PROBE_TASTE_BELEGT") == "1", "Strg + Alt + Leertaste angemeldet"
         + (kt.Aktiv ? "" : " (belegt vom laufenden Task Pro)"));
     // Setzen(false) unregisters the hotkey again, so a later run can register it.
     kt.Setzen(false);
    }
   }
   catch (Exception ex) { pruef(false, "Ausnahme: " + ex.Message); }
   log.AppendLine(fehler == 0 ? "ALLES OK" : fehler + " FEHLER");
   File.WriteAllText(datei, log.ToString(), Encoding.UTF8);
   return fehler > 0 ? 1 : 0;
  }

  // Der Minimieren-Strich in der Titelleiste eines Probefensters, gesucht
  // im mit PrintWindow gedruckten Fensterbild; die Spalte des
  // Maximieren-Kastens darf nicht als Strich gelten.
  public static int Strich(string datei, int pid)
  {
   StringBuilder log = new StringBuilder();
   int fehler = 0;
   // As in the other process tests, 9 means the data variable is missing.
   if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN"))) return 9;
   Action<bool, string> pruef = (gl, was) => { log.AppendLine((gl ? "OK    " : "FEHLER ") + was); if (!gl) fehler++; };
   try
   {
    IntPtr h = IntPtr.Zero;
    // This uses the same main-window search as Knopf: up to 50 tries 200 ms apart.
    for (int i = 0; i < 50 && h == IntPtr.Zero; i++) { h = Native.HauptfensterVon(pid); if (h == IntPtr.Zero) System.Threading.Thread.Sleep(200); }
    pruef(h != IntPtr.Zero, "Probefenster gefunden");
    // Dem Probefenster Zeit zum Zeichnen lassen.
    System.Threading.Thread.Sleep(500);
    // Rahmen gives the visible frame, and GetWindowRect below gives the full window rectangle. The
    // crop below turns one into the other.
    Native.RECT ganz = Native.Rahmen(h);
    float skala = Native.Dpi(h) / 96f;
    // The column width is 46 px scaled. At skala 1.0 the search area is 3 × 46 = 138 px wide and
    // 32 px high at the top right of the frame.
    int knbr = (int)(46 * skala);
    // Suchfenster: die drei Knopfspalten rechts oben.
    Native.RECT oben = new Native.RECT { L = ganz.R - 3 * knbr, T = ganz.T, R = ganz.R, B = ganz.T + (int)(32 * skala) };
    Native.RECT fenster;
    Native.GetWindowRect(h, out fenster);
    // The bitmap has the full window size, because PrintWindow draws from the window rectangle's
    // origin.
    Bitmap bild = new Bitmap(fenster.W, fenster.H, PixelFormat.Format32bppArgb);
    using (Graphics g = Graphics.FromImage(bild))
    {
     // The HDC must be released before the Graphics object is used again or disposed.
     IntPtr dc = g.GetHdc();
     PrintWindow(h, dc, 2);
     g.ReleaseHdc(dc);
    }
    // Auf den sichtbaren Rahmen zuschneiden.
    Bitmap zugeschnitten = bild.Clone(new Rectangle(ganz.L - fenster.L, ganz.T - fenster.T, ganz.W, ganz.H), PixelFormat.Format32bppArgb);
    // The full print is freed once the cropped copy exists.
    bild.Dispose();
    // StrichSuchen looks for the stroke inside the search area of the cropped image and returns
    // its centre in screen coordinates through mitte.
    bool gefund = TitelKnopf.StrichSuchen(ganz, oben, skala, out Point mitte, zugeschnitten);
    // Sollstelle aus dem Innenbereich des Fensters.
    GetClientRect(h, out Native.RECT ci);
    // The client origin is turned into screen coordinates to get the expected position.
    Point ursprung = new Point(0, 0);
    ClientToScreen(h, ref ursprung);
    // The expected y is 33 px below the client origin.
    int soll = ursprung.Y + 33;
    // The expected x is 173 px left of the client's right edge. For a client at x = 100 with a
    // width of 800, that is 727.
    int soll2 = ursprung.X + ci.R - 207 + 34;
    // y may be off by 2 × skala + 1, which is 3 px at skala 1.0.
    pruef(gefund && Math.Abs(mitte.Y - soll) <= 2 * skala + 1, "Minimieren-Strich gefunden: " + mitte + " (soll y " + soll + ")");
    // x may be off by 3 px, regardless of scale.
    pruef(gefund && Math.Abs(mitte.X - soll2) <= 3, "Strich in der Minimieren-Spalte (x " + mitte.X + ", soll " + soll2 + ")");
    // A failed save of the image is ignored and does not count as a failed check.
    try { zugeschnitten.Save(Path.Combine(Path.GetDirectoryName(datei), "strich.png"), ImageFormat.Png); } catch { }
    // Die Spalte des Maximieren-Kastens: kein Strich, also Ablehnung statt
    // eines falschen Treffers.
    int spalte2 = soll2 + 69;
    // The second search area starts 34 px left of the neighbouring column at soll2 + 69, and it is
    // 207 px wide and 48 px high.
    Native.RECT kastenFeld = new Native.RECT { L = spalte2 - 34, T = ganz.T, R = spalte2 - 34 + 207, B = ganz.T + 48 };
    // The check passes if nothing is found there, or if the hit is at least 23 px from that column
    // horizontally.
    pruef(!TitelKnopf.StrichSuchen(ganz, kastenFeld, skala, out Point treffer, zugeschnitten) || Math.Abs(treffer.X - spalte2) >= 23, "Maximieren-Kasten gilt nicht als Strich (" + treffer + ")");
    zugeschnitten.Dispose();
   }
   catch (Exception ex) { pruef(false, "Ausnahme: " + ex.Message); }
   log.AppendLine(fehler == 0 ? "ALLES OK" : fehler + " FEHLER");
   File.WriteAllText(datei, log.ToString(), Encoding.UTF8);
   return fehler > 0 ? 1 : 0;
  }
 }
}
