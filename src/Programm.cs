/*
 * Command-line entry point for the tray program. Probe and image arguments are checked first; each
 * runs its own check or render, writes a result file and returns an exit code. Without them, files
 * handed over on the command line are stored, and a named mutex per user and data setting keeps a
 * single instance. A later instance only sets one of two named events, for "show" or "menu", and
 * exits. The first instance runs the tray program, which receives both events.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Text;

namespace DalnoNia {
  static class Hilfen {
    /// <summary>
    /// Runs the action on the value and returns the same value, so an object can be set up inside
    /// an expression.
    /// </summary>
    public static T Mit<T>(this T x,Action<T> a){a(x);return x;}
  }
  // Probefenster ohne Titelleiste
  sealed class ProbeOhneTitel:Form{
    /// <summary>
    /// CreateParams is read when the window handle is created, so the style has to be changed here.
    /// It clears the 0x00C00000 bits and adds the 0x00050000 bits.
    /// </summary>
    protected override CreateParams CreateParams{get{var cp=base.CreateParams;cp.Style&=~0x00C00000;cp.Style|=0x00050000;return cp;}}
  }
  // Probefenster ohne Titelleiste, das eigene Fensterknoepfe zeichnet
  sealed class ProbeStrich:Form{
    /// <summary>
    /// Double buffering keeps the hand-drawn buttons from flickering when the window is resized.
    /// </summary>
    public ProbeStrich(){BackColor=Color.FromArgb(32,32,36);DoubleBuffered=true;}
    /// <summary>
    /// Same style change as ProbeOhneTitel, but the added bits are 0x00040000.
    /// </summary>
    protected override CreateParams CreateParams{get{var cp=base.CreateParams;cp.Style&=~0x00C00000;cp.Style|=0x00040000;return cp;}}
    protected override void OnPaint(PaintEventArgs e){
      // Three button columns, each leiste=69 px wide, are counted from the right client edge, and
      // all three icons sit at height rand=33.
      float sk=1.5f;int leiste=69,rand=33;int w=ClientSize.Width;
      using(var pen=new Pen(Color.White,Math.Max(1,(int)sk))){
        // Example with w=900: minimize is centred at 900-207+34=727, the square at 796 and the
        // cross at 866. Each icon reaches (int)(5*1.5)=7 px to either side.
        int x=w-3*leiste+leiste/2,y=rand;
        e.Graphics.DrawLine(pen,x-(int)(5*sk),y,x+(int)(5*sk),y);
        int fx=w-2*leiste+leiste/2;
        // The square is (int)(10*1.5)=15 px on each side, with its top-left corner 7 px left of
        // and above the centre.
        e.Graphics.DrawRectangle(pen,fx-(int)(5*sk),y-(int)(5*sk),(int)(10*sk),(int)(10*sk));
        int sx=w-leiste/2;
        e.Graphics.DrawLine(pen,sx-(int)(5*sk),y-(int)(5*sk),sx+(int)(5*sk),y+(int)(5*sk));
        e.Graphics.DrawLine(pen,sx-(int)(5*sk),y+(int)(5*sk),sx+(int)(5*sk),y-(int)(5*sk));
        // The caption is placed at (18,15), which is the 12/10 offset scaled by 1.5.
        e.Graphics.DrawString("LANVEDOR Probe",Font,Brushes.White,12*sk,10*sk);
      }
    }
  }
  static class Program {
    public static string Version=>typeof(Program).Assembly.GetName().Version.ToString(3);
    [STAThread]
    static int Main(string[] args) {
      // These probes are matched only when the flag is the first argument. They run before visual
      // styles are enabled.
      if(args.Length>=2 && args[0]=="--dockbild") return Proben.DockBilder(args[1]);
      if(args.Length>=1 && args[0]=="--dockruhe") return Proben.DockRuhe();
      if(args.Length>=1 && args[0]=="--dockmenue") return Proben.DockMenue();
      if(args.Length>=2 && args[0]=="--bilder060") return Proben.Bilder060(args[1]);
      if(args.Length>=3 && args[0]=="--wnbild") return Proben.WasIstNeuBild(args[1],args[2]);
      if(args.Length>=3 && args[0]=="--seitenbilder") return Proben.Seitenbilder(args[1],args[2]);
      Application.EnableVisualStyles();Application.SetCompatibleTextRenderingDefault(false);
      // From here on a flag may stand anywhere, and its value is the argument that follows it.
      if(args.Contains("--lizenzprobe")) return LizenzProbe(args[Array.IndexOf(args,"--lizenzprobe")+1]);
      if(args.Contains("--updateprobe")) return UpdateProbe(args[Array.IndexOf(args,"--updateprobe")+1],args.Contains("laden"));
      if(args.Contains("--fensterprobe")) return Proben.Fenster(args[Array.IndexOf(args,"--fensterprobe")+1]);
      if(args.Contains("--logikprobe")) return Proben.Logik(args[Array.IndexOf(args,"--logikprobe")+1]);
      if(args.Contains("--menueprobe")) return Proben.Menue(args[Array.IndexOf(args,"--menueprobe")+1]);
      if(args.Contains("--dockprobe")) return Proben.Dock(args[Array.IndexOf(args,"--dockprobe")+1]);
      // Lists every visible top-level window with a non-empty title, together with the button
      // position TitelKnopf.Lage computes for it.
      if(args.Contains("--knopfdiagnose")){var e=Einstellungen.Laden();var sb=new StringBuilder();
        sb.AppendLine("TitelKnopf="+e.TitelKnopf+" Ausnahmen="+string.Join(",",e.Ausnahmen));
        Native.EnumWindows((h,l)=>{if(Native.IsWindowVisible(h)&&Native.Titel(h)!=""){var r=TitelKnopf.Lage(h,e,0);
          // TitelKnopf.Grund is read right after Lage, while it still belongs to this window.
          // Returning true keeps the enumeration going.
          sb.AppendLine(Symbole.Prozessname(h)+" | "+Native.Klasse(h)+" | "+Native.Titel(h)+" -> "+(r.IsEmpty?"kein Knopf: "+TitelKnopf.Grund:r.ToString()));}return true;},IntPtr.Zero);
        File.WriteAllText(args[Array.IndexOf(args,"--knopfdiagnose")+1],sb.ToString(),Encoding.UTF8);return 0;}
      if(args.Contains("--strichtest")) return Proben.Strich(args[Array.IndexOf(args,"--strichtest")+1],int.Parse(args[Array.IndexOf(args,"--strichtest")+2]));
      if(args.Contains("--knopftest")) return Proben.Knopf(args[Array.IndexOf(args,"--knopftest")+1],int.Parse(args[Array.IndexOf(args,"--knopftest")+2]));
      {int bi=Array.IndexOf(args,"--bibprobe"); if(bi>=0&&bi+1<args.Length) return Proben.Bibliotheken_(args[bi+1]);}
      {int bi=Array.IndexOf(args,"--bilder"); if(bi>=0&&bi+1<args.Length) return Bilder(args[bi+1]);}
      if(args.Contains("--probefenster")) {
        // "strich" takes priority over "max". Without either, a plain 900x600 window opens at
        // (100,100), and "oben" makes it topmost.
        Form f; if(args.Contains("strich")){ f=new ProbeStrich(); f.Text="Probefenster"; f.Width=900; f.Height=600; f.StartPosition=FormStartPosition.Manual; f.Left=100; f.Top=100; }
        else if(!args.Contains("max")){ f=new Form(); f.Text="Probefenster"; f.Width=900; f.Height=600; f.StartPosition=FormStartPosition.Manual; f.Left=100; f.Top=100; f.TopMost=args.Contains("oben"); }
        else { f=new ProbeOhneTitel(); f.Text="Probefenster"; f.WindowState=FormWindowState.Maximized; }
        // The probe window runs its own message loop, and the program exits when it closes.
        Application.Run(f); return 0;
      }
      {int bi=Array.IndexOf(args,"--selbsttest"); if(bi>=0&&bi+2<args.Length) return Selbsttest(args[bi+1],int.Parse(args[bi+2]),args);}
      // Handed-over files are stored before the instance check, so a later instance that only
      // signals and exits still stores them.
      var offene=SendenAn.AusArgumenten(args);
      if(offene.Count>0)SendenAn.Ablegen(offene);
      // The user name and a hex hash of LANVEDOR_TASKPRO_DATEN make up the name, so each data
      // setting gets its own instance. When the variable is unset, the hash of "" is used.
      string basis="DalnoNia_"+Environment.UserName+"_"+(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN")??"").GetHashCode().ToString("x");
      // neu is false if the mutex already exists under this Local\ name. In that case this process
      // is not the first instance.
      using(var einzigartig=new Mutex(true,@"Local\"+basis,out bool neu))
      using(var zeigen=new EventWaitHandle(false,EventResetMode.AutoReset,@"Local\"+basis+"_zeigen"))
      using(var menueSignal=new EventWaitHandle(false,EventResetMode.AutoReset,@"Local\"+basis+"_menue")) {
        bool nurMenue=args.Contains("--menue");
        // With --menue, AllowSetForegroundWindow(-1) lets the first instance bring its menu to the
        // front. With --hintergrund or --tray nothing is signalled, and this process simply exits.
        if(!neu){ if(nurMenue){Native.AllowSetForegroundWindow(-1);menueSignal.Set();}else if(!args.Contains("--hintergrund")&&!args.Contains("--tray"))zeigen.Set(); return 0; }
        bool mitFenster=!args.Contains("--hintergrund")&&!args.Contains("--tray")&&!nurMenue;
        // The main window is shown only when none of the three flags is given. The last argument
        // tells the tray program it was started in the background.
        using(var tray=new TrayProgramm(mitFenster,zeigen,menueSignal,nurMenue,args.Contains("--hintergrund")||args.Contains("--tray")))
          Application.Run(tray);
      }
      return 0;
    }

    // Ueberprueft die Naehte zum Server: Signaturpruefung und Versionsvergleich
    static int UpdateProbe(string datei,bool laden){
      // Returns 9 and writes no log when LANVEDOR_TASKPRO_DATEN is unset or empty.
      if(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN")))return 9;
      var log=new StringBuilder();int fehler=0;
      // Records each check as an OK or FEHLER line and counts the failures for the exit code.
      void P(bool ok,string was){log.AppendLine((ok?"OK    ":"FEHLER ")+was);if(!ok)fehler++;}
      Texte.Setzen("de");
      // Versions are compared part by part, so 0.4 beats 0.3.9. An empty version is never newer.
      P(Update.IstNeuer("0.3.4","0.3.3")&&Update.IstNeuer("0.4","0.3.9")&&!Update.IstNeuer("0.3.4","0.3.4")&&!Update.IstNeuer("0.3.3","0.3.4")&&!Update.IstNeuer("","0.3.4"),"Versionsvergleich (0.3.4 > 0.3.3, 0.4 > 0.3.9, gleich/aelter/leer = nein)");
      P(!Lizenz.SignaturPruefen("{\"produkt\":\"dalnonia\",\"sha256\":\"00\"}",Convert.ToBase64String(new byte[256])),"Gefaelschte Unterschrift wird abgelehnt");
      // Versionsangabe vom Server holen und ihre Unterschrift pruefen
      var ausk=Lizenz.VersionHolen();
      log.AppendLine("Server: version="+ausk.Version+" hinweis="+ausk.Hinweis+" nutzlast="+(ausk.Nutzlast==""?"-":ausk.Nutzlast));
      P(ausk.Version!="","Server nennt eine Version ("+ausk.Version+")");
      P(Lizenz.SignaturPruefen(ausk.Nutzlast,ausk.Signatur),"Versionsangabe ist vom Server unterschrieben");
      // Pruefen fills Update.NeueVersion, which the next line reads.
      Update.Pruefen();
      log.AppendLine("Eigene Version "+Version+" -> neue Version: "+(Update.NeueVersion==""?"keine":Update.NeueVersion));
      if(laden){ // das Setup wird heruntergeladen, die Pruefsumme geprueft und die Datei wieder entfernt
        // Holen returns an error text, or null on success. The path of the downloaded setup comes
        // back in pfad.
        string fehlgeschlagen=Update.Holen(null,out string pfad);
        P(fehlgeschlagen==null && pfad!=null && File.Exists(pfad),
          "Setup geladen und Pruefsumme stimmt"+(fehlgeschlagen!=null?": "+fehlgeschlagen:" ("+(new FileInfo(pfad).Length/1024)+" KB)"));
        // The setup file is removed even if the check failed. Errors while deleting are ignored.
        if(pfad!=null)try{File.Delete(pfad);}catch{}
      }
      File.WriteAllText(datei,log.ToString(),Encoding.UTF8);
      // Exit code 1 if any check failed, otherwise 0.
      return fehler>0?1:0;
    }

    // Prueft die Lizenzlogik: Testzeitraum, Rueckdatierung, Serverschluessel und Anzeige des Inhabers
    static int LizenzProbe(string datei){
      if(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN")))return 9;
      var log=new StringBuilder();int fehler=0;
      void P(bool ok,string was){log.AppendLine((ok?"OK    ":"FEHLER ")+was);if(!ok)fehler++;}
      // Clears the registry value, the token and lizenz.json so that Zustand sees a first start.
      Lizenz.ProbeRegistryLoeschen();Lizenz.TokenEntfernen();
      var pfad=Path.Combine(Einstellungen.Ordner,"lizenz.json");
      if(File.Exists(pfad))File.Delete(pfad);
      var s=Lizenz.Zustand();
      P(s.Art=="test"&&s.TestTage==7&&s.LeisteFrei,"Erster Start: Test, 7 Tage, Leiste an ("+s.Art+" "+s.TestTage+")");
      // Moving the trial start 6.5 days back must leave 1 day, so a part day counts as a whole
      // one.
      Lizenz.ProbeTestbeginn(DateTime.UtcNow.AddDays(-6.5));s=Lizenz.Zustand();
      P(s.Art=="test"&&s.TestTage==1&&s.LeisteFrei,"Tag 7: noch 1 Tag ("+s.TestTage+")");
      Lizenz.ProbeTestbeginn(DateTime.UtcNow.AddDays(-8));s=Lizenz.Zustand();
      P(s.Art=="ohne"&&!s.LeisteFrei,"Nach 8 Tagen: ohne Lizenz, Leiste aus ("+s.Art+")");
      // With the file gone, the trial must not start again, because the registry still holds the
      // start date.
      File.Delete(pfad); // eine Rueckdatierung muss an der Registry erkannt werden
      s=Lizenz.Zustand();
      P(s.Art=="ohne"&&!s.LeisteFrei,"lizenz.json geloescht: Registry haelt das alte Datum ("+s.Art+")");
      // den Serverschluessel und die Pruefkette pruefen
      int bits=0;try{bits=Lizenz.SchluesselBits();}catch{}
      P(bits==2048,"Serverschluessel lesbar ("+bits+" Bit)");
      P(Lizenz.Aktivieren("")!=null,"Leerer Token wird abgelehnt");
      // Anzeige des Inhabers pruefen
      new Einstellungen();Texte.Setzen("de");
      P(new Lizenz.Stand{Art="test",TestTage=3}.Text.Contains("3"),"Text Testversion nennt die Tage");
      // The owner text is the name, or first and last name joined with a space, followed by ", "
      // and the email. Without an owner block only the email remains.
      var mit=Lizenz.ProbeInhaber("{\"gueltig\":true,\"inhaber\":{\"name\":\"Erika Probe\",\"email\":\"probe@example.invalid\"}}","probe@example.invalid");
      P(mit=="Erika Probe, probe@example.invalid","Inhaber mit Name: "+mit);
      var ohneName=Lizenz.ProbeInhaber("{\"gueltig\":true,\"inhaber\":{\"vorname\":\"Erika\",\"nachname\":\"Probe\"}}","probe@example.invalid");
      P(ohneName=="Erika Probe, probe@example.invalid","Inhaber nur Vor-/Nachname: "+ohneName);
      var alt=Lizenz.ProbeInhaber("{\"gueltig\":true}","probe@example.invalid");
      P(alt=="probe@example.invalid","Alter Server ohne Inhaber: nur E-Mail ("+alt+")");
      P(Texte.Get("liz_fuer",mit)=="Lizenziert für Erika Probe, probe@example.invalid","Anzeige: "+Texte.Get("liz_fuer",mit));
      // Removes the test registry value again after the probe.
      Lizenz.ProbeRegistryLoeschen();
      File.WriteAllText(datei,log.ToString(),Encoding.UTF8);
      return fehler>0?1:0;
    }

    // Bilder der Fensterseiten, der Designs und der Leiste in einen Ordner schreiben
    static int Bilder(string ordner) {
      Directory.CreateDirectory(ordner);
      var e=Einstellungen.Laden();
      // Adds a sample stack with two children if there is none yet. Insert(1) needs at least one
      // existing entry.
      if(!e.Eintraege.Any(x=>x.IstStapel)){e.Eintraege.Insert(1,new Eintrag{Name="Werkzeuge",Typ="stapel",Symbol="bib:retro/ordner-blau-zu",Kinder=new List<Eintrag>{new Eintrag{Name="Explorer",Ziel=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),"explorer.exe")},new Eintrag{Name="Rechner",Ziel=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),"System32","calc.exe"),Symbol="bib:modern/zahnrad"}}});
      e.Eintraege[0].Symbol="bib:modern/haus";}
      Proben.Zusatzbilder(ordner,e);
      // Je Design und Sprache: die Fensterseiten und die Leiste
      foreach(var design in new[]{"dunkel","hell"})
      foreach(var sprache in new[]{"de","en"}){
      // The main window reads e through the delegate, so changing e switches design and language
      // for each pass.
      e.Design=design;e.Sprache=sprache;e.FensterGross=false;
      // Show and DoEvents let the window lay itself out before AlsBild captures it.
      using(var f=new Hauptfenster(()=>e,()=>{})){f.CreateControl();f.Show();Application.DoEvents();
        foreach(var seite in new[]{"symbole","menue","allgemein","leiste","aussehen","programme","lizenz","ueber","info"}){f.SeiteZeigen(seite);
          // File names combine page, design and language, for example fenster-lizenz-hell-en.png.
          f.VorschauProbeHover(1);using(var bm=f.AlsBild())bm.Save(Path.Combine(ordner,"fenster-"+seite+"-"+design+"-"+sprache+".png"),ImageFormat.Png);}
        f.SeiteZeigen("symbole");
        // den Ortsdialog als Bild festhalten
        f.OrteProbe=(dlg,haken)=>{dlg.StartPosition=FormStartPosition.Manual;dlg.Location=new Point(0,0);dlg.Show();Application.DoEvents();
          using(var bm=Proben.Fensterbild(dlg))bm.Save(Path.Combine(ordner,"orte-"+design+"-"+sprache+".png"),ImageFormat.Png);
          dlg.Close();};
        f.ProbeOrte();
        // Clearing the hook makes later calls open the dialog normally.
        f.OrteProbe=null;
        // The tree probe runs only once. If it throws, the exception text is written to the file
        // instead.
        if(design=="dunkel"&&sprache=="de"){string b;try{b=f.ProbeBaum();}catch(Exception w){b="FEHLER Baumprobe: "+w;}File.WriteAllText(Path.Combine(ordner,"baumprobe.txt"),b,Encoding.UTF8);}
        // Captures every other design except "system" once, during the dark German pass.
        if(design=="dunkel"&&sprache=="de")foreach(var d in Thema.Designs.Where(x=>x.key!="system")){ // die anderen Farbstellungen
          e.Design=d.key;f.SeiteZeigen("symbole");f.VorschauProbeHover(1);using(var bm=f.AlsBild())bm.Save(Path.Combine(ordner,"design-"+d.key+".png"),ImageFormat.Png);}
        // Restores the design of the outer loop after the extra designs have changed it.
        e.Design=design;}
      var th=Thema.Aus(design);
      // Each bar is drawn at scale 1.0 and 1.5. The bitmap adds a 10 px margin on every side.
      // Example: a 300x48 bar with no extra size gives 320x68.
      foreach(var fak in new[]{1.0f,1.5f}){var groesse=LeistenZeichner.Groesse(e.Eintraege,e.SymbolPx,fak);
        var sz=LeistenZeichner.ZusatzBreite(e,fak);
        var szh=LeistenZeichner.ZusatzHoehe(e,fak);
        using(var bm=new Bitmap(groesse.Width+sz+20,groesse.Height+szh+20))
        using(var gg=Graphics.FromImage(bm)){gg.Clear(th.Dunkel?Color.FromArgb(32,32,32):Color.FromArgb(243,243,243));
          LeistenZeichner.Malen(gg,bm.Width-10,10,e.Eintraege,e,fak,th,LeistenZeichner.Ziele(e.Eintraege.Count,1,e),1,false);
          // The file name holds only the design and the percent scale, for example
          // leiste-hell-150.png.
          bm.Save(Path.Combine(ordner,$"leiste-{design}-{(int)(fak*100)}.png"),ImageFormat.Png);}
      }}
      return 0;
    }

    // Selbstpruefung: Zustand und Lage der Leiste in einer Datei melden, Anzeige
    // danach schliessen, damit nichts am Bildschirm bleibt
    static int Selbsttest(string datei,int pid,string[] args) {
      var e=Einstellungen.Laden();var sb=new StringBuilder();
      // Waits up to 50 × 200 ms, about 10 seconds, for the process with this pid to get a main
      // window.
      for(int i=0;i<50;i++){
        var h=Native.HauptfensterVon(pid);
        if(h!=IntPtr.Zero){
          var lage=Waechter.Vermessen(h,e);
          // Skala and ZielFenster are set before Masse, so the size is measured at the window's
          // scale.
          var leiste=new LeistenFenster(()=>e,()=>Thema.Aus(e.Design)){Skala=lage.Skala,ZielFenster=h};
          var groesse=leiste.Masse();
          sb.AppendLine("klasse="+lage.Klasse+"; prozess="+lage.Prozess+"; titel="+Native.Titel(h));
          sb.AppendLine($"rahmen={lage.Rahmen}; skala={lage.Skala}; weg={lage.Weg}; grund={lage.Grund}; vollbild={lage.Vollbild}");
          sb.AppendLine($"leiste={lage.Leiste.Left},{lage.Leiste.Top},{lage.Leiste.Right},{lage.Leiste.Bottom}; masse={groesse.Width}x{groesse.Height}");
          // The bar is shown only when measuring gave no reason against it, and "nurmessen" turns
          // showing off.
          if(lage.Grund==""&&!args.Contains("nurmessen")){
            leiste.ZeigenBei(lage.Leiste.X,lage.Leiste.Y);
            Application.DoEvents();
            // Reads the real window rectangle after DoEvents, so the log shows where the bar
            // actually landed. It is closed right afterwards.
            Native.RECT g;Native.GetWindowRect(leiste.Handle,out g);
            sb.AppendLine($"gesetzt={g}; sichtbar={leiste.Visible}");
            leiste.Close();
          }
          File.WriteAllText(datei,sb.ToString(),Encoding.UTF8);
          // Exit code 0 when the bar could be placed, 2 when a reason prevented it, and 1 when no
          // window appeared.
          return lage.Grund==""?0:2;
        }
        Thread.Sleep(200);
      }
      File.WriteAllText(datei,"kein Fenster gefunden",Encoding.UTF8);
      return 1;
    }
  }
}
