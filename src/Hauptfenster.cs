/*
 * Builds and runs the program's main window, where the user edits the bar's entries, the menu
 * columns and all settings. Aufbauen rebuilds the whole UI each time it runs: it disposes the old
 * controls and sets the scale sk and the design-grid size W/H. It builds the header, sidebar, band
 * and the page chosen by seite, then moves everything onto one Buehne that paints the cards.
 * Setting controls write into the Einstellungen returned by the einst delegate and call Speichern,
 * which saves, repaints the previews and then calls geaendert. The entry list shows a tree of
 * Eintrag objects flattened into zeilen, with expanded stacks kept in offen; every add, move, drop
 * or remove changes the owning list first and then rebuilds the rows through ListeFuellen. The
 * baut flag is set for the whole rebuild, so controls that get their starting values then do not
 * write them back.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DalnoNia
{
    internal sealed class Hauptfenster : Form
    {
        /// <summary>
        /// Read on every access instead of cached, so each use sees whatever settings object the
        /// delegate returns at that moment.
        /// </summary>
        private readonly Func<Einstellungen> einst;
        /// <summary>
        /// Invoked at the end of every Speichern call, after the save and the preview repaints.
        /// </summary>
        private readonly Action geaendert;
        /// <summary>
        /// Replaced on every Aufbauen from the Design setting; controls built in that pass keep a
        /// reference to the theme that was current when they were made.
        /// </summary>
        private Thema T;

        /// <summary>
        /// Visible rows of the tree in display order; index i matches item i of liste whenever
        /// there is at least one row.
        /// </summary>
        private readonly List<Zeile> zeilen = new List<Zeile>();
        /// <summary>
        /// Expanded stacks. Aufbauen does not clear this field, so stacks stay open across page
        /// switches and rebuilds.
        /// </summary>
        private readonly HashSet<Eintrag> offen = new HashSet<Eintrag>();
        /// <summary>
        /// Page key read by the switch in Aufbauen; any value not listed there shows the bar
        /// entries page.
        /// </summary>
        private string seite = "symbole";
        /// <summary>
        /// Last of "symbole" or "menue" that was shown; the sidebar's back item returns to it from
        /// a settings page.
        /// </summary>
        private string letzteListe = "symbole";
        /// <summary>
        /// Status line under the update buttons on the license page, set by UpdateSuchen before and
        /// after the check.
        /// </summary>
        private string updateStand = "";
        private string menueReiter = "links";
        /// <summary>
        /// Chooses which menu column Wurzel returns on the menu page: "rechts" picks MenueRechts,
        /// any other value MenueEintraege.
        /// </summary>
        private string menueSpalte = "links";

        /// <summary>
        /// Replaced by every ListeBauen call. After a rebuild of a page without a list it still
        /// points to a disposed control, which is why readers check IsDisposed.
        /// </summary>
        private ListBox liste;
        /// <summary>
        /// Also the cut-off used elsewhere: controls left of SB count as sidebar controls and get
        /// the sidebar background.
        /// </summary>
        private const int SB = 230;          // Breite der linken Seitenleiste
        /// <summary>
        /// Factor from design pixels (96-DPI grid) to device pixels, recomputed by each Aufbauen.
        /// </summary>
        private float sk = 1f;
        /// <summary>
        /// Stage width in design units; Aufbauen resets it to W0 and may widen it to fill a larger
        /// window.
        /// </summary>
        private int W = W0;
        private int H = H0;
        /// <summary>
        /// Preview control of the last build that had one; may already be disposed, so users check
        /// it before calling into it.
        /// </summary>
        private Vorschau vorschau;
        private bool baut;                  // während Aufbauen: Controls melden nichts

        // Inhalt in Karten: die liegen etwas dunkler als der tiefere Grund, damit
        // sich der Abschnitt vom leeren Raum abhebt. Breiten in Design-Pixeln.
        private const int KH = 56;
        /// <summary>
        /// Set in Aufbauen before the sidebar and band are built, since both place their bottom
        /// rows from H - BH.
        /// </summary>
        private int BH;   // Höhe der Update-Leiste unten (0, wenn nichts ansteht)
        /// <summary>
        /// Card starts recorded by Ueberschrift and KarteAuf during one build; KartenSchliessen
        /// turns them into painted rectangles and Aufbauen clears them.
        /// </summary>
        private readonly List<Karte> karten = new List<Karte>();
        /// <summary>
        /// Mouse-down point in list coordinates; Point.Empty means no drag is pending.
        /// </summary>
        private System.Drawing.Point ziehStart = System.Drawing.Point.Empty;
        /// <summary>
        /// Row index highlighted as drop target while dragging; -1 means none.
        /// </summary>
        private int ziehZiel = -1;
        private MenueVorschau menueVorschau;
        /// <summary>
        /// Last window state seen by OnResize, so it only reacts when normal/maximized really
        /// changes.
        /// </summary>
        private FormWindowState letzterZustand;
        /// <summary>
        /// False until OnShown runs; it switches Aufbauen from startup sizing to fitting the
        /// content into the current window.
        /// </summary>
        private bool gezeigt;
        /// <summary>
        /// Icons are created once and reused on every SymbolSetzen call.
        /// </summary>
        private Icon symbolGross;
        private Icon symbolKlein;
        /// <summary>
        /// Last light/dark state seen, compared in DesignGeaendert so that only a real switch
        /// triggers a rebuild.
        /// </summary>
        private bool? warHell;
        private const int WM_SETREDRAW = 0x000B;
        /// <summary>
        /// Counts Aufbauen calls.
        /// </summary>
        internal static int Neuaufbauten;
        internal static int Zeichnungen;
        /// <summary>
        /// Base stage size in design units; the stage is never laid out smaller than W0 × H0.
        /// </summary>
        private const int W0 = 1180;
        private const int H0 = 720;
        private const int OY = 80;
        /// <summary>
        /// Extra multiplier applied in Normalskala.
        /// </summary>
        private const float KOMPAKT = 1.0f;
        /// <summary>
        /// Inner padding used for the menu page's column positions.
        /// </summary>
        private const int KP = 16;
        /// <summary>
        /// Standard gap and margin in design units, between columns and above the band.
        /// </summary>
        private const int KL = 20;
        private int x0 { get { return 254; } }    // linker Rand des Inhalts rechts der Seitenleiste
        /// <summary>
        /// Content width to the right of the sidebar; at W = 1180 this is 1180 - 254 - 24 = 902.
        /// </summary>
        private int cw { get { return W - x0 - 24; } }
        private int menueY, menueUnten;
        /// <summary>
        /// Width inside a card; 870 at the base width.
        /// </summary>
        private int iw { get { return cw - 32; } }
        private int ix { get { return x0 + 16; } }   // linker Innenrand der Karte
        /// <summary>
        /// Vertical gap between stacked sections on a page.
        /// </summary>
        private const int NAECHSTE = 50;
        /// <summary>
        /// Set while an update check runs, so a second click does not start another.
        /// </summary>
        private bool sucht;
        /// <summary>
        /// Index of the help topic shown on the info page.
        /// </summary>
        private int hilfeThema;
        private LanvedorKnopf laufwerkKnopf;
        /// <summary>
        /// Private clipboard format name; a drop carrying it is an entry moved within the list, not
        /// files from outside.
        /// </summary>
        private const string ZiehFormat = "LANVEDOR.TaskPro.Eintrag";
        /// <summary>
        /// Lowest usable y for page content, above the band and its margin; with H = 720 and a
        /// band, 720 - 42 - 20 = 658.
        /// </summary>
        private int Unten { get { return H - BH - KL; } }

        /// <summary>
        /// Used to switch WM_SETREDRAW off and on around a rebuild of a visible window.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr h, int msg, IntPtr w, IntPtr l);

        /// <summary>
        /// Every page other than the two list pages counts as a settings page, including help and
        /// license.
        /// </summary>
        private bool InEinstellungen { get { return seite != "symbole" && seite != "menue"; } }
        // Die Liste, die links gerade angezeigt wird. Gibt es keine, wird sie angelegt.
        private List<Eintrag> Wurzel
        {
            get
            {
                if (seite != "menue")
                {
                    return einst().Eintraege;
                }
                if (menueSpalte == "rechts")
                {
                    return einst().MenueRechts ?? (einst().MenueRechts = new List<Eintrag>());
                }
                return einst().MenueEintraege ?? (einst().MenueEintraege = new List<Eintrag>());
            }
        }

        /// <summary>
        /// Static hook that starts an update; while it is null the update band and the install
        /// button stay hidden.
        /// </summary>
        public static Action UpdateGewuenscht;
        /// <summary>
        /// When set, LaufwerkWaehlen hands the built dialog and its checkboxes to this delegate
        /// instead of showing it.
        /// </summary>
        internal Action<Form, List<LanvedorHaken>> OrteProbe;
        /// <summary>
        /// Starts at two thirds of the working area of the monitor under the cursor, offset by a
        /// sixth; e.g. a 1920×1040 area gives a 1280×693 window at (320, 173). The first Aufbauen
        /// then usually resizes and centres it.
        /// </summary>
        public Hauptfenster(Func<Einstellungen> einst, Action geaendert)
        {
            this.einst = einst;
            this.geaendert = geaendert;
            Text = "DalnoNia " + Program.Version;
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = true;
            StartPosition = FormStartPosition.Manual;
            AutoScaleMode = AutoScaleMode.None;
            Icon = Programmsymbol.Holen(32);
            AllowDrop = true;   // Dateien aus dem Explorer werden direkt abgelegt
            Rectangle ar = Screen.FromPoint(Cursor.Position).WorkingArea;
            Bounds = new Rectangle(ar.X + ar.Width / 6, ar.Y + ar.Height / 6, ar.Width * 2 / 3, ar.Height * 2 / 3);
            // Restores the maximized state saved by OnResize.
            if (einst().FensterGross)
            {
                WindowState = FormWindowState.Maximized;   // gemerkt beim Schließen, greift beim nächsten Öffnen
            }
            // The first build runs before the window is shown and sizes it from the working area;
            // OnShown rebuilds again once the real client size is known.
            Aufbauen();
            warHell = Thema.WindowsIstHell();
            // SystemEvents is static and holds this handler; OnFormClosed removes it again.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += DesignGeaendert;
        }

        // Nach dem ersten Zeigen noch einmal aufbauen, dann enthüllen und das Symbol
        // ein paar Mal nachsetzen.
        protected override void OnShown(EventArgs e)
        {
            // Order matters: mark the window as shown, rebuild with the real client size, paint,
            // and only then, through the message queue, uncloak it so the first visible frame is
            // already complete.
            base.OnShown(e);
            gezeigt = true;
            letzterZustand = WindowState;
            Aufbauen();
            Refresh();
            BeginInvoke(new Action(() => { Verhuellen(false); SymbolSetzen(); }));
            // Sets the icons three more times, 400 ms apart, and then stops and disposes the
            // timer.
            Timer nach = new Timer { Interval = 400 };
            int runden = 0;
            nach.Tick += (a, b) => {
                SymbolSetzen();
                if (++runden >= 3) { nach.Stop(); nach.Dispose(); }
            };
            nach.Start();
        }

        // Titelleiste und Taskleiste mit dem großen und kleinen Programmsymbol belegen (WM_SETICON).
        private void SymbolSetzen()
        {
            // Runs from a timer and BeginInvoke, so the window may be gone or not yet created.
            if (!IsHandleCreated || IsDisposed) { return; }
            try
            {
                if (symbolGross == null)
                {
                    // At least 32 and 16 pixels, larger when the system icon metrics ask for more.
                    symbolGross = Programmsymbol.Holen(Math.Max(32, SystemInformation.IconSize.Width));
                }
                if (symbolKlein == null)
                {
                    symbolKlein = Programmsymbol.Holen(Math.Max(16, SystemInformation.SmallIconSize.Width));
                }
                // WM_SETICON with wParam 1 sets the big icon and with 0 the small one; any
                // exception is swallowed.
                Native.SendMessage(Handle, 0x0080, (IntPtr)1, symbolGross.Handle);
                Native.SendMessage(Handle, 0x0080, IntPtr.Zero, symbolKlein.Handle);
            }
            catch { }
        }

        // Am Aufziehen nur messen, nicht rechnen. Das Rechnen kommt beim Loslassen.
        protected override void OnResizeEnd(EventArgs e)
        {
            // A drag-resize ends here; the rebuild happens once, not for every intermediate size.
            base.OnResizeEnd(e);
            // Nur bei manuellem Maß.
            if (!gezeigt || WindowState != FormWindowState.Normal) { return; }
            // After a rebuild W and H are about ClientSize / sk, so S(W), S(H) match the client
            // size up to rounding; only a total change over 4 px rebuilds.
            if (Math.Abs(ClientSize.Width - S(W)) + Math.Abs(ClientSize.Height - S(H)) > 4)
            {
                Aufbauen();
            }
        }

        /// <summary>
        /// Handles only changes of window state (normal ↔ maximized); plain resizing goes through
        /// OnResizeEnd and minimizing is ignored.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (!gezeigt || WindowState == FormWindowState.Minimized || WindowState == letzterZustand)
            {
                return;
            }
            letzterZustand = WindowState;
            // Stored so that the next start opens maximized or not; a failing save is ignored.
            einst().FensterGross = WindowState == FormWindowState.Maximized;
            try { einst().Speichern(); } catch { }
            // BeginInvoke, damit das Fenster zuerst sein neues Maß hat, nach dem die Messung sich richtet.
            BeginInvoke(new Action(Aufbauen));
        }

        // Wechselt das Windows-Farbschema, während das Design "System" gilt, zieht
        // das Fenster nach. Nur wenn sich hell/dunkel wirklich ändert.
        private void DesignGeaendert(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            // Only General preference changes can mean a colour scheme switch.
            if (e.Category != Microsoft.Win32.UserPreferenceCategory.General)
            {
                return;
            }
            // With a fixed design the window colours do not follow Windows, so nothing is done.
            if (einst().Design != "system" || IsDisposed) { return; }
            bool hell = Thema.WindowsIstHell();
            if (warHell == hell) { return; }
            warHell = hell;
            // Queued onto the window's message loop rather than rebuilding inside the system event
            // handler.
            BeginInvoke(new Action(Aufbauen));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Removes the handler from the static SystemEvents event so the closed window is no
            // longer referenced by it.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= DesignGeaendert;
            base.OnFormClosed(e);
        }

        // Bei geänderter DPI (WM_DPICHANGED) neu aufbauen.
        protected override void WndProc(ref Message m)
        {
            // The default handling runs first; the rebuild is queued so it sees the bounds Windows
            // applied for the new DPI.
            base.WndProc(ref m);
            if (m.Msg == 0x2E0 && IsHandleCreated)
            {
                BeginInvoke(new Action(Aufbauen));
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Title bar colour follows the theme set by the preceding Aufbauen.
            Native.DunkleTitelleiste(Handle, T.Dunkel);
            // Keeps the window cloaked while the startup builds run; OnShown uncloaks it.
            if (!gezeigt) { Verhuellen(true); }
        }

        /// <summary>
        /// Switches DWM cloaking on (true) or off (false); without a handle nothing is done, and
        /// errors are ignored.
        /// </summary>
        private void Verhuellen(bool an)
        {
            if (!IsHandleCreated) { return; }
            int v = an ? 1 : 0;
            try { Native.DwmSetWindowAttribute(Handle, 13, ref v, sizeof(int)); }   // DWMWA_CLOAK
            catch { }
        }

        // Alle Maße werden im 96er-Raster angegeben und mit der Skala umgerechnet.
        private int S(float v) { return (int)Math.Round(v * sk); }
        /// <summary>
        /// Converts points to pixels and scales: 10 pt is 13.33 px at 96 DPI, so with sk = 1.25 the
        /// font is 16.67 px.
        /// </summary>
        private Font Px(float pt, FontStyle st = FontStyle.Regular)
        {
            return new Font("Segoe UI", pt * 96f / 72f * sk, st, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// All positions and sizes are design units converted with S; the label goes onto the form
        /// and is moved onto the stage at the end of Aufbauen.
        /// </summary>
        private Label Schrift(string text, int x, int y, int w, int h, Color farbe, float pt = 9f, FontStyle st = FontStyle.Regular)
        {
            Label l = new Label
            {
                Text = text, Left = S(x), Top = S(y), Width = S(w), Height = S(h),
                ForeColor = farbe, BackColor = Color.Transparent,
                Font = Px(pt, st)
            };
            Controls.Add(l);
            return l;
        }

        /// <summary>
        /// Buttons left of the sidebar edge get the sidebar colour as background; others get none
        /// here, and KartenSchliessen gives the card colour to those inside a card.
        /// </summary>
        private LanvedorKnopf Knopf(string text, int x, int y, int w, Action klick, bool haupt = false)
        {
            LanvedorKnopf b = new LanvedorKnopf { Text = text, Left = S(x), Top = S(y), Width = S(w), Height = S(36), T = T, Haupt = haupt, Font = Font, Grund = x < SB ? (Color?)T.Panel : null };
            b.Click += (a, e) => klick();
            Controls.Add(b);
            return b;
        }

        /// <summary>
        /// A value missing from werte selects index 0, since IndexOf returns -1 and Math.Max raises
        /// it to 0.
        /// </summary>
        private LanvedorAuswahl Auswahl(int x, int y, int w, string[] werte, string[] texte, string aktuell, Action<string> setzen)
        {
            LanvedorAuswahl a = new LanvedorAuswahl
            {
                Left = S(x), Top = S(y), Width = S(w), Height = S(36), T = T,
                Werte = werte, Texte_ = texte, Index = Math.Max(0, Array.IndexOf(werte, aktuell)),
                Font = Font
            };
            // Selections during a rebuild are not passed on, so setting the start value does not
            // write settings back.
            a.Gewaehlt += v => { if (!baut) setzen(v); };
            Controls.Add(a);
            return a;
        }

        /// <summary>
        /// Same pattern as Auswahl: the callback is suppressed while baut is set.
        /// </summary>
        private LanvedorHaken Haken(string text, int x, int y, int w, bool wert, Action<bool> setzen)
        {
            LanvedorHaken h = new LanvedorHaken { Text = text, Left = S(x), Top = S(y), Width = S(w), Height = S(30), An = wert, T = T, Font = Font };
            h.Geaendert += v => { if (!baut) setzen(v); };
            Controls.Add(h);
            return h;
        }

        // Normalskala des Monitors mit der eigenen Textgröße.
        private float Normalskala()
        {
            return Native.Dpi(Handle) / 96f * KOMPAKT * Math.Max(70, Math.Min(200, einst().Textgroesse)) / 100f;
        }

        /// <summary>
        /// Rebuilds the whole window from the current settings. Callers that run inside a control's
        /// own event mostly queue it with BeginInvoke, because the rebuild disposes that control.
        /// </summary>
        public void Aufbauen()
        {
            // „baut" hält die Meldungen der Steuerelemente an, die sich beim Aufbau
            // neu einstellen (Umschalter, Felder).
            baut = true;
            // Counter of rebuilds.
            Neuaufbauten++;
            // Redraw is only switched off for a visible window and switched back on at the end, so
            // the teardown and rebuild are not painted step by step.
            bool ausSichtbar = IsHandleCreated && Visible;
            if (ausSichtbar) { SendMessage(Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero); }
            SuspendLayout();
            Einstellungen e = einst();
            // Language and theme are set before any text is looked up or any control is made.
            Texte.Setzen(e.Sprache);
            T = Thema.Aus(e.Design);
            bool maximiert = WindowState == FormWindowState.Maximized;
            // Working area of the monitor the window is on.
            Rectangle ar = Screen.FromHandle(Handle).WorkingArea;

            // Die Seiten rechnen mit W/H im 96er-Raster.
            W = W0;
            H = H0;
            // Two sizing modes. Once shown or maximized, the stage fills the client area: if it
            // fits the base size at normal scale, W/H grow (client 1600×900 at sk 1 gives W 1600,
            // H 900), otherwise sk drops to the fitting factor (client 1000×700 gives sk =
            // min(0.847, 0.972) = 0.847).
            if (gezeigt || maximiert)
            {
                // Sichtbar oder maximiert: der Inhalt füllt das Fenster, in der Enge wird verkleinert.
                Size cs = gezeigt ? ClientSize : new Size(ar.Width, ar.Height - SystemInformation.CaptionHeight * (int)Math.Ceiling(Native.Dpi(Handle) / 96f));
                float ms = Math.Min(cs.Width / (float)W0, cs.Height / (float)H0);
                if (ms >= Normalskala())
                {
                    sk = Normalskala();
                    W = Math.Max(W0, (int)(cs.Width / sk));
                    H = Math.Max(H0, (int)(cs.Height / sk));
                }
                else
                {
                    sk = ms;   // in der Enge: passend machen
                }
            }
            else
            {
                // Not shown and not maximized: normal scale, reduced so the window fits the
                // working area with 40/80 px to spare; e.g. a 1366×728 area at sk 1 gives st =
                // min(1.124, 0.9), so sk becomes 0.9.
                sk = Normalskala();
                float st = Math.Min((ar.Width - 40f) / (W * sk), (ar.Height - 80f) / (H * sk));
                if (st < 1f) { sk *= st; }
            }
            float skStart;
            // A positive number in this environment variable, parsed with invariant culture, fixes
            // the scale, except when maximized.
            if (float.TryParse(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_SKALA"),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out skStart) && skStart > 0 && !maximiert)
            {
                sk = skStart;   // Messprobe: feste Skala aus der Umgebung
            }

            // Kein AutoScaleDimensions: die Schriften werden hier selbst vermessen.
            Font = Px(10f);
            // Disposing a child removes it from Controls, so the loop walks a copy. Disposing the
            // previous stage also disposes the page controls it holds.
            foreach (Control c in Controls.Cast<Control>().ToArray())
            {
                c.Dispose();
            }
            Controls.Clear();
            // Cards and the menu preview belong to the old page and are rebuilt by the page
            // methods below.
            karten.Clear();
            menueVorschau = null;
            BackColor = T.Bg;
            ForeColor = T.Text;

            // Nur beim Start: Größe setzen und auf dem Bildschirm mittig legen.
            if (!maximiert && !gezeigt)
            {
                ClientSize = new Size(S(W), S(H));
                var s = Size;
                Location = new Point(ar.X + Math.Max(0, (ar.Width - s.Width) / 2),
                                     ar.Y + Math.Max(0, (ar.Height - s.Height) / 2));
                MinimumSize = new Size(Width * 45 / 100, Height * 45 / 100);
            }
            if (IsHandleCreated) { Native.DunkleTitelleiste(Handle, T.Dunkel); }

            Lizenz.Stand liz = Lizenz.Zustand();
            // Only these two license kinds count as paid.
            bool bezahlt = liz.Art == "master" || liz.Art == "lizenziert";
            string neueVersion = DalnoNia.Update.NeueVersion;
            // The update band needs a newer version, an update hook, and the user not having
            // dismissed exactly this version with "later".
            bool updBand = neueVersion != "" && UpdateGewuenscht != null && e.UpdateAus != neueVersion;
            // The band is 42 units high when an update is offered or the license is not paid,
            // otherwise 0.
            BH = (updBand || !bezahlt) ? 42 : 0;   // untere Bandleiste: Kaufen/Update

            // Remembers the list page so the settings sidebar can return to it.
            if (!InEinstellungen) { letzteListe = seite; }
            // Header, sidebar and band come before the page, and all of them after BH is set.
            KopfBauen();
            SeitenleisteBauen();
            BandBauen(e, liz, bezahlt, neueVersion, updBand);
            switch (seite)
            {
                // "ueber" zeigt denselben Inhalt wie die Lizenzseite.
                case "allgemein": SeiteAllgemein(e); break;
                case "leiste": SeiteLeiste(e); break;
                case "aussehen": SeiteAussehen(e); break;
                case "programme": SeiteProgramme(e); break;
                case "lizenz": SeiteLizenz(liz, bezahlt); break;
                case "ueber": SeiteLizenz(liz, bezahlt); break;
                case "hilfe": SeiteHilfe(); break;
                case "menue": SeiteMenue(e); break;
                default: SeiteSymbole(e); break;
            }

            // Alle Steuerelemente wandern auf eine Bühne, die Seitenleiste, Kopf, Band und Karten malt.
            Color karteFlaeche = T.Panel;
            Buehne buehne = new Buehne
            {
                Width = S(W), Height = S(H),
                BackColor = T.Bg,
                MenueBreite = S(SB), KopfH = S(KH), BandH = S(BH),
                MenueFarbe = T.Panel, Linie = T.Line, Akzent = T.Accent, Leuchten = T.Leuchten,
                Karten = KartenSchliessen(karteFlaeche), KartenFarbe = karteFlaeche, KartenRand = T.Line,
                Radius = 10f * sk
            };
            // Transparent labels and pictures in the sidebar get the sidebar colour as solid
            // background before moving onto the stage.
            foreach (Control c in Controls.Cast<Control>().ToArray())
            {
                if (c.Right <= S(SB) && (c is Label || c is PictureBox)) { c.BackColor = T.Panel; }
                buehne.Controls.Add(c);
            }
            // Centred in the client area; in both sizing modes the stage fits, so the offsets are
            // small or zero.
            buehne.Location = new Point(
                Math.Max(0, (ClientSize.Width - buehne.Width) / 2),
                Math.Max(0, (ClientSize.Height - buehne.Height) / 2));
            Controls.Add(buehne);
            // Drops on the stage arrive with the form as sender, so they get no list row as target
            // and go to the end of the top-level list.
            buehne.AllowDrop = true;   // Dateien können überall auf der Bühne abgelegt werden
            buehne.DragEnter += (a, b2) => ZiehenRein(this, b2);
            buehne.DragDrop += (a, b2) => Abgelegt(this, b2);
            ResumeLayout();
            // Only now do control events reach the settings again.
            baut = false;
            if (ausSichtbar)
            {
                SendMessage(Handle, WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);
                Refresh();
            }
            else
            {
                // Without redraw suppression a full invalidate is enough.
                Invalidate(true);   // sonst bleibt die alte Seite stehen, bis das Fenster neu gezeichnet wird
            }
        }

        // ---------- Kopfzeile und Seitenleiste ----------

        private void KopfBauen()
        {
            // Declared before assignment so the click lambda can pass the button itself as the
            // menu's anchor.
            LanvedorKnopf menue = null;
            menue = Knopf(Texte.Get("kp_menue"), 14, 10, 202, () => {
                HauptmenueZeigen(menue);
            });
            menue.Bild = Programmsymbol.Bild(S(48));
            menue.Font = Px(10.5f, FontStyle.Bold);
            menue.Grund = T.Panel;

            // Rechts: zuerst die Info-Seite, links daneben die Einstellungen (Zahnrad).
            int zw = 40;
            // Right-aligned icon buttons: at W = 1180 the info button starts at 254 + 902 - 40 =
            // 1116 and the gear button at 1068.
            int rechts = x0 + cw - zw;
            ToolTip tipp = new ToolTip { InitialDelay = 300 };
            LanvedorKnopf info = Knopf("", rechts, 10, zw, () => {
                seite = "hilfe";
                Aufbauen();
            });
            info.Glyphe = "\uE897";
            info.Grund = T.Panel;
            tipp.SetToolTip(info, Texte.Get("menu_info"));
            // A rebuild disposes the controls, and with them the tooltips made for them.
            info.Disposed += (a, b) => tipp.Dispose();
            LanvedorKnopf einstellungen = Knopf("", rechts - zw - 8, 10, zw, () => {
                // On a settings page the gear keeps the current page and only rebuilds.
                if (!InEinstellungen) { seite = "allgemein"; }
                Aufbauen();
            });
            einstellungen.Glyphe = "\uE713";
            einstellungen.Grund = T.Panel;
            tipp.SetToolTip(einstellungen, Texte.Get("menu_einstellungen"));

            // Settings pages show a title in the header; list pages show the add buttons.
            if (InEinstellungen)
            {
                Schrift(Texte.Get("menu_einstellungen"), x0, 15, 300, 28, T.Text, 13, FontStyle.Bold);
            }
            else
            {
                // Each tuple holds a text key, a glyph and the add action; the add actions use
                // Aktuell or Wurzel, so they fill whichever list the page shows.
                var knoepfe = new[]
                {
                    ("kp_programm", "\uECAA", (Action)(() => ProgrammWaehlen())),
                    ("kp_ordner", "\uE8B7", (Action)(() => OrdnerWaehlen())),
                    ("kp_ort", "\uEC4E", (Action)(() => LaufwerkWaehlen())),
                    ("kp_link", "\uE71B", (Action)(() => SchnellzugriffAnlegen())),
                    ("kp_stapel", "\uE8F1", (Action)(() => StapelAnlegen())),
                    ("kp_trenner", "\uE738", (Action)(() => TrennerAnlegen()))
                };
                // Space left of the two icon buttons; with cw = 902 that is 798 units.
                int knEnde = cw - 2 * zw - 24;
                // Text width in design units plus 48 for glyph and padding.
                int[] breite = knoepfe.Select(k =>
                    (int)(TextRenderer.MeasureText(Texte.Get(k.Item1), Font).Width / sk) + 48).ToArray();
                // Shrinks all buttons by one factor when they do not fit: widths summing to 900
                // against 798 - 40 = 758 give 0.842; it never enlarges.
                float faktor = Math.Min(1f, (float)(knEnde - 8 * (knoepfe.Length - 1)) / breite.Sum());
                int links = x0;
                for (int i = 0; i < knoepfe.Length; i++)
                {
                    int kw = (int)(breite[i] * faktor);
                    LanvedorKnopf k = Knopf(Texte.Get(knoepfe[i].Item1), links, 10, kw, knoepfe[i].Item3);
                    k.Glyphe = knoepfe[i].Item2;
                    k.Grund = T.Panel;
                    // The tooltip says where new entries go: the bar, or the left or right menu
                    // column.
                    tipp.SetToolTip(k, Texte.Get(seite == "menue" ? (menueSpalte == "rechts" ? "kp_tipp_rechts" : "kp_tipp_links") : "kp_tipp_leiste"));
                    if (knoepfe[i].Item1 == "kp_ort") { laufwerkKnopf = k; }
                    links += kw + 8;
                }
            }
        }

        // Das Hauptmenü unter dem Menüknopf links oben.
        private void HauptmenueZeigen(Control an)
        {
            // A new menu on each click; it is disposed after it closes.
            ContextMenuStrip m = new ContextMenuStrip { Renderer = new LanvedorMenue(T), ShowImageMargin = false, Font = Font };
            Action<string, Action> punkt = (text, a) => m.Items.Add(text, null, (x, y) => a());
            // Navigating means setting the page key and rebuilding.
            Action<string> hin = ziel => { seite = ziel; Aufbauen(); };
            punkt(Texte.Get("sb_leiste"), () => hin("symbole"));
            punkt(Texte.Get("mn_seite"), () => hin("menue"));
            m.Items.Add(new ToolStripSeparator());
            punkt(Texte.Get("menu_einstellungen"), () => hin("allgemein"));
            punkt(Texte.Get("lizenz"), () => hin("lizenz"));
            // Switches to the license page first so the search status appears where it is shown.
            punkt(Texte.Get("upd_suchen"), () => { hin("lizenz"); UpdateSuchen(); });
            m.Items.Add(new ToolStripSeparator());
            punkt(Texte.Get("menu_info"), () => hin("hilfe"));
            punkt(Texte.Get("wn_titel"), () => WasIstNeuZeigen());
            punkt(Texte.Get("st_ueber"), () => hin("lizenz"));   // „Über" ist derselbe Inhalt wie Lizenz
            punkt(Texte.Get("feedback"), () => Oeffnen("https://lanvedor.example/feedback/"));
            // BeginInvoke: nichts wegräumen, während die Klick-Abarbeitung noch darin steckt.
            m.Closed += (a, b) => BeginInvoke(new Action(() => m.Dispose()));
            // Opens just below the anchor button with a 4-unit gap.
            m.Show(an, new Point(0, an.Height + S(4)));
        }


        private void SeitenleisteBauen()
        {
            // Sidebar items start 70 units from the top, below the header.
            menueY = 70;
            if (InEinstellungen)
            {
                // The back item returns to the last list page.
                MenuePunkt(Texte.Get("sb_zurueck"), "\uE72B", menueY, 36, false, () => { seite = letzteListe; Aufbauen(); });
                menueY += 46;
                Ueberschrift(Texte.Get("menu_einstellungen"), 22, menueY, 200);
                menueY += 28;
                foreach (var (ziel, schild, glyphe) in new[]
                {
                    ("allgemein", "st_allgemein", "\uE713"),
                    ("leiste", "st_knopf_leiste", "\uE71D"),
                    ("aussehen", "seite_aussehen", "\uE790"),
                    ("lizenz", "lizenz_updates", "\uE8D7"),
                    ("hilfe", "menu_info", "\uE897")
                })
                {
                    // The license item is also highlighted for the "ueber" page, which shows the
                    // same content.
                    MenuePunkt(Texte.Get(schild), glyphe, menueY, 36, seite == ziel || (ziel == "lizenz" && seite == "ueber"), () => { seite = ziel; Aufbauen(); });
                    menueY += 40;
                }
            }
            else
            {
                foreach (var (ziel, schild, glyphe) in new[] { ("symbole", "sb_leiste", "\uE71D"), ("menue", "mn_seite", "\uE700") })
                {
                    MenuePunkt(Texte.Get(schild), glyphe, menueY, 36, seite == ziel, () => { seite = ziel; Aufbauen(); });
                    menueY += 40;
                }
            }
            // Version- und Webzeile stehen an der unteren Kante, oberhalb des Updatebands.
            int fuss = H - BH - 32;
            Schrift(Texte.Get("version", Program.Version), KL, fuss - 26, 202, 26, T.Text, 11, FontStyle.Bold);
            Schrift("lanvedor.example", KL, fuss, 202, 22, T.Text3, 9);
            fuss -= 26;
            menueUnten = fuss - 8;
        }

        // Das Fußband klappt nur auf, wenn etwas ansteht: eine fehlende Lizenz oder ein Update.
        private void BandBauen(Einstellungen e, Lizenz.Stand liz, bool bezahlt, string neueVersion, bool updBand)
        {
            // Nothing to show, so the band area stays empty.
            if (BH == 0) { return; }
            int y = H - BH;
            // Local factory for band buttons: 28 units high, 7 below the band top, so they sit
            // centred in the 42-unit band.
            Func<string, int, int, Action, bool, LanvedorKnopf> knopf = (text, kx, w, a, haupt) =>
            {
                LanvedorKnopf b = Knopf(text, kx, y + 7, w, a, haupt);
                b.Height = S(28);
                b.Font = Px(9.5f);
                b.Grund = T.Panel;
                return b;
            };
            int x = 16;
            if (!bezahlt)
            {
                // Der Lizenzstand links, daneben der Kaufen-Knopf.
                bool frei = liz.LeisteFrei;
                // Status text width measured in design units plus 8, capped at 330; the kaufen
                // button follows right after it.
                int melderw = Math.Min(330, (int)(TextRenderer.MeasureText(liz.Text, Px(9.5f)).Width / sk) + 8);
                Schrift(liz.Text, x, y + 11, melderw, 22,
                    frei ? T.Text2 : Color.FromArgb(217, 83, 79), 9.5f).AutoEllipsis = true;
                x += melderw + 8;
                knopf(Texte.Get("kaufen_kurz"), x, 150, TrayProgramm.Kaufen, false).Glyphe = "\uE7BF";
                x += 162;
            }
            if (!updBand) { return; }
            int wMin = 96;
            int wJetzt = 190;
            // Update buttons are placed from the right edge leftwards; at W = 1180 "later" starts
            // at 1068 and "now" at 1068 - 198 = 870.
            int bx = W - 16 - wMin;
            // Storing the offered version as dismissed hides the band until a different version
            // appears.
            knopf(Texte.Get("wn_spaeter"), bx, wMin, () => { e.UpdateAus = neueVersion; Speichern(); Aufbauen(); }, false);
            bx -= wJetzt + 8;
            knopf(Texte.Get("upd_jetzt"), bx, wJetzt, () => UpdateGewuenscht?.Invoke(), true).Glyphe = "\uE896";
            // Der Hinweis bekommt die Restbreite bis zu den Knöpfen.
            string hinweisZeile = BandText(DalnoNia.Update.Hinweis);
            // The notice takes the width between the left content and the buttons, at least 120,
            // and is cut with an ellipsis.
            Schrift(Texte.Get("upd_band", neueVersion) + (hinweisZeile == "" ? "" : "  ·  " + hinweisZeile),
                x, y + 11, Math.Max(120, bx - x - 10), 22, T.Text, 9.5f, FontStyle.Bold).AutoEllipsis = true;
        }

        // Die erste nicht leere Zeile aus dem Update-Hinweis, ohne Kopfzeilen (Version, Datum)
        // und ohne Aufzählungszeichen davor.
        internal static string BandText(string hinweis)
        {
            foreach (string v in (hinweis ?? "").Split('\n'))
            {
                string t = v.Trim().TrimStart('-', '\u2022').Trim();
                if (t != "" && !t.StartsWith("Version", StringComparison.OrdinalIgnoreCase)
                    && !t.StartsWith("Dat", StringComparison.OrdinalIgnoreCase)) { return t; }
            }
            return "";
        }



        // ---------- Inhalt in Karten ----------
        // Der Inhalt liegt in Kacheln, die etwas dunkler liegen als der Grund.
        private void KarteAuf(int x, int y, int w)
        {
            karten.Add(new Karte { X = x, Y = y, W = w });
        }

        /// <summary>
        /// In the sidebar a heading is an uppercase label with no card. To the right it opens a
        /// card, and the label is only as wide as its text plus 16, at most w.
        /// </summary>
        private Label Ueberschrift(string text, int x, int y, int w = 500)
        {
            if (x < SB)
            {
                return Schrift(text.ToUpperInvariant(), x, y, w, 22, T.Text3, 9.5f, FontStyle.Bold);
            }
            // Überschrift rechts der Seitenleiste: beginnt eine Karte.
            KarteAuf(x, y, w);
            FontStyle st = FontStyle.Bold;
            int w2 = Math.Min(w, (int)(TextRenderer.MeasureText(text, Px(10.5f, st)).Width / sk + 16));
            return Schrift(text, x, y, w2, 24, T.Text, 10.5f, st);
        }

        // Berechnet die Kartenflächen aus den Steuerelementen darin und legt deren Grund auf die Kartenfarbe.
        private List<Rectangle> KartenSchliessen(Color flaeche)
        {
            List<Rectangle> liste = new List<Rectangle>();
            Control[] alle = Controls.Cast<Control>().ToArray();
            foreach (Karte k in karten)
            {
                // Die Karte endet, wo die nächste darunter anfängt — sonst überdeckt sie deren Knöpfe.
                int endet = karten.Where(o => o != k && o.Y > k.Y && o.X < k.X + k.W && o.X + o.W > k.X)
                                  .Select(o => o.Y).DefaultIfEmpty(int.MaxValue).Min();
                int oben = endet == int.MaxValue ? int.MaxValue : S(endet - 14);
                // A card with no controls still covers its 24-unit heading and its given width.
                int unten = S(k.Y + 24), rechts = S(k.X + k.W);
                foreach (Control c in alle)
                {
                    if (c.Left < S(k.X) - 2 || c.Left >= S(k.X + k.W) || c.Top < S(k.Y) - 2 || c.Top >= oben) { continue; }
                    unten = Math.Max(unten, c.Bottom);
                    rechts = Math.Max(rechts, c.Right);
                    // Card controls get the card colour as background so their rounded corners
                    // blend with the card.
                    if (c is LanvedorKnopf g) { g.Grund = flaeche; }
                    else if (c is LanvedorAuswahl a) { a.Grund = flaeche; }
                    else if (c is LanvedorHaken h) { h.Grund = flaeche; }
                    else if (c is LanvedorUmschalter u) { u.Grund = flaeche; }
                    else if (c is DesignKacheln d) { d.Grund = flaeche; }
                }
                liste.Add(Rectangle.FromLTRB(S(k.X - 16), S(k.Y - 14), rechts + S(16), unten + S(16)));
            }
            return liste;
        }

        /// <summary>
        /// Segmented switch built like Auswahl: unknown values select the first segment, and
        /// changes are suppressed while baut is set.
        /// </summary>
        private LanvedorUmschalter Umschalter(int x, int y, int w, string[] werte, string[] texte, string aktuell, Action<string> setzen)
        {
            LanvedorUmschalter u = new LanvedorUmschalter
            {
                Left = S(x), Top = S(y), Width = S(w), Height = S(36), T = T,
                Werte = werte, Texte_ = texte, Index = Math.Max(0, Array.IndexOf(werte, aktuell)),
                Font = Font
            };
            u.Gewaehlt += v => { if (!baut) setzen(v); };
            Controls.Add(u);
            return u;
        }

        /// <summary>
        /// Sidebar item 10 units in from the left edge and SB - 20 = 210 wide; the active one is
        /// bold and marked through Aktiv.
        /// </summary>
        private LanvedorKnopf MenuePunkt(string text, string glyphe, int y, int h, bool aktiv, Action klick)
        {
            LanvedorKnopf b = new LanvedorKnopf
            {
                Text = text, Glyphe = glyphe, Menue = true, Aktiv = aktiv,
                Left = S(10), Top = S(y), Width = S(SB - 20), Height = S(h), T = T,
                Font = aktiv ? Px(10.5f, FontStyle.Bold) : Px(10.5f),
                Grund = T.Panel
            };
            b.Click += (a, e) => klick();
            Controls.Add(b);
            return b;
        }

        // Seitenüberschrift, darunter ein kurzer erklärender Satz. Rückgabe: erste Zeile des Inhalts.
        private int Seitenkopf(string titel, string unter)
        {
            // Die Seitenüberschrift steht frei auf dem Grund, ohne Karte.
            Schrift(titel, x0, 72, cw, 34, T.Text, 15, FontStyle.Bold);
            if (unter != "") { Schrift(unter, x0, 106, cw, 22, T.Text2, 10); }
            return KH + (unter != "" ? 82 : 60) + 14;
        }

        // ---------- Seite Symbole ----------
        private void SeiteSymbole(Einstellungen e)
        {
            HinzufuegenKnoepfe();

            // The preview's height comes from the settings, so the list below moves with it.
            int ky = Seitenkopf(Texte.Get("eintraege"), Texte.Get("ort_leiste"));

            // Vorschau oben, darunter die Inhaltsliste.
            int vorH = Vorschau.Hoehe(e);
            Ueberschrift(Texte.Get("vorschau"), ix, ky, iw);
            vorschau = new Vorschau { E = e, T = T, Skala = sk, Left = S(ix), Top = S(ky + 32), Width = S(iw), Height = S(vorH) };
            Controls.Add(vorschau);

            // The list card starts 82 units below the preview's bottom (32 + 16 + KL + 14 in total
            // beyond the preview height).
            int uy = ky + 32 + vorH + 16 + KL + 14;
            Ueberschrift(Texte.Get("sb_inhalt_leiste"), ix, uy, iw);
            // The buttons are kept right of ix + 300 so they do not cover the card heading.
            ListeBauen(uy - 4, ix, iw, ix + 300);
        }

        // Die Hinzufügen-Knöpfe stehen in der Kopfzeile.
        private void HinzufuegenKnoepfe() { }


        private void ListeBauen(int ky) { ListeBauen(ky, x0, cw, x0); }
        /// <summary>
        /// Builds the action button row at ky, anchored to the right edge of the area lx0..lx0+lw
        /// but never left of knopfStart, and the owner-drawn entry list 42 units below it.
        /// </summary>
        private void ListeBauen(int ky, int lx0, int lw, int knopfStart)
        {
            // Zeile mit Aktionsknöpfen (rechts verankert)
            ToolTip knopfTipp = new ToolTip { InitialDelay = 300 };
            bool aufMenue = seite == "menue";
            // Im Menü stehen die Einträge untereinander (Pfeile hoch/runter), in der Leiste nebeneinander.
            var knoepfe = new[]
            {
                ("symbol", "\uE91B", (Action)(() => SymbolWaehlen()), "symbol_tipp"),
                ("umbenennen", "\uE8AC", (Action)(() => Umbenennen()), ""),
                ("", aufMenue ? "\uE74A" : "\uE72B", (Action)(() => Verschieben(-1)), aufMenue ? "mn_hoch" : "hoch"),
                ("", aufMenue ? "\uE74B" : "\uE72A", (Action)(() => Verschieben(+1)), aufMenue ? "mn_runter" : "runter"),
                ("", "\uE74D", (Action)(() => Entfernen()), "entfernen")
            };
            // Textknöpfe wachsen mit der Sprache, die Glyphknöpfe bleiben quadratisch.
            int[] breite = knoepfe.Select(k => k.Item1 == "" ? 40 :
                (int)(TextRenderer.MeasureText(Texte.Get(k.Item1), Font).Width / sk) + 52).ToArray();
            // Example: text buttons of 110 and 120 plus three 40-unit icon buttons and four 8-unit
            // gaps give 382 units.
            int gesamtBreite = breite.Sum() + 8 * (knoepfe.Length - 1);
            int bx = Math.Max(knopfStart, lx0 + lw - gesamtBreite);
            // Reicht der Platz nicht, werden die Knöpfe gleichmäßig verkleinert.
            float faktor = Math.Min(1f, (float)(lx0 + lw - knopfStart) / gesamtBreite);
            for (int i = 0; i < knoepfe.Length; i++)
            {
                int kw = (int)(breite[i] * faktor);
                LanvedorKnopf k = Knopf(knoepfe[i].Item1 == "" ? "" : Texte.Get(knoepfe[i].Item1), bx, ky, kw, knoepfe[i].Item3);
                k.Glyphe = knoepfe[i].Item2;
                k.Height = S(32);
                if (i == 2) { k.Drei3 = "hoch"; }
                else if (i == 3) { k.Drei3 = "runter"; }
                if (knoepfe[i].Item4 != "") { knopfTipp.SetToolTip(k, Texte.Get(knoepfe[i].Item4)); }
                bx += kw + 8;
            }

            int lx = lx0, lw2 = lw;
            // The list fills from below the buttons down to 16 units above Unten.
            int ly = ky + 42;
            // Die Liste ist selbst gezeichnet: Symbol links, daneben der Name in fetter Schrift,
            // darunter das Ziel.
            liste = new ListBox
            {
                Left = S(lx), Top = S(ly), Width = S(lw2),
                Height = S(Unten - 16 - ly),
                BorderStyle = BorderStyle.None,
                BackColor = T.Panel, ForeColor = T.Text,
                DrawMode = DrawMode.OwnerDrawFixed, ItemHeight = S(44),
                IntegralHeight = false,
                Font = Font, AllowDrop = true
            };
            // Die Liste einzeln in den Licht-/Dunkelmodus legen, sonst bleibt die Bildlaufleiste hell.
            liste.HandleCreated += (a, b) => Native.ThemaSetzen(liste.Handle, T.Dunkel ? "DarkMode_Explorer" : "Explorer");
            liste.DrawItem += ZeileMalen;
            liste.DragEnter += ZiehenRein;
            liste.DragOver += ZiehenUeber;
            // Leaving the list clears the drop highlight.
            liste.DragLeave += (a, b) => { ziehZiel = -1; liste.Invalidate(); };
            liste.DragDrop += Abgelegt;
            liste.MouseDoubleClick += (a, b) => Doppelklick();
            liste.MouseDown += ListeMausRunter;
            liste.MouseMove += ListeZiehen;
            // Repaints on selection change because the selection gradient is drawn in ZeileMalen.
            liste.SelectedIndexChanged += (a, b) => liste.Invalidate();
            ToolTip listenTipp = new ToolTip { InitialDelay = 800 };
            listenTipp.SetToolTip(liste, Texte.Get("ziehen_hinweis"));
            // Both tooltips live exactly as long as the list.
            liste.Disposed += (a, b) => { knopfTipp.Dispose(); listenTipp.Dispose(); };
            Controls.Add(liste);

            // The new list has no selection yet, so Gewaehlt is null here and the first row is
            // selected; callers that need a given row call ListeFuellen again afterwards, as
            // AktionAusLeiste does.
            ListeFuellen(Gewaehlt);
        }

        // ---------- Seite Menü ----------
        private void SeiteMenue(Einstellungen e)
        {
            HinzufuegenKnoepfe();
            int ky = Seitenkopf(Texte.Get("mn_seite"), Texte.Get("mn_hinweis"));

            // Statuszeile und Knopf rechts im Seitenkopf: zeigt, ob das Menü angeheftet ist.
            bool an = Anheften.Angeheftet;
            int w = 250;
            Schrift(Texte.Get(an ? "mn_status_ja" : "mn_status_nein"), x0 + cw - w - 260, 78, 250, 24,
                an ? Color.FromArgb(63, 174, 98) : T.Text2, 10f).TextAlign = ContentAlignment.MiddleRight;
            Knopf(Texte.Get(an ? "mn_knopf_neu" : "mn_knopf"), x0 + cw - w, 72, w, () => MenueAnheften(), !an).Glyphe = "\uE718";

            // Vorschau rechts über die ganze Höhe.
            int vorW = Math.Min(320, cw * 30 / 100);
            int vx = x0 + cw - vorW;
            int spalten = cw - vorW - KL;   // Breite links neben der Vorschau

            int vy = ky;
            Ueberschrift(Texte.Get("vorschau"), vx + 16, vy, vorW - 32);
            menueVorschau = new MenueVorschau { E = e, T = T, Skala = sk, Left = S(vx + 16), Top = S(vy + 32), Width = S(vorW - 32), Height = S(Unten - 16 - (vy + 32)) };
            ToolTip vorschauTipp = new ToolTip();
            vorschauTipp.SetToolTip(menueVorschau, Texte.Get("mn_vorschau_tipp"));
            menueVorschau.Disposed += (a, b) => vorschauTipp.Dispose();
            Controls.Add(menueVorschau);

            // Drei Spalten: linke Menüspalte, rechte Menüspalte, Ganzes.
            int sOut = (spalten - 40) / 3;
            int sb = sOut - 32;
            Func<int, int> spalteX = i => x0 + KP + i * (sOut + KL);

            // Allowed values; a stored value outside these lists shows the fallback (24 px, 100 %,
            // 4 columns) until the user picks one.
            int[] px = { 16, 20, 24, 28, 32, 40, 48, 56, 64 };
            int[] pt = { 85, 100, 115, 130, 150 };
            int[] spaltenZahlen = { 1, 2, 3, 4, 5, 6, 8 };

            int y = ky;
            int unten = ky;

            // ---- Spalten ----
            for (int i = 0; i < 2; i++)
            {
                bool links = i == 0;
                int x = spalteX(links ? 0 : 1);
                y = ky;
                Ueberschrift(Texte.Get(links ? "mn_spalte_links" : "mn_spalte_rechts"), x, y, sb);
                y += 32;
                // Reihenfolge: Art, Symbolgröße, Textgröße, Spalten.
                string art = links ? einst().MenueLinksArt : einst().MenueRechtsArt;
                // Changing the kind rebuilds the page, because the columns row exists only for
                // tiles.
                y = FeldZeile(x, y, sb, Texte.Get("mn_art"), new[] { "liste", "kacheln" }, new[] { Texte.Get("mn_art_liste"), Texte.Get("mn_art_kacheln") }, art, v => {
                    if (links) e.MenueLinksArt = v; else e.MenueRechtsArt = v;
                    Speichern(); menueVorschau?.Neu(); Aufbauen();   // die Spalten-Zeile hängt von der Art ab
                });
                int px2 = links ? einst().MenueLinksPx : einst().MenueRechtsPx;
                int pt2 = links ? einst().MenueLinksText : einst().MenueRechtsText;
                int sp = links ? einst().MenueLinksZeile : einst().MenueRechtsZeile;
                // int.Parse only sees strings made from these arrays, so it cannot fail here.
                y = FeldZeile(x, y, sb, Texte.Get("mn_symbolgroesse"), px.Select(v => v.ToString()).ToArray(), px.Select(v => v.ToString() + " px").ToArray(), (px.Contains(px2) ? px2 : 24).ToString(), v => { if (links) e.MenueLinksPx = int.Parse(v); else e.MenueRechtsPx = int.Parse(v); Speichern(); menueVorschau?.Neu(); });
                y = FeldZeile(x, y, sb, Texte.Get("mn_textgroesse"), pt.Select(v => v.ToString()).ToArray(), pt.Select(v => v.ToString() + " %").ToArray(), (pt.Contains(pt2) ? pt2 : 100).ToString(), v => { if (links) e.MenueLinksText = int.Parse(v); else e.MenueRechtsText = int.Parse(v); Speichern(); menueVorschau?.Neu(); });
                // Spalten gibt es nur bei Kacheln.
                if (art == "kacheln")
                {
                    y = FeldZeile(x, y, sb, Texte.Get("mn_spalten"), spaltenZahlen.Select(v => v.ToString()).ToArray(), spaltenZahlen.Select(v => v.ToString()).ToArray(), (spaltenZahlen.Contains(sp) ? sp : 4).ToString(), v => { if (links) e.MenueLinksZeile = int.Parse(v); else e.MenueRechtsZeile = int.Parse(v); Speichern(); menueVorschau?.Neu(); });
                }
                unten = Math.Max(unten, y);
            }
            // ---- Ganzes ----
            int gx = spalteX(2);
            y = ky;
            Ueberschrift(Texte.Get("mn_ganzes"), gx, y, sb);
            y += 32;
            // Effect, speed and design changes replay the preview animation; layout changes
            // rebuild it with Neu.
            y = FeldZeile(gx, y, sb, Texte.Get("mn_effekt"), new[] { "aufrollen", "pixel", "kristall", "gleiten", "zufall", "aus" }, new[] { Texte.Get("mn_fx_aufrollen"), Texte.Get("mn_fx_pixel"), Texte.Get("mn_fx_kristall"), Texte.Get("mn_fx_gleiten"), Texte.Get("mn_fx_zufall"), Texte.Get("mn_fx_aus") }, e.MenueEffekt, v => { e.MenueEffekt = v; Speichern(); menueVorschau?.Abspielen(); });
            y = FeldZeile(gx, y, sb, Texte.Get("mn_tempo"), new[] { "schnell", "mittel", "langsam" }, new[] { Texte.Get("tempo_schnell"), Texte.Get("tempo_mittel"), Texte.Get("tempo_langsam") }, e.MenueTempo, v => { e.MenueTempo = v; Speichern(); menueVorschau?.Abspielen(); });
            // The first design option "programm" is followed by every theme's key, with names
            // shown in English or German according to the current language.
            y = FeldZeile(gx, y, sb, Texte.Get("mn_design"), new[] { "programm" }.Concat(Thema.Designs.Select(d => d.key)).ToArray(), new[] { Texte.Get("mn_design_programm") }.Concat(Thema.Designs.Select(d => Texte.Englisch ? d.en : d.de)).ToArray(), e.MenueDesign, v => { e.MenueDesign = v; Speichern(); menueVorschau?.Abspielen(); });
            // Any stored value other than "unter" is shown as "neben".
            y = FeldZeile(gx, y, sb, Texte.Get("mn_lage"), new[] { "neben", "unter" }, new[] { Texte.Get("mn_lage_neben"), Texte.Get("mn_lage_unter") }, e.MenueLage == "unter" ? "unter" : "neben", v => { e.MenueLage = v; Speichern(); menueVorschau?.Neu(); });
            int[] verz = { 0, 80, 150, 300, 500 };
            y = FeldZeile(gx, y, sb, Texte.Get("mn_verz"), verz.Select(v => v.ToString()).ToArray(), verz.Select(v => v.ToString() + " ms").ToArray(), (verz.Contains(e.MenueVerzoegerung) ? e.MenueVerzoegerung : 150).ToString(), v => { e.MenueVerzoegerung = int.Parse(v); Speichern(); });
            y = HakenZeile(gx, y, sb, Texte.Get("mn_namen"), e.MenueNamen, v => { e.MenueNamen = v; Speichern(); menueVorschau?.Neu(); });

            unten = Math.Max(unten, y);
            // The entry list card starts NAECHSTE below the taller of the three columns.
            int sy = unten + NAECHSTE;

            // ---- Eintragsliste der gewählten Menüspalte ----
            int lx0 = x0 + 16;
            int lw = spalten - 32;
            KarteAuf(lx0, sy, lw);
            // Umschalter links/rechts oben in der Karte, die Aktionsknöpfe rechts daneben.
            foreach (var (ziel, schild) in new[] { ("links", "mn_spalte_links"), ("rechts", "mn_spalte_rechts") })
            {
                // Two tabs for the columns; the active one is drawn as the main button and
                // clicking one switches the list that Wurzel returns.
                Knopf(Texte.Get(schild), ziel == "links" ? lx0 : lx0 + 130 + 6, sy, 130,
                    () => { menueReiter = menueSpalte = ziel; Aufbauen(); }, menueSpalte == ziel).Height = S(32);
            }
            // The action buttons start to the right of both tabs and a gap.
            ListeBauen(sy, lx0, lw, lx0 + 2 * 130 + KL);
        }

        // ---------- Zeilen-Helfer ----------
        private int FeldZeile(int x, int y, int w, string titel, string[] werte, string[] texte, string aktuell, Action<string> setzen)
        {
            // Feldbeschriftung und Bedienelement nebeneinander (42/58).
            int linkeBreite = w * 42 / 100;
            Schrift(titel, x, y + 6, linkeBreite - 4, 22, T.Text2, 9.5f).AutoEllipsis = true;
            LanvedorAuswahl a = Auswahl(x + linkeBreite, y, w - linkeBreite, werte, texte, aktuell, setzen);
            a.Height = S(32);
            a.Width = S(w - linkeBreite);
            return y + 38;
        }

        // Legt den Menüknopf an und zeigt das Fenster zum Anheften.
        private void MenueAnheften()
        {
            // If the menu cannot be created, only a warning is shown.
            if (!Anheften.Anlegen())
            {
                LanvedorMeldung.Show(this, Texte.Get("mn_fehler"), "DalnoNia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The pin window refreshes this page when it reports back, but only if the menu page
            // is still the one shown.
            AnheftenFenster a = new AnheftenFenster(T, sk, () => { if (seite == "menue") { BeginInvoke(new Action(Aufbauen)); } });
            a.Show(this);
        }

        // Testweg: auf eine Menüspalte schalten
        internal void ProbeSpalte(string s) { menueReiter = menueSpalte = s; seite = "menue"; Aufbauen(); }

        // Bietet an, das Menü anzuheften.
        public void MenueAngebot()
        {
            // Only a Yes answer starts the pinning.
            if (LanvedorMeldung.Show(this, Texte.Get("mn_angebot"), "DalnoNia",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                MenueAnheften();
            }
        }

        /// <summary>
        /// Editable multi-line list: entries are split on comma, semicolon and line breaks, trimmed
        /// and empties dropped, so "a.exe; b.exe" plus a new line "c.exe" stores three items. Every
        /// text change saves.
        /// </summary>
        private TextBox Liste(int x, int y, int w, int h, List<string> werte, Action<List<string>> setzen)
        {
            TextBox tb = new TextBox
            {
                Left = S(x), Top = S(y), Width = S(w), Height = S(h),
                Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true,
                Text = string.Join("\r\n", werte),
                BackColor = T.Inset, ForeColor = T.Text, BorderStyle = BorderStyle.FixedSingle,
                Font = Font
            };
            tb.HandleCreated += (a, b) => Native.ThemaSetzen(tb.Handle, T.Dunkel ? "DarkMode_Explorer" : "Explorer");
            tb.TextChanged += (a, b) =>
            {
                if (!baut)
                {
                    setzen(tb.Text.Split(new[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(v => v.Trim()).Where(v => v != "").ToList());
                    Speichern();
                }
            };
            Controls.Add(tb);
            return tb;
        }
        // ---------- Hilfsbausteine ----------

        // Drei Spalten mit gleichem Raster, Innenrand 16, dazwischen der Abstand KL.
        private int SpaltenAussen { get { return (cw - 40) / 3; } }
        private int SpaltenBreite { get { return SpaltenAussen - 32; } }
        private int Spalte(int i) { return x0 + 16 + i * (SpaltenAussen + KL); }

        /// <summary>
        /// Title label plus control below it; returns y + 74. With knopf set, the control is
        /// narrowed by rest and a button of width rest - 8 is placed to its right.
        /// </summary>
        private int Feld(int x, int y, int w, string titel, string[] werte, string[] texte, string aktuell, Action<string> setzen,
            int rest = 0, string knopf = null, Action knopfKlick = null)
        {
            Schrift(titel, x, y, w, 24, T.Text2, 10).AutoEllipsis = true;
            int fw = w - rest;
            // Zwei oder drei kurze Stufen liegen als Umschalter nebeneinander, sonst eine Auswahl.
            bool kurz = werte.Length >= 2 && werte.Length <= 3 &&
                texte.All(t => TextRenderer.MeasureText(t ?? "", Font).Width / sk + 24f < (float)fw / werte.Length);
            if (knopf == null && kurz)
            {
                Umschalter(x, y + 26, fw, werte, texte, aktuell, setzen);
            }
            else
            {
                Auswahl(x, y + 26, fw, werte, texte, aktuell, setzen);
            }
            if (knopf != null) { Knopf(knopf, x + w - rest + 8, y + 26, rest - 8, knopfKlick); }
            return y + 74;
        }

        private int HakenZeile(int x, int y, int w, string text, bool wert, Action<bool> setzen)
        {
            // Längere Haken-Beschriftungen brechen um und brauchen mehr Höhe.
            bool lang = TextRenderer.MeasureText(text, Font).Width > S(w - 34);
            LanvedorHaken h = Haken(text, x, y, w, wert, setzen);
            if (lang) { h.Height = S(50); }
            return y + (lang ? 56 : 36);
        }

        // ---------- Allgemein ----------
        private void SeiteAllgemein(Einstellungen e)
        {
            int ky = Seitenkopf(Texte.Get("st_allgemein"), "");

            // Spalten: Design | Sprache und Schriftgröße | Start
            int sb = SpaltenBreite;
            int x1 = Spalte(0), x2 = Spalte(1), x3 = Spalte(2);
            int y;

            y = ky;
            Ueberschrift(Texte.Get("design"), x1, y, sb);
            y += 32;
            // Designkacheln: Vorschau aus der Farbliste jedes Designs.
            DesignKacheln kacheln = new DesignKacheln
            {
                Left = S(x1), Top = S(y), Width = S(sb),
                Height = S(DesignKacheln.Hoehe(Thema.Designs.Length)),
                T = T, Aktuell = e.Design ?? "system", Skala = sk, Font = Px(8.5f)
            };
            // Choosing a design saves at once and queues the rebuild, so the tiles that raised the
            // event are disposed only after their handler returns.
            kacheln.Gewaehlt += v =>
            {
                if (baut) { return; }
                e.Design = v;
                Speichern();
                BeginInvoke(new Action(Aufbauen));
            };
            Controls.Add(kacheln);

            y = ky;
            Ueberschrift(Texte.Get("sprache"), x2, y, sb);
            y += 32;
            // "system" follows the system language; the rebuild applies the new texts.
            Umschalter(x2, y, sb,
                new[] { "system", "de", "en" },
                new[] { Texte.Get("sprache_auto"), "Deutsch", "English" },
                e.Sprache ?? "system",
                v => {
                    e.Sprache = v;
                    Speichern();
                    BeginInvoke(new Action(Aufbauen));
                });
            y += 86;

            Ueberschrift(Texte.Get("textgroesse"), x2, y, sb);
            y += 32;
            // Text size feeds into Normalskala, so a change alters the scale of the whole window
            // after the rebuild.
            int[] prozente = { 85, 100, 115, 130, 150, 175 };
            Auswahl(x2, y, sb,
                prozente.Select(v => v.ToString()).ToArray(),
                prozente.Select(v => v + " %").ToArray(),
                (prozente.Contains(e.Textgroesse) ? e.Textgroesse : 100).ToString(),
                v => { e.Textgroesse = int.Parse(v); Speichern(); BeginInvoke(new Action(Aufbauen)); });

            // Dritte Spalte: Start
            y = ky;
            Ueberschrift(Texte.Get("st_start"), x3, y, sb);
            y += 32;
            // Autostart is read from and written to its own setter, not to the settings object.
            y = HakenZeile(x3, y, sb, Texte.Get("autostart"), Autostart.An, v => Autostart.An = v);
            // The checkbox shows whether the Send To entry exists, and toggling updates both the
            // setting and the entry.
            y = HakenZeile(x3, y, sb, Texte.Get("senden_an"), SendenAn.Vorhanden, v => { e.SendenAn = v; SendenAn.Setzen(v); Speichern(); });
            y = HakenZeile(x3, y, sb, Texte.Get("fenster_beim_start"), e.FensterBeimStart, v => { e.FensterBeimStart = v; Speichern(); });
        }

        // ---------- Knopfleiste ----------
        private void SeiteLeiste(Einstellungen e)
        {
            int ky = Seitenkopf(Texte.Get("st_knopf_leiste"), "");

            int sb = SpaltenBreite;
            int x1 = Spalte(0), x2 = Spalte(1), x3 = Spalte(2);
            int y;

            // Erste Spalte: Ort der Leiste
            y = ky;
            ToolTip tipp = new ToolTip { InitialDelay = 300 };
            Ueberschrift(Texte.Get("gr_dock_ort"), x1, y, sb);
            y += 32;
            y = HakenZeile(x1, y, sb, Texte.Get("dock_an"), e.DockAn, v => { e.DockAn = v; Speichern(); });
            // Each edge is a pair of value and display text.
            var kanten = DockFenster.DockKanten();
            y = Feld(x1, y, sb, Texte.Get("dock_kante"), kanten.Select(k => k.Item1).ToArray(), kanten.Select(k => k.Item2).ToArray(), e.DockKante ?? "oben",
                v => { e.DockKante = v; Speichern(); BeginInvoke(new Action(Aufbauen)); });
            // The desktop edge has no position choice, only an explanatory text.
            if (e.DockKante == "desktop")
            {
                Schrift(Texte.Get("desktop_tipp"), x1, y, sb, 44, T.Text2, 9.5f);
                y += 50;
            }
            else
            {
                y = Feld(x1, y, sb, Texte.Get("dock_lage"), new[] { "anfang", "mitte", "ende" }, new[] { Texte.Get("lage_anfang"), Texte.Get("lage_mitte"), Texte.Get("lage_ende") }, e.DockLage ?? "mitte", v => { e.DockLage = v; Speichern(); });
            }
            Screen[] schirme = Screen.AllScreens;
            // Monitor choice appears only with more than one screen; the empty value stands for
            // the primary screen, and the others are listed as number and resolution, such as "2:
            // 1920 × 1080".
            if (schirme.Length > 1)
            {
                y = Feld(x1, y, sb, Texte.Get("dock_bildschirm"), new[] { "" }.Concat(schirme.Select(s => s.DeviceName)).ToArray(), new[] { Texte.Get("bildschirm_haupt") }.Concat(
                    schirme.Select((s, i) => (i + 1) + ": " + s.Bounds.Width + " × " + s.Bounds.Height)).ToArray(), (e.DockBildschirm ?? ""), v => { e.DockBildschirm = v; Speichern(); });
            }
            // Abstand zum Rand nur an einer freien Bildschirmkante.
            int[] abstaende = { 0, 2, 4, 8, 16, 32 };
            // Distance from the screen edge is offered for a free screen edge only.
            if (e.DockKante != "taskleiste" && e.DockKante != "desktop")
            {
                Feld(x1, y, sb, Texte.Get("dock_abstand"), abstaende.Select(v => v.ToString()).ToArray(),
                    abstaende.Select(v => v + " px").ToArray(), (abstaende.Contains(e.DockAbstand) ? e.DockAbstand : 4).ToString(),
                    v => { e.DockAbstand = int.Parse(v); Speichern(); });
            }

            // Zweite Spalte: Verhalten der Leiste
            y = ky;
            Ueberschrift(Texte.Get("gr_dock_verhalten"), x2, y, sb);
            y += 32;
            // Taskbar and desktop placement are not free edges; several of the rows below depend
            // on this.
            bool freieKante = e.DockKante != "taskleiste" && e.DockKante != "desktop";
            if (freieKante)
            {
                // Rebuilds because the delay rows and the reserve checkbox depend on this mode.
                y = Feld(x2, y, sb, Texte.Get("dock_anzeige"), new[] { "auto", "fest" }, new[] { Texte.Get("anzeige_auto"), Texte.Get("anzeige_fest") }, e.DockAnzeige ?? "auto",
                    v => { e.DockAnzeige = v; Speichern(); BeginInvoke(new Action(Aufbauen)); });   // Zeilen danach ein/aus
            }
            if (e.DockKante != "desktop")
            {
                y = Feld(x2, y, sb, Texte.Get("dock_ebene"), new[] { "vorn", "hinten" }, new[] { Texte.Get("ebene_vorn"), Texte.Get("ebene_hinten") }, e.DockEbene ?? "vorn", v => { e.DockEbene = v; Speichern(); });
            }

            // Show and hide delays only matter when the bar appears automatically.
            if (freieKante && e.DockAnzeige != "fest")
            {
                int[] verz = { 0, 100, 200, 400, 700 };
                y = Feld(x2, y, sb, Texte.Get("dock_verz"), verz.Select(v => v.ToString()).ToArray(), verz.Select(v => v + " ms").ToArray(), (verz.Contains(e.DockVerzoegerung) ? e.DockVerzoegerung : 200).ToString(),
                    v => { e.DockVerzoegerung = int.Parse(v); Speichern(); });
                int[] weg = { 0, 250, 500, 1000, 2000 };
                y = Feld(x2, y, sb, Texte.Get("dock_weg"), weg.Select(v => v.ToString()).ToArray(), weg.Select(v => v + " ms").ToArray(), (weg.Contains(e.DockWegZeit) ? e.DockWegZeit : 500).ToString(),
                    v => { e.DockWegZeit = int.Parse(v); Speichern(); });
            }
            // Reserving screen space is offered only for a permanently shown bar on a free edge.
            if (freieKante && e.DockAnzeige == "fest")
            {
                LanvedorHaken frei = Haken(Texte.Get("dock_reservieren"), x2, y, sb, e.DockReservieren, v => { e.DockReservieren = v; Speichern(); });
                tipp.SetToolTip(frei, Texte.Get("dock_reservieren_tipp"));
                frei.Disposed += (a, b) => tipp.Dispose();
                y += 36;
            }
            y = HakenZeile(x2, y, sb, Texte.Get("dock_vollbild"), e.DockVollbild, v => { e.DockVollbild = v; Speichern(); });
            y = HakenZeile(x2, y, sb, Texte.Get("laufend_holen"), e.LaufendHolen, v => { e.LaufendHolen = v; Speichern(); });
            y = HakenZeile(x2, y, sb, Texte.Get("laufende_zeigen"), e.LaufendeZeigen, v => { e.LaufendeZeigen = v; Speichern(); });

            // Dritte Spalte: Stapel und Namen
            y = ky;
            Ueberschrift(Texte.Get("gr_stapel"), x3, y, sb);
            y += 32;
            y = HakenZeile(x3, y, sb, Texte.Get("stapel_hover"), e.StapelHover, v => { e.StapelHover = v; Speichern(); });
            int[] sv = { 0, 150, 300, 500, 800 };
            y = Feld(x3, y, sb, Texte.Get("stapel_verz"), sv.Select(v => v.ToString()).ToArray(), sv.Select(v => v + " ms").ToArray(), (sv.Contains(e.StapelVerzoegerung) ? e.StapelVerzoegerung : 300).ToString(), v => { e.StapelVerzoegerung = int.Parse(v); Speichern(); });
            y = HakenZeile(x3, y, sb, Texte.Get("gesperrt"), e.Gesperrt, v => { e.Gesperrt = v; Speichern(); });
            y = HakenZeile(x3, y, sb, Texte.Get("kurztaste"), e.Kurztaste, v => { e.Kurztaste = v; Speichern(); });
            y += 36;
            Ueberschrift(Texte.Get("gr_namen"), x3, y, sb);
            y += 32;
            y = HakenZeile(x3, y, sb, Texte.Get("beschriftung"), e.Beschriftung, v => { e.Beschriftung = v; Speichern(); });
            // Size dropdown and colour button share one row, each half of the column minus a
            // 12-unit gap.
            int bh = (sb - 12) / 2;
            int[] nsw = { 80, 90, 100, 115, 130, 150 };
            Feld(x3, y, bh, Texte.Get("namen_groesse"), nsw.Select(v => v.ToString()).ToArray(), nsw.Select(v => v + " %").ToArray(), (nsw.Contains(e.NamenGroesse) ? e.NamenGroesse : 100).ToString(), v => { e.NamenGroesse = int.Parse(v); Speichern(); BeginInvoke(new Action(Aufbauen)); });
            // Namenfarbe rechts neben der Größe
            Schrift(Texte.Get("namen_farbe"), x3 + bh + 12, y, bh, 24, T.Text2, 10);
            Knopf(string.IsNullOrWhiteSpace(e.NamenFarbe) ? Texte.Get("farbe_design") : e.NamenFarbe.ToUpperInvariant(), x3 + bh + 12, y + 26, bh,
                  () => { string f = FarbeWaehlen(e.NamenFarbe, Texte.Get("namen_farbe_titel")); if (f != null) { e.NamenFarbe = f; Speichern(); } Aufbauen(); }).Drei3 = "palette";
            y += 74;

            y = HakenZeile(x3, y, sb, Texte.Get("namen_schatten"), e.NamenSchatten, v => { e.NamenSchatten = v; Speichern(); });
            HakenZeile(x3, y, sb, Texte.Get("namen_feld"), e.NamenFeld, v => { e.NamenFeld = v; Speichern(); });
        }

        // ---------- Programme ----------
        private void SeiteProgramme(Einstellungen e)
        {
            int ky = Seitenkopf(Texte.Get("gr_programme"), "");

            // Ausnahmen und erlaubte Programme, je eine Karte, nebeneinander.
            int breite = (cw - KL) / 2;
            int lbreite = breite - 32;
            int x1 = x0 + 16, x2 = x0 + breite + KL + 16;
            // The text boxes fill down to the content bottom but stay at least 120 units high.
            int h = Math.Max(120, Unten - 16 - (ky + 32 + 46));
            Ueberschrift(Texte.Get("gr_ausnahmen"), x1, ky, lbreite);
            Schrift(Texte.Get("ausnahmen_kurz"), x1, ky + 28, lbreite, 44, T.Text2, 9.5f, FontStyle.Regular);
            Liste(x1, ky + 32 + 46, lbreite, h, e.Ausnahmen, l => e.Ausnahmen = l);
            Ueberschrift(Texte.Get("gr_erlaubt"), x2, ky, lbreite);
            Schrift(Texte.Get("erlaubt_kurz"), x2, ky + 28, lbreite, 44, T.Text2, 9.5f, FontStyle.Regular);
            Liste(x2, ky + 32 + 46, lbreite, h, e.Erlaubt, l => e.Erlaubt = l);
        }

        // ---------- Lizenzseite („Über" und Lizenz zusammengelegt) ----------

        private void SeiteLizenz(Lizenz.Stand liz, bool bezahlt)
        {
            int ky = Seitenkopf(Texte.Get("lizenz_updates"), "");

            int sb = SpaltenBreite;
            int x1 = Spalte(0), x2 = Spalte(1), x3 = Spalte(2);
            // License in the first column, updates in the second, about and news in the third.
            LizenzBlock(x1, ky, sb, liz, bezahlt);

            // Neben der Lizenz die Updates.
            int uy = ky;
            Ueberschrift(Texte.Get("upd_titel"), x2, uy, sb);
            uy += 32;
            Schrift(Texte.Get("upd_installiert"), x2, uy, sb / 2, 24, T.Text2, 10);
            Schrift(Program.Version, x2 + sb / 2, uy, sb / 2, 24, T.Text, 10, FontStyle.Bold);
            uy += 28;
            Schrift(Texte.Get("upd_server"), x2, uy, sb / 2, 24, T.Text2, 10);
            // Server version is empty until a check has reached the server.
            Schrift(DalnoNia.Update.ServerVersion == "" ? "–" : DalnoNia.Update.ServerVersion, x2 + sb / 2, uy, sb / 2, 24, T.Text, 10);
            uy += 34;
            // The search button is drawn as the main button only while no newer version is known.
            Knopf(Texte.Get("upd_suchen"), x2, uy, sb, () => UpdateSuchen(), DalnoNia.Update.NeueVersion == "").Glyphe = "\uE72C";
            uy += 44;
            // The install button needs both a known newer version and the update hook.
            if (DalnoNia.Update.NeueVersion != "" && UpdateGewuenscht != null)
            {
                Knopf(Texte.Get("upd_jetzt"), x2, uy, sb, () => UpdateGewuenscht?.Invoke(), true).Glyphe = "\uE896";
                uy += 44;
            }
            if (updateStand != "") { Schrift(updateStand, x2, uy, sb, 48, T.Text2, 10); }

            // Über die Software
            uy = ky;
            Ueberschrift(Texte.Get("st_ueber"), x3, uy, sb);
            uy += 32;
            PictureBox pb = new PictureBox { Left = S(x3), Top = S(uy), Width = S(56), Height = S(56), SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Transparent, Image = Programmsymbol.Bild(S(56)) };
            Controls.Add(pb);
            Schrift("DalnoNia", x3 + 68, uy + 4, sb - 68, 26, T.Text, 12, FontStyle.Bold);
            Schrift(Texte.Get("version", Program.Version) + "  ·  © 2026 LANVEDOR Tools", x3 + 68, uy + 30, sb - 68, 24, T.Text2, 9.5f);
            uy += 68;
            Knopf("lanvedor.example", x3, uy, sb, () => Oeffnen("https://lanvedor.example/"), false).Glyphe = "\uE774";
            uy += 44;
            Knopf(Texte.Get("feedback"), x3, uy, sb, () => Oeffnen("https://lanvedor.example/feedback/"), false).Glyphe = "\uE939";
            uy += 36;

            // Darunter: Was ist neu
            uy += NAECHSTE;
            Ueberschrift(Texte.Get("wn_titel"), x3, uy, sb);
            uy += 32;
            Schrift(Texte.Get("wn_kurz"), x3, uy, sb, 48, T.Text2, 10);
            uy += 52;
            Knopf(Texte.Get("wn_anzeigen"), x3, uy, sb, WasIstNeuZeigen).Glyphe = "\uE735";
        }


        // Dasselbe Blatt wie beim ersten Start, aus dem laufenden Programm geholt.
        private void WasIstNeuZeigen()
        {
            WasIstNeu.Zeigen(T, sk, Texte.Get("wn_titel"),
                Texte.Get("version", Program.Version), Hilfe.NeuText(Texte.Englisch, true),
                Texte.Get("mn_schliessen"));
        }

        // ---------- Lizenz ----------
        // Sucht im Hintergrund nach Updates und zeigt danach das Ergebnis, ohne die Oberfläche einzufrieren.
        private void UpdateSuchen()
        {
            // A running search ignores further clicks.
            if (sucht) { return; }
            sucht = true;
            // The status is shown before the check starts.
            updateStand = Texte.Get("upd_sucht");
            Aufbauen();
            // The check runs on a pool thread; the continuation also runs off the UI thread, so it
            // hands its work to the window with BeginInvoke and skips it when the window is gone.
            System.Threading.Tasks.Task.Run(() =>
            {
                try { DalnoNia.Update.Pruefen(); } catch { }
            }).ContinueWith(r =>
            {
                if (IsDisposed || !IsHandleCreated) { return; }
                BeginInvoke(new Action(() =>
                {
                    sucht = false;
                    string neu = DalnoNia.Update.NeueVersion;
                    // A fresh check clears a previous "later", so a newly found version shows the
                    // band again.
                    einst().UpdateAus = "";
                    // No server version means the server was not reached; otherwise the status
                    // names the new version or says the program is current.
                    updateStand = DalnoNia.Update.ServerVersion == "" ? Texte.Get("upd_nicht_erreichbar")
                        : (neu != "" ? Texte.Get("upd_neu", neu) : Texte.Get("upd_aktuell"));
                    Speichern();
                    Aufbauen();
                }));
            });
        }

        private void LizenzBlock(int x, int y, int w, Lizenz.Stand liz, bool bezahlt)
        {
            Ueberschrift(Texte.Get("lizenz"), x, y, w);
            y += 32;
            // A license with a holder name shows that name; all other states show the license
            // text.
            string zeile = liz.Art == "lizenziert" && liz.Wer != "" ? Texte.Get("liz_fuer", liz.Wer) : liz.Text;
            // Green for a paid license with a free bar, normal text for a free but unpaid one, red
            // when the bar is not free.
            Schrift(zeile, x, y, w, 44,
                liz.LeisteFrei ? (bezahlt ? Color.FromArgb(63, 174, 98) : T.Text) : Color.FromArgb(217, 83, 79), 10.5f, FontStyle.Bold);
            y += 46;
            // Remaining grace days are shown only for a license and only when the count is 0 or
            // more.
            string karenz = liz.Art == "lizenziert" && liz.KarenzRestTage >= 0 ? Texte.Get("liz_karenz", liz.KarenzRestTage) : "";
            if (karenz != "")
            {
                Schrift(karenz, x, y, w, 22, T.Text2, 9.5f);
                y += 24;
            }

            Schrift(Texte.Get(bezahlt ? "liz_dein_token" : "liz_token"), x, y, w, 22, T.Text2, 9.5f);
            y += 24;
            // The token box shows the stored token read-only when paid and is empty for input
            // otherwise.
            TextBox token = new TextBox
            {
                Left = S(x), Top = S(y), Width = S(w),
                BackColor = T.Inset, ForeColor = T.Text, BorderStyle = BorderStyle.FixedSingle,
                Font = Px(10.5f), ReadOnly = bezahlt, Text = bezahlt ? liz.Token : ""
            };
            Controls.Add(token);
            y += 38;

            int bw = (w - 8) / 2;
            if (bezahlt)
            {
                LanvedorKnopf kopieren = null;
                // Declared first so the click lambda can change the button's own text after
                // copying; a failing clipboard call is ignored.
                kopieren = Knopf(Texte.Get("liz_kopieren"), x, y, bw, () =>
                {
                    try { Clipboard.SetText(liz.Token); kopieren.Text = Texte.Get("liz_kopiert"); kopieren.Invalidate(); }
                    catch { }
                }, true);
                Knopf(Texte.Get("liz_entfernen"), x + bw + 8, y, bw, () =>
                {
                    Lizenz.TokenEntfernen();
                    Speichern();
                    Aufbauen();
                });
            }
            else
            {
                Knopf(Texte.Get("liz_freischalten"), x, y, w, () =>
                {
                    // The wait cursor is restored in finally even if activation throws; Aktivieren
                    // returns null on success or an error text to show.
                    Cursor = Cursors.WaitCursor;
                    string fehler;
                    try { fehler = Lizenz.Aktivieren(token.Text); }
                    finally { Cursor = Cursors.Default; }
                    if (fehler != null) { LanvedorMeldung.Show(this, fehler, "DalnoNia", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
                    Speichern();
                    Aufbauen();
                }, true);
                Knopf(Texte.Get("kaufen_kurz"), x, y + 44, w, TrayProgramm.Kaufen).Glyphe = "\uE7BF";
            }
        }

        // ---------- Aussehen der Symbole ----------
        // Farbwahl über den eigenen Farbdialog; null heißt abgebrochen.
        private string FarbeWaehlen(string vorher, string titel)
        {
            return Farbwahl.Zeigen(this, T, sk, titel, vorher);
        }

        /// <summary>
        /// Cancelling leaves the frame settings unchanged but still rebuilds the page.
        /// </summary>
        private void RahmenFarbeWaehlen(Einstellungen e)
        {
            // Eine gewählte Farbe schaltet den Rahmen ein.
            string gewaehlt = FarbeWaehlen(e.RahmenFarbe, Texte.Get("rahmen_farbe_titel"));
            if (gewaehlt == null)
            {
                Aufbauen();
                return;
            }
            e.RahmenFarbe = gewaehlt;
            e.Rahmen = true;
            Speichern();
            Aufbauen();
        }

        private static string Hex(Color c)
        {
            return "#" + c.R.ToString("x2") + c.G.ToString("x2") + c.B.ToString("x2");
        }

        private void SeiteAussehen(Einstellungen e)
        {
            int ky = Seitenkopf(Texte.Get("seite_aussehen"), Texte.Get("aussehen_hinweis"));
            int vorH = Vorschau.Hoehe(e);
            Ueberschrift(Texte.Get("vorschau"), ix, ky, iw);
            vorschau = new Vorschau { E = e, T = T, Skala = sk, Left = S(ix), Top = S(ky + 32), Width = S(iw), Height = S(vorH) };
            Controls.Add(vorschau);

            // Die Einstellungen darunter in drei Spalten.
            int sb = SpaltenBreite;
            int x1 = Spalte(0), x2 = Spalte(1), x3 = Spalte(2);
            int y;

            // ====== Spalte 1: Vergrößern ======
            y = ky + 32 + vorH + NAECHSTE;
            Ueberschrift(Texte.Get("gr_vergroessern"), x1, y, sb);
            y += 32;
            int[] zoom = { 100, 125, 150, 175, 200, 250 };
            // 100 % is labelled as zoom off; a stored value outside the list shows 150 %.
            y = Feld(x1, y, sb, Texte.Get("zoom"), zoom.Select(v => v.ToString()).ToArray(),
                zoom.Select(v => v == 100 ? Texte.Get("zoom_aus") : v + " %").ToArray(),
                (zoom.Contains(e.Zoom) ? e.Zoom : 150).ToString(),
                v => { e.Zoom = int.Parse(v); Speichern(); BeginInvoke(new Action(Aufbauen)); }, 0, null, null);
            y = Feld(x1, y, sb, Texte.Get("zoom_breite"), new[] { "0", "1", "2" }, new[] { Texte.Get("zoom_breite_0"), Texte.Get("zoom_breite_1"), Texte.Get("zoom_breite_2") }, e.ZoomBreite.ToString(), v => { e.ZoomBreite = int.Parse(v); Speichern(); }, 0, null, null);
            y = Feld(x1, y, sb, Texte.Get("zoom_tempo"), new[] { "schnell", "mittel", "langsam" }, new[] { Texte.Get("tempo_schnell"), Texte.Get("tempo_mittel"), Texte.Get("tempo_langsam") }, e.ZoomTempo, v => { e.ZoomTempo = v; Speichern(); }, 0, null, null);

            // ====== Spalte 2: Symbole ======
            y = ky + 32 + vorH + NAECHSTE;
            Ueberschrift(Texte.Get("gr_symbole"), x2, y, sb);
            y += 32;
            int[] px = { 32, 40, 48, 56, 64, 72, 96 };
            y = Feld(x2, y, sb, Texte.Get("dock_groesse"), px.Select(v => v.ToString()).ToArray(), px.Select(v => v + " px").ToArray(), (px.Contains(e.DockPx) ? e.DockPx : 48).ToString(),
                v => { e.DockPx = int.Parse(v); Speichern(); BeginInvoke(new Action(Aufbauen)); });
            int[] prozente = { 100, 90, 80, 70, 60, 50, 40, 30 };
            y = Feld(x2, y, sb, Texte.Get("symbol_deckkraft"), prozente.Select(v => v.ToString()).ToArray(), prozente.Select(v => v + " %").ToArray(), (prozente.Contains(e.SymbolDeckkraft) ? e.SymbolDeckkraft : 100).ToString(),
                v => { e.SymbolDeckkraft = int.Parse(v); Speichern(); });
            y = HakenZeile(x2, y, sb, Texte.Get("zoom_deckend"), e.ZoomDeckend, v => { e.ZoomDeckend = v; Speichern(); });
            y = HakenZeile(x2, y, sb, Texte.Get("symbol_leuchten"), e.SymbolLeuchten, v => { e.SymbolLeuchten = v; Speichern(); });
            y = HakenZeile(x2, y, sb, Texte.Get("huepfen"), e.Huepfen, v => { e.Huepfen = v; Speichern(); });
            HakenZeile(x2, y, sb, Texte.Get("laufend_punkt"), e.LaufendPunkt, v => { e.LaufendPunkt = v; Speichern(); });

            // ====== Spalte 3: Hintergrund und Rahmen ======
            y = ky + 32 + vorH + NAECHSTE;
            Ueberschrift(Texte.Get("gr_hintergrund"), x3, y, sb);
            y += 32;
            // The dropdown shares its row with a 118-unit colour button.
            y = Feld(x3, y, sb, Texte.Get("hintergrund"), new[] { "design", "farbe", "keiner" }, new[] { Texte.Get("hg_design"), Texte.Get("hg_farbe"), Texte.Get("hg_transparent") }, e.Hintergrund, v => { e.Hintergrund = v; Speichern(); },
                rest: 118, knopf: Texte.Get("hg_farbe_waehlen"), knopfKlick: () =>
                {
                    // The colour dialog returns null when cancelled (nothing changes) and an empty
                    // string to go back to the design background; any other value is stored and
                    // selects the colour background.
                    string f = FarbeWaehlen(e.HgFarbe, Texte.Get("hg_farbe_titel")); if (f != null) { if (f == "") { e.Hintergrund = "design"; } else { e.HgFarbe = f; e.Hintergrund = "farbe"; } Speichern(); Aufbauen(); }
                });
            int[] deckkraft = { 100, 90, 80, 70, 60, 50, 40, 30, 20, 10 };
            y = Feld(x3, y, sb, Texte.Get("deckkraft"), deckkraft.Select(v => v.ToString()).ToArray(), deckkraft.Select(v => v + " %").ToArray(), (deckkraft.Contains(e.Deckkraft) ? e.Deckkraft : 90).ToString(), v => { e.Deckkraft = int.Parse(v); Speichern(); });
            y += 36;
            Ueberschrift(Texte.Get("gr_rahmen"), x3, y, sb);
            y += 32;
            y = HakenZeile(x3, y, sb, Texte.Get("rahmen"), e.Rahmen, v => { e.Rahmen = v; Speichern(); });
            int rh = (sb - 12) / 2;
            Schrift(Texte.Get("rahmen_farbe_feld"), x3, y, rh, 24, T.Text2, 10);
            Knopf(string.IsNullOrWhiteSpace(e.RahmenFarbe) ? Texte.Get("rf_design") : e.RahmenFarbe.ToUpperInvariant(), x3, y + 26, rh, () => RahmenFarbeWaehlen(e)).Drei3 = "palette";
            // Width is clamped to 1..4 for display, so an out-of-range stored value shows as the
            // nearest end.
            Feld(x3 + rh + 12, y, rh, Texte.Get("rahmen_breite"), new[] { "1", "2", "3", "4" }, new[] { "1 px", "2 px", "3 px", "4 px" }, Math.Max(1, Math.Min(4, e.RahmenBreite)).ToString(),
                 v => { e.RahmenBreite = int.Parse(v); Speichern(); }, 0, null, null);
            y += 74;
            HakenZeile(x3, y, sb, Texte.Get("rahmen_leuchten"), e.RahmenLeuchten, v => { e.RahmenLeuchten = v; Speichern(); });
        }

        // ---------- Info (Hilfe) ----------
        private void SeiteHilfe()
        {
            int ky = Seitenkopf(Texte.Get("menu_info"), Texte.Get("untertitel") + "  ·  " + Texte.Get("version", Program.Version));
            // Topics are loaded in the current language on each build.
            var themen = Hilfe.Laden(Texte.Englisch);

            // Inhaltsverzeichnis links, der ausgewählte Abschnitt rechts daneben.
            if (hilfeThema >= themen.Count) { hilfeThema = 0; }
            int vbreite = 240;
            int ylaufend = Unten - 46 - ky;
            // Row pitch shrinks so all topics fit above the footer: 400 units for 14 topics gives
            // 28 per row and 24-unit buttons; with no topics it stays 38.
            int step = themen.Count == 0 ? 38 : Math.Min(38, ylaufend / themen.Count);
            int knopfH = step - 4;
            int hy = ky;
            for (int i = 0; i < themen.Count; i++)
            {
                // Copies the loop index so each button's lambda keeps its own topic number.
                int nr = i;
                LanvedorKnopf knopf = new LanvedorKnopf
                {
                    Text = themen[i].Titel, Menue = true, Aktiv = i == hilfeThema,
                    Left = S(x0), Top = S(hy), Width = S(vbreite), Height = S(knopfH), T = T,
                    Font = i == hilfeThema ? Px(10, FontStyle.Bold) : Font
                };
                knopf.Click += (a, b) => { hilfeThema = nr; Aufbauen(); };
                Controls.Add(knopf);
                hy += step;
            }

            System.Windows.Forms.RichTextBox text = new System.Windows.Forms.RichTextBox
            {
                Left = S(x0 + vbreite + 16), Top = S(ky),
                Width = S(cw - vbreite - 16), Height = S(Unten - ky),
                ReadOnly = true, BorderStyle = BorderStyle.None,
                BackColor = T.Panel, ForeColor = T.Text,
                Font = Px(10.5f), ScrollBars = RichTextBoxScrollBars.Vertical,
                DetectUrls = false, TabStop = false
            };
            // Hell/dunkel für die Bildlaufleiste, sonst bleibt sie Windows-grau.
            text.HandleCreated += (a, b) => Native.ThemaSetzen(text.Handle, T.Dunkel ? "DarkMode_Explorer" : "Explorer");
            // Each paragraph is appended after setting the font, colour and indent, which then
            // apply to the appended text.
            if (themen.Count > 0)
            {
                var abschnitt = themen[hilfeThema];
                text.SelectionFont = Px(13, FontStyle.Bold);
                text.SelectionColor = T.Accent;
                text.AppendText(abschnitt.Titel + "\n\n");
                foreach (string ab in abschnitt.Absaetze)
                {
                    text.SelectionFont = Px(10.5f);
                    text.SelectionColor = T.Text;
                    // Paragraphs starting with "• " or a digit followed by a dot are indented 14
                    // units.
                    text.SelectionIndent = (ab.StartsWith("• ") || (ab.Length > 2 && char.IsDigit(ab[0]) && ab[1] == '.')) ? S(14) : 0;
                    text.AppendText(ab + "\n\n");
                }
                // Puts the caret at the start so the text is shown from the top.
                text.Select(0, 0);
            }
            Controls.Add(text);

            // Feedback und Homepage unter dem Inhaltsverzeichnis.
            int fy = Unten - 38;
            int fw = (vbreite - 8) / 2;
            Knopf("Feedback", x0, fy, fw, () => Oeffnen("https://lanvedor.example/feedback/")).Glyphe = "\uE939";
            Knopf("lanvedor.example", x0 + fw + 8, fy, fw, () => Oeffnen("https://lanvedor.example/")).Glyphe = "\uE774";
        }

        /// <summary>
        /// Opens through the shell; failures are ignored.
        /// </summary>
        private static void Oeffnen(string ziel)
        {
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ziel) { UseShellExecute = true }); }
            catch { }
        }

        // ---------- Zeilen ----------
        public void SeiteZeigen(string welche)
        {
            // Aufruf aus der Leiste
            seite = welche == "einstellungen" ? "allgemein" : (welche == "info" ? "hilfe" : (welche == "ueber" ? "lizenz" : welche));
            Aufbauen();
        }

        public void ProbeGroesseUebernehmen() { Aufbauen(); }

        /// <summary>
        /// The index is capped at the last entry; only acts when the preview is still on screen.
        /// </summary>
        public void VorschauProbeHover(int i)
        {
            if (vorschau != null && !vorschau.IsDisposed && vorschau.Parent != null)
            {
                vorschau.ProbeHover(Math.Min(i, einst().Eintraege.Count - 1));
            }
        }

        private static string Verdeckt(string t)
        {
            return string.IsNullOrEmpty(t) ? ""
                : (t.Length > 6 ? t.Substring(0, 4) + "••••" + t.Substring(t.Length - 2) : "••••");
        }

        /// <summary>
        /// Saves (ignoring errors), repaints the previews and the list, then notifies the rest of
        /// the program through geaendert.
        /// </summary>
        private void Speichern()
        {
            try { einst().Speichern(); } catch { }
            vorschau?.Invalidate();
            if (menueVorschau != null && !menueVorschau.IsDisposed) { menueVorschau.Neu(); }
            liste?.Invalidate();
            geaendert();   // Leiste und Menü übernehmen die Änderung
        }


        /// <summary>
        /// Depth-first, parents before children; only expanded stacks add their children. [A, S{B,
        /// C}, D] with S open gives A(0), S(0), B(1), C(1), D(0), and the parent list of B is S's
        /// child list.
        /// </summary>
        private void ZeilenBauen()
        {
            zeilen.Clear();
            void Rein(List<Eintrag> liste, int tiefe)
            {
                foreach (Eintrag e in liste)
                {
                    zeilen.Add(new Zeile { E = e, Eltern = liste, Tiefe = tiefe });
                    if (e.IstStapel && offen.Contains(e))
                    {
                        // A stack with no child list gets an empty one, which is stored in the
                        // entry.
                        Rein(e.Kinder ?? (e.Kinder = new List<Eintrag>()), tiefe + 1);
                    }
                }
            }
            Rein(Wurzel, 0);
        }

        /// <summary>
        /// Null without a list, without a selection, or when the selection is the placeholder row
        /// shown for an empty list.
        /// </summary>
        private Zeile GewaehlteZeile => liste == null || liste.IsDisposed || liste.SelectedIndex < 0 || liste.SelectedIndex >= zeilen.Count ? null : zeilen[liste.SelectedIndex];
        private Eintrag Gewaehlt => GewaehlteZeile?.E;

        // Liste, in die Neues hineinkommt: der aufgeklappte Stapel, der die Auswahl ist, sonst die Liste der Auswahl
        private List<Eintrag> Aktuell
        {
            get
            {
                Zeile z = GewaehlteZeile;
                if (z == null) { return Wurzel; }
                if (z.E.IstStapel && offen.Contains(z.E))
                {
                    return z.E.Kinder ?? (z.E.Kinder = new List<Eintrag>());
                }
                return z.Eltern;
            }
        }

        /// <summary>
        /// Rebuilds the rows and selects the given entry, or the first row if it is not visible;
        /// the scroll position is kept.
        /// </summary>
        private void ListeFuellen(Eintrag auswahl)
        {
            if (liste == null || liste.IsDisposed) { return; }
            ZeilenBauen();
            int oben = liste.TopIndex;   // beim Auffrischen nicht zum Listenanfang springen
            liste.BeginUpdate();
            liste.Items.Clear();
            foreach (Zeile z in zeilen)
            {
                liste.Items.Add(z.E.Name);
            }
            // Ohne Einträge eine Zeile für den Hinweis
            if (zeilen.Count == 0) { liste.Items.Add(""); }
            liste.EndUpdate();
            if (zeilen.Count == 0) { return; }
            int wo = auswahl == null ? -1 : zeilen.FindIndex(z => z.E == auswahl);
            liste.SelectedIndex = wo >= 0 ? wo : 0;
            // Restoring the scroll position is best effort.
            try { if (oben < liste.Items.Count) { liste.TopIndex = oben; } } catch { }
        }

        /// <summary>
        /// 26 design units of indent per level.
        /// </summary>
        private static int Einzug(int tiefe) => tiefe * 26;

        private void Umschalten(Eintrag x)
        {
            if (x == null || !x.IstStapel) { return; }
            // Remove returns false when the stack was closed, in which case it is added, so one
            // call toggles.
            if (!offen.Remove(x)) { offen.Add(x); }
            ListeFuellen(x);
        }

        // Ein Klick auf das Dreieck eines Stapels klappt ihn auf oder zu.
        private void ListeMausRunter(object sender, MouseEventArgs a)
        {
            // Every left press may start a drag; other buttons clear the start point.
            ziehStart = a.Button == MouseButtons.Left ? a.Location : System.Drawing.Point.Empty;
            int i = liste.IndexFromPoint(a.Location);
            if (a.Button != MouseButtons.Left || i < 0 || i >= zeilen.Count) { return; }
            Zeile z = zeilen[i];
            int px = S(Einzug(z.Tiefe));
            // The toggle zone is 28 units wide starting at the row's indent, so at sk 1 a depth-1
            // stack toggles for x 26 to 53.
            if (z.E.IstStapel && a.X >= px && a.X < px + S(28))
            {
                ziehStart = System.Drawing.Point.Empty;   // kein Ziehen anstoßen, nur aufklappen
                Umschalten(z.E);
            }
        }

        // Malt eine Zeile selbst.
        private void ZeileMalen(object sender, DrawItemEventArgs a)
        {
            Graphics g = a.Graphics;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            if (a.Index < 0) { return; }
            // With no rows only the placeholder hint is drawn.
            if (zeilen.Count == 0)
            {
                using (SolidBrush hin = new SolidBrush(T.Panel)) { g.FillRectangle(hin, a.Bounds); }
                TextRenderer.DrawText(g, Texte.Get("leer"), Font, Rectangle.Inflate(a.Bounds, -S(10), 0), T.Text3, TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
                return;
            }
            // Draw requests past the row list are skipped.
            if (a.Index >= zeilen.Count) { return; }
            Zeile z = zeilen[a.Index];
            Eintrag e = z.E;
            bool gewaehlt = (a.State & DrawItemState.Selected) != 0;

            using (SolidBrush hin = new SolidBrush(T.Panel)) { g.FillRectangle(hin, a.Bounds); }
            if (gewaehlt)
            {
                // Horizontal accent gradient, stronger on the left, plus a 3-unit accent bar at
                // the left edge.
                using (var verlauf = new LinearGradientBrush(a.Bounds, Color.FromArgb(T.Dunkel ? 80 : 55, T.Accent), Color.FromArgb(T.Dunkel ? 20 : 12, T.Accent), 0f))
                {
                    g.FillRectangle(verlauf, a.Bounds);
                }
                using (var kante = new SolidBrush(T.Accent)) { g.FillRectangle(kante, a.Bounds.X, a.Bounds.Y + S(8), S(3), a.Bounds.Height - S(16)); }
            }
            int ix = S(Einzug(z.Tiefe));
            // Einrücken je Tiefe, dünne Linie links
            if (z.Tiefe > 0)
            {
                using (Pen linie = new Pen(T.Line, Math.Max(1, S(1))))
                {
                    g.DrawLine(linie, a.Bounds.X + ix - S(12), a.Bounds.Y, a.Bounds.X + ix - S(12), a.Bounds.Bottom);
                }
            }
            // Ziehziel: Rahmen (auf Stapel) oder Linie davor (einsortieren).
            if (a.Index == ziehZiel)
            {
                using (Pen rand = new Pen(T.Accent, Math.Max(2, S(2))))
                {
                    // On a stack the whole row is framed, since a drop goes into it; on any other
                    // row a line at its top shows the entry will be inserted before it.
                    if (e.IstStapel) { g.DrawRectangle(rand, a.Bounds.X + ix + 1, a.Bounds.Y + 1, a.Bounds.Width - ix - 3, a.Bounds.Height - 3); }
                    else { g.DrawLine(rand, a.Bounds.X + ix, a.Bounds.Y + 1, a.Bounds.Right, a.Bounds.Y + 1); }
                }
            }

            // Trenner: eine gestrichelte Linie mit Beschriftung in der Mitte
            if (e.IstTrenner)
            {
                using (Pen linie = new Pen(T.Line, Math.Max(1, S(1))) { DashStyle = DashStyle.Dash })
                {
                    g.DrawLine(linie, a.Bounds.X + ix + S(40), a.Bounds.Y + a.Bounds.Height / 2, a.Bounds.Right - S(12), a.Bounds.Y + a.Bounds.Height / 2);
                }
                // Label centred over the dashed line on a patch of background so the dash does not
                // run through it.
                Size breite = TextRenderer.MeasureText(Texte.Get("trenner_zeile"), Font);
                Rectangle klein = new Rectangle(a.Bounds.X + ix + (a.Bounds.Width - ix - breite.Width) / 2 - S(8), a.Bounds.Y + S(10), breite.Width + S(16), a.Bounds.Height - S(20));
                using (SolidBrush hin = new SolidBrush(gewaehlt ? Color.FromArgb(T.Dunkel ? 60 : 40, T.Accent) : T.Panel))
                {
                    g.FillRectangle(hin, klein);
                }
                TextRenderer.DrawText(g, Texte.Get("trenner_zeile"), Font, klein, T.Text3, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                // Separators have no icon, name or type pill.
                return;
            }

            // Stapel: vorn das Dreieck "zugeklappt/aufgeklappt"
            if (e.IstStapel)
            {
                using (Font dreieck = new Font("Segoe MDL2 Assets", 10 * sk, GraphicsUnit.Pixel))
                {
                    // The stack's glyph shows whether it is open.
                    TextRenderer.DrawText(g, offen.Contains(e) ? "\uE70D" : "\uE76C", dreieck,
                        new Rectangle(a.Bounds.X + ix + S(4), a.Bounds.Y, S(22), a.Bounds.Height), T.Accent, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }
            }

            // Symbol, Name, Ziel
            int gr = S(24);
            int sx = a.Bounds.X + ix + S(30);
            Bitmap bild = Symbole.Von(e);
            // Pixelsymbole aus der Retro-Bibliothek bleiben scharf, alles andere wird weich skaliert.
            g.InterpolationMode = (e.Symbol ?? "").StartsWith("bib:retro", StringComparison.Ordinal)
                ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic;
            // 24 units square, 30 units right of the indent and vertically centred.
            g.DrawImage(bild, new Rectangle(sx, a.Bounds.Y + (a.Bounds.Height - gr) / 2, gr, gr));
            int tx = sx + gr + S(12);

            // Name line leaves 140 units on the right for the type pill; the target line uses the
            // same box moved down 19 units.
            Rectangle namenR = new Rectangle(tx, a.Bounds.Y + S(3), a.Bounds.Right - tx - S(140), S(19));
            using (Font fett = new Font("Segoe UI", 14 * sk, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                TextRenderer.DrawText(g, e.Name, fett, namenR, T.Text, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
            }
            namenR.Offset(0, S(19));

            // Stacks show their child count instead of a target.
            string zweite = e.IstStapel ? Texte.Get("stapel_zeile", (e.Kinder ?? new List<Eintrag>()).Count) : e.Ziel;
            Color zweiteFarbe = T.Text3;
            // When the symbol's library is missing, the second line becomes a warning in a fixed
            // warm colour.
            if (!Bibliotheken.Vorhanden(e.Symbol))
            {
                zweite = Texte.Get("symbol_fehlt");
                zweiteFarbe = Color.FromArgb(210, 154, 52);
            }
            using (Font mittel = new Font("Segoe UI", 12 * sk, GraphicsUnit.Pixel))
            {
                TextRenderer.DrawText(g, zweite, mittel, namenR, zweiteFarbe, TextFormatFlags.PathEllipsis | TextFormatFlags.NoPadding);

                // Pille rechts mit der Art: Programm / Ordner / Ort / Stapel.
                string art = e.IstStapel ? Texte.Get("art_stapel") : (MenueInhalt.IstOrdner(e) ? Texte.Get("art_ordner") : (Shellmenue.Passt(e) ? Texte.Get("art_ort") : Texte.Get("art_programm")));
                Size artG = TextRenderer.MeasureText(art, mittel);
                Rectangle artR = new Rectangle(a.Bounds.Right - artG.Width - S(26), a.Bounds.Y + (a.Bounds.Height - S(22)) / 2, artG.Width + S(14), S(22));
                using (var pfad = LeistenZeichner.Rund(artR, S(11)))
                {
                    using (SolidBrush pille = new SolidBrush(Color.FromArgb(T.Dunkel ? 38 : 28, T.Accent))) { g.FillPath(pille, pfad); }
                }
                TextRenderer.DrawText(g, art, mittel, artR, T.Accent, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }

        private void Hinzu(string ziel, string name = null)
        {
            // Blank targets are ignored; without a name one is derived from the target.
            if (string.IsNullOrWhiteSpace(ziel)) { return; }
            if (name == null) { name = NameVon(ziel); }
            List<Eintrag> liste = Aktuell;
            Eintrag neu = new Eintrag { Name = name, Ziel = ziel };
            liste.Add(neu);
            Speichern();
            ListeFuellen(neu);
        }

        // Bezeichnung aus dem Dateinamen, bei Programmen aus der Dateibeschreibung
        public static string NameVon(string ziel)
        {
            // The trailing backslash is removed first so "D:\Daten\" gives "Daten"; a drive root
            // such as "C:\" gives an empty name, and then the whole target is used.
            string name = Path.GetFileNameWithoutExtension(ziel.TrimEnd('\\'));
            if (string.IsNullOrEmpty(name)) { name = ziel; }
            try
            {
                // For an existing .exe the file description replaces the file name when it has
                // one; read errors keep the file name.
                if (File.Exists(ziel) && ziel.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    string desc = System.Diagnostics.FileVersionInfo.GetVersionInfo(ziel).FileDescription;
                    if (!string.IsNullOrWhiteSpace(desc)) { name = desc.Trim(); }
                }
            }
            catch { }
            return name;
        }

        // Nimmt Dateien von außen (z. B. „Senden an") in die oberste Liste auf.
        public void Aufnehmen(IEnumerable<string> ziele)
        {
            // Clearing before each target matters because Hinzu selects the new entry; without a
            // selection Aktuell returns Wurzel, so every target goes into the current page's
            // top-level list.
            liste?.ClearSelected();
            foreach (string z in ziele)
            {
                liste?.ClearSelected();
                Hinzu(z);
            }
        }

        private void StapelAnlegen()
        {
            string name = Dialoge.Frage(this, T, sk, Texte.Get("stapel"), Texte.Get("stapel_name"), Texte.Get("stapel_vorgabe"));
            if (string.IsNullOrWhiteSpace(name)) { return; }
            // A stack starts with an empty child list and is opened at once so its place in the
            // tree is visible.
            Eintrag neu = new Eintrag { Name = name, Typ = "stapel", Kinder = new List<Eintrag>() };
            List<Eintrag> liste = Aktuell;
            liste.Add(neu);
            offen.Add(neu);
            Speichern();
            ListeFuellen(neu);
        }

        // Systemorte zum Abhaken: angehakte kommen in die Liste, abgehakte fallen heraus.
        private void LaufwerkWaehlen()
        {
            const int spalten = 2;
            List<Systemorte.Ort> alle = Systemorte.Alle();
            List<Eintrag> l = Aktuell;
            // Places are laid out column by column: 7 places give 4 rows, and place 5 lands in
            // column 1, row 1.
            int zeilen = (alle.Count + spalten - 1) / spalten;
            int spw = 300;
            Form dialog = new Form
            {
                Text = Texte.Get("orte_titel"),
                FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false,
                StartPosition = FormStartPosition.CenterParent,
                BackColor = T.Bg, ForeColor = T.Text,
                ShowInTaskbar = false,
                Font = Font, AutoScaleMode = AutoScaleMode.None
            };
            try
            {
                dialog.ClientSize = new Size(S(KL + spalten * spw + KL), S(66 + zeilen * 34 + 64));
                dialog.HandleCreated += (a, b) => Native.DunkleTitelleiste(dialog.Handle, T.Dunkel);
                dialog.Controls.Add(new Label { Text = Texte.Get("orte_hinweis"), Left = S(20), Top = S(12), Width = S(spalten * spw), Height = S(46), ForeColor = T.Text2 });
                var felder = new List<(Systemorte.Ort, LanvedorHaken)>();
                for (int i = 0; i < alle.Count; i++)
                {
                    int sp = i / zeilen, reihe = i % zeilen;
                    PictureBox bild = new PictureBox { Left = S(KL + sp * spw), Top = S(66 + reihe * 34 + 3), Width = S(24), Height = S(24), SizeMode = PictureBoxSizeMode.Zoom, Image = Symbole.Von(alle[i].Ziel), BackColor = Color.Transparent };
                    // A place starts checked when an entry in the current list has the same
                    // target, compared case-insensitively.
                    LanvedorHaken haken = new LanvedorHaken { Text = alle[i].Name, Left = S(KL + sp * spw + 30), Top = S(66 + reihe * 34), Width = S(spw - 40), Height = S(30), An = l.Any(x => string.Equals(x.Ziel, alle[i].Ziel, StringComparison.OrdinalIgnoreCase)), T = T, Font = Font };
                    dialog.Controls.Add(bild);
                    dialog.Controls.Add(haken);
                    felder.Add((alle[i], haken));
                }
                int yUnten = 66 + zeilen * 34 + 16;
                LanvedorKnopf ok = new LanvedorKnopf { Text = Texte.Get("ok"), Left = S(KL + spalten * spw - 120), Top = S(yUnten), Width = S(120), Height = S(32), Haupt = true, T = T };
                ok.Click += (a, b) => { dialog.DialogResult = DialogResult.OK; };
                LanvedorKnopf abbrechen = new LanvedorKnopf { Text = Texte.Get("abbrechen"), Left = S(KL + spalten * spw - 250), Top = S(yUnten), Width = S(120), Height = S(32), T = T };
                abbrechen.Click += (a, b) => { dialog.DialogResult = DialogResult.Cancel; };
                dialog.Controls.Add(ok);
                dialog.Controls.Add(abbrechen);
                // Testweg: statt den Dialog zu zeigen, Fenster und Haken an die Probe geben.
                if (OrteProbe != null) { OrteProbe(dialog, felder.Select(x => x.Item2).ToList()); return; }
                if (dialog.ShowDialog(this) != DialogResult.OK) { return; }
                OrteUebernehmen(felder.Select(x => (x.Item1, x.Item2.An)).ToList());
            }
            finally { dialog.Dispose(); }
        }

        // Die Ortswahl für Tests.
        internal void ProbeOrte() { LaufwerkWaehlen(); }

        // Selbsttest des Baums: auf- und zuklappen, Hinzufügen in einen offenen Ordner,
        // Verschieben, heraus- und hineinziehen, Entfernen. Schritt für Schritt protokolliert.
        internal string ProbeBaum()
        {
            var log = new StringBuilder();
            int fehler = 0;
            // Optional eine Spur in eine Datei, deren Pfad in der Umgebung steht.
            string spur = Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_BAUMSPUR");
            Action<bool, string> pruefe = (ok, was) =>
            {
                log.AppendLine((ok ? "OK    " : "FEHLER ") + was);
                if (!ok) { fehler++; }
                if (!string.IsNullOrEmpty(spur)) { File.AppendAllText(spur, was + Environment.NewLine); }
            };

            seite = "symbole";
            Aufbauen();
            List<Eintrag> l = einst().Eintraege;
            Eintrag st = l.FirstOrDefault(x => x.IstStapel);
            pruefe(st != null, "Probe hat einen Aufklapp-Ordner");
            if (st == null) { return log.ToString(); }

            int vorher = zeilen.Count;
            int kinder = (st.Kinder ?? new List<Eintrag>()).Count;
            if (!string.IsNullOrEmpty(spur)) { File.AppendAllText(spur, "> Umschalten(st);\n            P(" + Environment.NewLine); }
            // Opening the stack must add exactly its children as rows, indented one level.
            Umschalten(st);
            pruefe(zeilen.Count == vorher + kinder && zeilen.Any(z => z.Tiefe == 1),
                "Aufklappen zeigt " + kinder + " Eintraege eingerueckt darunter");

            // Bei offenem, markiertem Ordner muss ein neuer Eintrag im Ordner landen.
            if (!string.IsNullOrEmpty(spur)) { File.AppendAllText(spur, "> ListeFuellen(st);\n            " + Environment.NewLine); }
            // Selecting the open stack makes Aktuell return its children, so the added entry must
            // land there and not in the top-level list.
            ListeFuellen(st);
            Hinzu(Path.Combine(Environment.SystemDirectory, "notepad.exe"), "Probe-Editor");
            Eintrag neu = st.Kinder.LastOrDefault();
            pruefe(neu != null && neu.Name == "Probe-Editor" && !l.Contains(neu),
                "Hinzufuegen bei offenem, markiertem Ordner landet im Ordner");

            // Innerhalb des Ordners verschieben, dann heraus auf die Leiste und wieder hinein.
            if (!string.IsNullOrEmpty(spur)) { File.AppendAllText(spur, "> ListeFuellen(neu); Verschieben" + Environment.NewLine); }
            ListeFuellen(neu);
            Verschieben(-1);
            pruefe(st.Kinder.IndexOf(neu) == st.Kinder.Count - 2 || st.Kinder.Count == 1,
                "Nach links innerhalb des Ordners");
            if (!string.IsNullOrEmpty(spur)) { File.AppendAllText(spur, "> var oben = l.First(x => x != s" + Environment.NewLine); }
            Eintrag oben = l.First(x => x != st);
            // Dropping on a non-stack row of the top-level list moves the entry out of the stack
            // and places it next to that row.
            Ablegen(neu, zeilen.First(z => z.E == oben));
            pruefe(l.Contains(neu) && !st.Kinder.Contains(neu), "Aus dem Ordner auf die Leiste gezogen");
            if (!string.IsNullOrEmpty(spur)) { File.AppendAllText(spur, "> Ablegen(neu, zeilen.First(z =>" + Environment.NewLine); }
            Ablegen(neu, zeilen.First(z => z.E == st));
            pruefe(st.Kinder.Contains(neu) && !l.Contains(neu), "Wieder in den Ordner gezogen");

            // Ziel liegt im Ordner selbst: der Ordner darf nicht in sich selbst rutschen.
            if (!string.IsNullOrEmpty(spur)) { File.AppendAllText(spur, "> Ablegen(st, zeilen.First(z => " + Environment.NewLine); }
            // The target row is a child of the dragged stack, so IstUnter makes Ablegen refuse the
            // move.
            Ablegen(st, zeilen.First(z => z.E == neu));
            pruefe(l.Contains(st), "Ordner laesst sich nicht in sich selbst ziehen");

            if (!string.IsNullOrEmpty(spur)) { File.AppendAllText(spur, "> ListeFuellen(neu); Entfernen()" + Environment.NewLine); }
            ListeFuellen(neu);
            Entfernen();
            pruefe(!st.Kinder.Contains(neu), "Entfernen im Ordner");
            // Zuklappen: die Anzeige hat wieder so viele Zeilen wie am Anfang.
            Umschalten(st);
            pruefe(zeilen.Count == vorher, "Zuklappen");
            return log.ToString();
        }

        // Übernimmt die Häkchen: neu angehakte Orte kommen hinzu, abgehakte fallen weg.
        internal void OrteUebernehmen(List<(Systemorte.Ort, bool)> wahl)
        {
            // Applies the choice to the list new entries would go into: newly checked places are
            // added, unchecked ones are removed (all entries with that target, case-insensitive),
            // and unchanged ones stay.
            List<Eintrag> l = Aktuell;
            foreach (var w in wahl)
            {
                Systemorte.Ort o = w.Item1; bool da = w.Item2;
                bool akt = l.Any(x => string.Equals(x.Ziel, o.Ziel, StringComparison.OrdinalIgnoreCase));
                if (da && !akt) { l.Add(new Eintrag { Name = o.Name, Ziel = o.Ziel }); }
                else if (!da && akt) { l.RemoveAll(x => string.Equals(x.Ziel, o.Ziel, StringComparison.OrdinalIgnoreCase)); }
            }
            Speichern();
            ListeFuellen(l.LastOrDefault());
        }

        private void TrennerAnlegen()
        {
            Zeile z = GewaehlteZeile;
            // Unlike Aktuell this never goes into an expanded stack: the separator lands right
            // after the selected row in that row's list, or at the end of the top-level list
            // without a selection.
            List<Eintrag> liste = z != null ? z.Eltern : Wurzel;
            Eintrag neu = new Eintrag { Name = Texte.Get("trenner"), Typ = "trenner" };
            int wo = z != null ? liste.IndexOf(z.E) : -1;
            if (wo >= 0) { liste.Insert(wo + 1, neu); } else { liste.Add(neu); }
            Speichern();
            ListeFuellen(neu);
        }

        private void Doppelklick()
        {
            Eintrag e = Gewaehlt;
            // Separators do nothing, stacks open or close, and anything else is started; start
            // errors are ignored.
            if (e == null || e.IstTrenner) { return; }
            if (e.IstStapel)
            {
                Umschalten(e);
                return;
            }
            try { Symbole.Starten(e); } catch { }
        }

        private void SymbolWaehlen()
        {
            Eintrag e = Gewaehlt;
            if (e == null || e.IstTrenner) { return; }
            using (Symbolwahl w = new Symbolwahl(einst(), T, sk, e.Symbol))
            {
                // The symbol changes only on OK with a result.
                if (w.ShowDialog(this) == DialogResult.OK && w.Ergebnis != null)
                {
                    e.Symbol = w.Ergebnis;
                    Speichern();
                }
            }
        }

        private void Umbenennen()
        {
            Eintrag e = Gewaehlt;
            if (e == null || e.IstTrenner) { return; }
            string name = Dialoge.Frage(this, T, sk, Texte.Get("umbenennen"), Texte.Get("schnell_name"), e.Name);
            // An empty or cancelled name leaves the entry as it is.
            if (string.IsNullOrWhiteSpace(name)) { return; }
            e.Name = name;
            Speichern();
            ListeFuellen(e);
        }

        private void ProgrammWaehlen()
        {
            // DereferenceLinks is off, so a chosen shortcut file is added itself rather than the
            // file it points to.
            using (OpenFileDialog d = new OpenFileDialog { Filter = Texte.Get("programme_filter"),
                DereferenceLinks = false, Multiselect = true })
            {
                if (d.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (string datei in d.FileNames) { Hinzu(datei); }
                }
            }
        }

        private void OrdnerWaehlen()
        {
            using (FolderBrowserDialog d = new FolderBrowserDialog())
            {
                if (d.ShowDialog(this) == DialogResult.OK) { Hinzu(d.SelectedPath); }
            }
        }

        // Schnellzugriff mit Namen und Ziel anlegen
        private void SchnellzugriffAnlegen()
        {
            using (Form d = new Form
            {
                Text = Texte.Get("schnell_titel"), FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterParent,
                BackColor = T.Bg, ForeColor = T.Text, ShowInTaskbar = false,
                Font = Font, AutoScaleMode = AutoScaleMode.None
            })
            {
                d.ClientSize = new Size(S(480), S(200));
                d.HandleCreated += (a, b) => Native.DunkleTitelleiste(d.Handle, T.Dunkel);
                d.Controls.Add(new Label { Text = Texte.Get("schnell_name"), Left = S(20), Top = S(16), Width = S(440), Height = S(20), ForeColor = T.Text2 });
                TextBox name = new TextBox { Left = S(20), Top = S(38), Width = S(440), BackColor = T.Inset, ForeColor = T.Text, BorderStyle = BorderStyle.FixedSingle };
                d.Controls.Add(name);
                d.Controls.Add(new Label { Text = Texte.Get("schnell_ziel"), Left = S(20), Top = S(72), Width = S(440), Height = S(36), ForeColor = T.Text2 });
                TextBox ziel = new TextBox { Left = S(20), Top = S(110), Width = S(440), BackColor = T.Inset, ForeColor = T.Text, BorderStyle = BorderStyle.FixedSingle };
                d.Controls.Add(ziel);
                LanvedorKnopf ok = new LanvedorKnopf { Text = Texte.Get("ok"), Left = S(340), Top = S(152), Width = S(120), Height = S(32), Haupt = true, T = T };
                ok.Click += (a, b) => { d.DialogResult = DialogResult.OK; };
                LanvedorKnopf abbrechen = new LanvedorKnopf { Text = Texte.Get("abbrechen"), Left = S(210), Top = S(152), Width = S(120), Height = S(32), T = T };
                abbrechen.Click += (a, b) => { d.DialogResult = DialogResult.Cancel; };
                d.Controls.Add(ok);
                d.Controls.Add(abbrechen);
                // Nothing is added without a target; an empty name is derived from the target.
                if (d.ShowDialog(this) == DialogResult.OK && ziel.Text.Trim() != "")
                {
                    Hinzu(ziel.Text.Trim(), name.Text.Trim() == "" ? null : name.Text.Trim());
                }
            }
        }

        private void Verschieben(int richtung)
        {
            Zeile z = GewaehlteZeile;
            if (z == null) { return; }
            List<Eintrag> liste = z.Eltern;
            // Swaps with the neighbour in the same parent list, so [A, B, C] with B moved by -1
            // becomes [B, A, C]. At either end, or across a stack boundary, nothing happens.
            int p = liste.IndexOf(z.E), q = p + richtung;
            if (p < 0 || q < 0 || q >= liste.Count) { return; }
            liste[p] = liste[q];
            liste[q] = z.E;
            Speichern();
            ListeFuellen(z.E);
        }

        private void Entfernen()
        {
            Zeile z = GewaehlteZeile;
            if (z == null) { return; }
            // The selected index is kept to select the row that moves into its place.
            int vorn = liste.SelectedIndex;
            // Removing a stack removes its whole subtree with it.
            z.Eltern.Remove(z.E);
            offen.Remove(z.E);
            Speichern();
            ZeilenBauen();
            // Selects the row now at the old index, or the last row: removing row 4 of 5 selects
            // row 3.
            ListeFuellen(zeilen.Count == 0 ? null : zeilen[Math.Min(vorn, zeilen.Count - 1)].E);
        }

        // Ziehen in der Liste selbst: die Zeile an eine andere Stelle legen (auch auf einen Stapel)
        private void ListeZiehen(object sender, MouseEventArgs a)
        {
            // Only a left drag that started on a row (and not on a stack's toggle) can start here.
            if (a.Button != MouseButtons.Left || ziehStart == System.Drawing.Point.Empty) { return; }
            var groesse = SystemInformation.DragSize;
            // Movement smaller than the system drag size does not start a drag.
            if (Math.Abs(a.X - ziehStart.X) < groesse.Width && Math.Abs(a.Y - ziehStart.Y) < groesse.Height)
            {
                return;
            }
            // Die Zeile unter dem Startpunkt wird gezogen.
            int i = liste.IndexFromPoint(ziehStart);
            // Cleared before DoDragDrop so one press starts at most one drag.
            ziehStart = System.Drawing.Point.Empty;
            if (i < 0 || i >= zeilen.Count) { return; }
            liste.DoDragDrop(new DataObject(ZiehFormat, zeilen[i].E), DragDropEffects.Move);
        }

        private void ZiehenRein(object sender, DragEventArgs a)
        {
            ZiehenUeber(sender, a);
        }

        private void ZiehenUeber(object sender, DragEventArgs a)
        {
            // Own entries are moved, dropped files are linked, anything else is refused.
            bool eigene = a.Data.GetDataPresent(ZiehFormat);
            bool dateien = a.Data.GetDataPresent(DataFormats.FileDrop);
            a.Effect = eigene ? DragDropEffects.Move : (dateien ? DragDropEffects.Link : DragDropEffects.None);
            // Drops outside the list only get the effect set; row highlighting and scrolling are
            // for the list.
            if (liste == null || sender != liste) { return; }

            // Am Rand weiterrollen, damit lange Listen zum Ziel gelangen.
            Point punkt = liste.PointToClient(new Point(a.X, a.Y));
            // Within half a row of the top or bottom edge the list scrolls by one row.
            int rand = liste.ItemHeight / 2;
            if (punkt.Y < rand && liste.TopIndex > 0) { liste.TopIndex--; liste.Invalidate(); }
            else if (punkt.Y > liste.ClientSize.Height - rand && liste.TopIndex < liste.Items.Count - 1) { liste.TopIndex++; liste.Invalidate(); }

            int index = liste.IndexFromPoint(punkt);
            // The placeholder row and empty space count as no target.
            if (index >= zeilen.Count) { index = -1; }
            if (index != ziehZiel)
            {
                ziehZiel = index;
                liste.Invalidate();
            }
        }

        /// <summary>
        /// True when kind is the stack itself or anywhere inside it; used to keep a stack from
        /// being dropped into its own subtree.
        /// </summary>
        private static bool IstUnter(Eintrag stapel, Eintrag kind)
        {
            if (stapel == kind) { return true; }
            return stapel.IstStapel && (stapel.Kinder ?? new List<Eintrag>()).Any(k => IstUnter(k, kind));
        }

        // Die Liste, in der ein Eintrag steht, egal wie tief
        private List<Eintrag> ElternVon(Eintrag x)
        {
            List<Eintrag> Such(List<Eintrag> l)
            {
                if (l == null) { return null; }
                if (l.Contains(x)) { return l; }
                foreach (Eintrag k in l.Where(k => k.IstStapel))
                {
                    List<Eintrag> t = Such(k.Kinder);
                    if (t != null) { return t; }
                }
                return null;
            }
            return Such(Wurzel);
        }

        private void Abgelegt(object sender, DragEventArgs a)
        {
            // Only drops on the list have a target row; drops on the window or stage get none.
            int index = liste != null && sender == liste ? liste.IndexFromPoint(liste.PointToClient(new Point(a.X, a.Y))) : -1;
            ziehZiel = -1;
            Zeile ziel = index >= 0 && index < zeilen.Count ? zeilen[index] : null;
            // An internal move is checked before files.
            if (a.Data.GetData(ZiehFormat) is Eintrag eigen)
            {
                Ablegen(eigen, ziel);
                return;
            }
            if (a.Data.GetData(DataFormats.FileDrop) is string[] dateien)
            {
                DateienAblegen(dateien, ziel);
            }
        }

        // Eintrag vor dem Ziel in dessen Liste einsortieren, auf einem Stapel in dessen Inhalt.
        // Ohne Ziel am Ende der obersten Liste.
        private void Ablegen(Eintrag x, Zeile zz)
        {
            // An entry not in this page's tree, or a target inside the dragged entry, leaves
            // everything as it is and only clears the highlight.
            List<Eintrag> start = ElternVon(x);
            if (start == null || (zz != null && IstUnter(x, zz.E))) { liste?.Invalidate(); return; }
            int vorher = start.IndexOf(x);
            start.Remove(x);

            // Dropping on a stack appends to its children and opens it.
            if (zz != null && zz.E.IstStapel)
            {
                (zz.E.Kinder ?? (zz.E.Kinder = new List<Eintrag>())).Add(x);
                offen.Add(zz.E);   // aufklappen, damit man den abgelegten Eintrag sieht
            }
            else
            {
                // Without a target the entry goes to the end of the top-level list.
                List<Eintrag> ziel = zz != null ? zz.Eltern : Wurzel;
                int wo = zz == null ? ziel.Count : ziel.IndexOf(zz.E);
                // In derselben Liste nach unten: hinter das Ziel
                if (zz != null && start == ziel && vorher <= wo) { wo++; }
                ziel.Insert(Math.Max(0, Math.Min(ziel.Count, wo)), x);
            }
            Speichern();
            ListeFuellen(x);
        }

        // Dateien aus dem Explorer: auf einem Stapel in dessen Inhalt, sonst in die Liste des Ziels.
        private void DateienAblegen(string[] dateien, Zeile zz)
        {
            // Files dropped on a stack go into its children (opening it); on another row they join
            // that row's list; without a target they go to the top-level list. They are always
            // appended at the end.
            List<Eintrag> ziel = zz != null ? (zz.E.IstStapel ? (zz.E.Kinder ?? (zz.E.Kinder = new List<Eintrag>())) : zz.Eltern) : Wurzel;
            if (zz != null && zz.E.IstStapel) { offen.Add(zz.E); }
            Eintrag neu = null;
            foreach (string d in dateien)
            {
                neu = new Eintrag { Name = NameVon(d), Ziel = d };
                ziel.Add(neu);
            }
            Speichern();
            // The last added file is selected; an empty drop selects the first row.
            ListeFuellen(neu);
        }

        /// <summary>
        /// Depth-first search that leaves in spur the stacks leading to x; for x inside S2 inside
        /// S1, spur ends as [S1, S2]. Stacks on dead branches are removed again while backtracking.
        /// </summary>
        private static bool Suchen(List<Eintrag> l, Eintrag x, List<Eintrag> spur)
        {
            if (l == null) { return false; }
            if (l.Contains(x)) { return true; }
            foreach (Eintrag k in l.Where(k => k.IstStapel))
            {
                spur.Add(k);
                if (Suchen(k.Kinder, x, spur)) { return true; }
                spur.RemoveAt(spur.Count - 1);
            }
            return false;
        }

        // Aktion aus dem Rechtsklick-Menü der Leiste: Seite zeigen und den Befehl ausführen,
        // als wäre der Knopf gedrückt worden.
        public void AktionAusLeiste(string was, Eintrag x)
        {
            // These two actions only open a settings page.
            if (was == "einstellungen") { seite = "aussehen"; Aufbauen(); return; }
            if (was == "dock") { seite = "leiste"; Aufbauen(); return; }

            seite = "symbole";
            if (x != null)
            {
                // Die Stapel auf dem Weg zum Eintrag aufklappen, damit er in der Liste sichtbar ist
                List<Eintrag> pfad = new List<Eintrag>();
                // Only searches the bar entries, matching the "symbole" page set above.
                if (Suchen(einst().Eintraege, x, pfad))
                {
                    foreach (Eintrag p in pfad) { offen.Add(p); }
                }
                // For add actions on a stack the stack itself is opened so Aktuell puts the new
                // entry inside it.
                if (was.StartsWith("hinzu:") && x.IstStapel) { offen.Add(x); }
            }
            Aufbauen();
            if (x != null)
            {
                // Selecting the entry after the rebuild makes the command below act on it.
                ListeFuellen(x);
            }
            else
            {
                // Ohne Eintrag (Rechtsklick auf den Leisten-Hintergrund): Neues kommt in die oberste Liste
                liste?.ClearSelected();
            }

            switch (was)
            {
                case "hinzu:programm": ProgrammWaehlen(); break;
                case "hinzu:ordner": OrdnerWaehlen(); break;
                case "hinzu:schnell": SchnellzugriffAnlegen(); break;
                case "hinzu:stapel": StapelAnlegen(); break;
                case "hinzu:trenner": TrennerAnlegen(); break;
                case "hinzu:laufwerk": LaufwerkWaehlen(); break;
                case "symbol": SymbolWaehlen(); break;
                case "umbenennen": Umbenennen(); break;
                case "entfernen": Entfernen(); break;
            }
        }
        /// <summary>
        /// Drops anywhere on the form are handled like drops on the stage, with the form as sender.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e) { ZiehenRein(this, e); }
        protected override void OnDragDrop(DragEventArgs e) { Abgelegt(this, e); }


        // Bild des Fensterinhalts (ohne Rahmen und Titelleiste), etwa für Tests.
        public Bitmap AlsBild()
        {
            // A hidden window is shown and its pending messages are handled before it is captured.
            if (!Visible) { Show(); Application.DoEvents(); }
            using (Bitmap alles = new Bitmap(Width, Height))
            {
                // Das ganze Fenster zeichnen...
                DrawToBitmap(alles, new Rectangle(0, 0, Width, Height));
                // The client origin relative to the window's outer corner gives the frame and
                // title bar offsets that are cut away.
                Point oben = PointToScreen(Point.Empty);
                // ...und den Client-Bereich ausschneiden.
                Bitmap bild = new Bitmap(ClientSize.Width, ClientSize.Height);
                using (Graphics g = Graphics.FromImage(bild))
                {
                    g.DrawImage(alles, new Rectangle(0, 0, bild.Width, bild.Height),
                        new Rectangle(oben.X - Left, oben.Y - Top, bild.Width, bild.Height), GraphicsUnit.Pixel);
                }
                return bild;
            }
        }

        /// <summary>
        /// One visible row: the entry, the list that holds it (used for moving, removing and
        /// inserting next to it), and its nesting depth.
        /// </summary>
        private sealed class Zeile
        {
            public Eintrag E;
            public List<Eintrag> Eltern;
            public int Tiefe;
        }
        /// <summary>
        /// Card start in design units, recorded when a card heading is made.
        /// </summary>
        private sealed class Karte { public int X; public int Y; public int W; }
    }
}
