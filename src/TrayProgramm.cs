/*
 * Runs the program as a tray application: it owns the notification-area icon and its context menu,
 * the dock, the pop-up menu window, the global hotkey and a main window that is created on demand.
 * Work from background tasks, wait-handle callbacks and the hotkey is always posted to the UI
 * context captured in the constructor, so all state is touched on the UI thread. Settings held in
 * einst are shared by reference with the dock, menu window and main window through lambdas. Every
 * change path saves them and then rebuilds the menu and refreshes the dock. Teardown happens in
 * ExitThreadCore.
 */
using DalnoNia;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Web.Script.Serialization;

namespace DalnoNia
{
    internal sealed class TrayProgramm : ApplicationContext
    {
        private const int SM_CXSMICON = 49;

        private readonly NotifyIcon symbol;
        private readonly DockFenster dock;
        /// <summary>
        /// UI synchronization context that every background callback posts through.
        /// </summary>
        private readonly SynchronizationContext ui;
        private readonly RegisteredWaitHandle warten;
        private readonly RegisteredWaitHandle wartenMenue;
        private readonly MenueFenster menue;
        private Hauptfenster fenster;
        private ToolStripMenuItem anAus;
        private readonly Kurztaste kurztaste;
        /// <summary>
        /// Set when a silent start shows no window. The what's-new note and the menu offer then
        /// wait for the first Oeffnen.
        /// </summary>
        private bool aufgeschoben;
        /// <summary>
        /// Guards OriginaleFragen against re-entry while its dialogs pump messages.
        /// </summary>
        private bool fragtGerade;
        private bool updateLaeuft;
        private Einstellungen einst = Einstellungen.Laden();
        private Lizenz.Stand lizenz = Lizenz.Zustand();
        /// <summary>
        /// Last update version announced by balloon, so each new version is announced once.
        /// </summary>
        private string gemeldet = "";

        public TrayProgramm(bool fensterZeigen, EventWaitHandle zeigen, EventWaitHandle menueSignal, bool menueZeigen, bool still = false)
        {
            // On a silent start, the saved FensterBeimStart setting can still force the window to
            // open.
            if (still && einst.FensterBeimStart) fensterZeigen = true;
            // The language is set before any control is built, so every text created below uses
            // it.
            Texte.Setzen(einst.Sprache);
            dock = new DockFenster(() => einst, () => Thema.Aus(einst.Design));
            // Reading Handle forces the dock's window to be created now. Creating the first
            // control installs the Windows Forms synchronization context captured on the next
            // line, and the handle is also needed for the DPI lookup below.
            _ = dock.Handle;
            ui = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            dock.OeffnenGewuenscht += Oeffnen;
            dock.BeendenGewuenscht += ExitThread;
            // Oeffnen runs first so fenster is guaranteed to exist before the action is forwarded
            // to it.
            dock.Bearbeiten += (was, x) => { Oeffnen(); fenster.AktionAusLeiste(was, x); };
            dock.Geaendert += () =>
            {
                try { einst.Speichern(); } catch { }
                dock.Aktualisieren();
                if (fenster != null && !fenster.IsDisposed) fenster.Aufbauen();
            };
            int groesse = 16;
            // Queries the small-icon width for the dock's DPI. If that call fails, 16 pixels is
            // kept.
            try { groesse = Native.GetSystemMetricsForDpi(SM_CXSMICON, Native.Dpi(dock.Handle)); } catch { }
            symbol = new NotifyIcon { Icon = Programmsymbol.Holen(groesse), Text = "DalnoNia " + Program.Version, Visible = true };
            symbol.MouseClick += (a, b) => { if (b.Button == MouseButtons.Left) Oeffnen(); };
            symbol.BalloonTipClicked += (a, b) => UpdateAusfuehren();
            MenueBauen();
            dock.Frei = () => lizenz.LeisteFrei;
            dock.Starten();
            // The update and licence checks run off the UI thread. Their results are applied back
            // on the UI thread, whether or not the checks threw.
            Task.Run(() =>
            {
                try { Update.Pruefen(); } catch { }
                try { Lizenz.Nachpruefen(); } catch { }
            }).ContinueWith(_t => ui.Post(delegate { LizenzNeu(); UpdateMelden(); }, null));
            Hauptfenster.UpdateGewuenscht = UpdateAusfuehren;
            int stunden = 0;
            // The timer ticks hourly (3,600,000 ms) and re-reads the licence state on every tick.
            // On every sixth tick (hours 6, 12, 18 and so on) it also repeats the background
            // update and licence checks.
            System.Windows.Forms.Timer uhr = new System.Windows.Forms.Timer { Interval = 3600000 };
            uhr.Tick += (a, b) =>
            {
                LizenzNeu();
                stunden++;
                if (stunden % 6 == 0)
                {
                    Task.Run(() =>
                    {
                        try { Update.Pruefen(); } catch { }
                        try { Lizenz.Nachpruefen(); } catch { }
                    }).ContinueWith(_t => ui.Post(delegate { LizenzNeu(); UpdateMelden(); }, null));
                }
            };
            uhr.Start();
            // Settings are saved only when Bibliotheken.Pruefen reports a change.
            try { if (Bibliotheken.Pruefen(einst)) einst.Speichern(); } catch { }
            System.Windows.Forms.Timer spaeter = new System.Windows.Forms.Timer { Interval = 4000 };
            // The one-shot timer stops and disposes itself on its first tick, 4 s after start, and
            // then asks about missing originals.
            spaeter.Tick += (a, b) => { spaeter.Stop(); spaeter.Dispose(); OriginaleFragen(null); };
            spaeter.Start();
            // executeOnlyOnce is false, so the callback fires on every signal until Unregister in
            // ExitThreadCore. It runs on a pool thread, hence the Post.
            warten = ThreadPool.RegisterWaitForSingleObject(zeigen,
                (a, b) => ui.Post(delegate { Oeffnen(); }, null), null, Timeout.Infinite, false);
            menue = new MenueFenster(() => einst);
            menue.EinrichtenGewuenscht += MenueEinrichten;
            wartenMenue = ThreadPool.RegisterWaitForSingleObject(menueSignal,
                (a, b) => ui.Post(delegate { MenueUmschalten(); }, null), null, Timeout.Infinite, false);
            // The hotkey opens the menu at a 1×1 rectangle at the cursor. While the licence does
            // not allow the bar, it shows the licence page instead, like MenueUmschalten.
            kurztaste = new Kurztaste(() => ui.Post(delegate
            {
                if (!lizenz.LeisteFrei)
                {
                    Oeffnen();
                    fenster.SeiteZeigen("lizenz");
                    return;
                }
                Point p = Cursor.Position;
                menue.UmschaltenUnter(new Rectangle(p.X, p.Y, 1, 1));
            }, null));
            kurztaste.Setzen(einst.Kurztaste);
            // Deferral applies only to a silent start that opens no window. Otherwise the offers
            // below are shown after a 1.5 s one-shot delay.
            aufgeschoben = still && !fensterZeigen;
            if (fensterZeigen) Oeffnen();
            if (menueZeigen) MenueUmschalten();
            if (!aufgeschoben)
            {
                System.Windows.Forms.Timer angebot = new System.Windows.Forms.Timer { Interval = 1500 };
                angebot.Tick += (a, b) => { angebot.Stop(); angebot.Dispose(); NeuNachUpdate(); MenueAnbieten(); };
                angebot.Start();
            }
        }

        /// <summary>
        /// The menu is rebuilt because its purchase entries depend on the licence kind.
        /// </summary>
        private void LizenzNeu()
        {
            lizenz = Lizenz.Zustand();
            MenueBauen(); dock.Aktualisieren();
        }

        private void MenueUmschalten()
        {
            if (!lizenz.LeisteFrei)
            {
                Oeffnen();
                fenster.SeiteZeigen("lizenz");
                return;
            }
            menue.Umschalten();
        }

        private void MenueEinrichten()
        {
            Oeffnen();
            fenster.SeiteZeigen("menue");
        }

        private void NeuNachUpdate()
        {
            // Returns when this version was already seen or the environment variable is set. The
            // version is stored before the note is shown, so the note appears at most once per
            // version. Freshly created settings record the version but show nothing.
            if (einst.ZuletztVersion == Program.Version || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN"))) return;
            einst.ZuletztVersion = Program.Version;
            try { einst.Speichern(); } catch { }
            if (Einstellungen.NeuAngelegt) return;
            string text = Hilfe.NeuText(Texte.Englisch, true);
            if (text == "") return;
            WasIstNeu.Zeigen(Thema.Aus(einst.Design), Native.MonitorDpiVon(Cursor.Position) / 96f,
                Texte.Get("wn_titel"), Texte.Get("version", Program.Version), text, Texte.Get("mn_schliessen"));
        }

        private void MenueAnbieten()
        {
            // The menu offer is made at most once, because the flag is saved before anything is
            // shown. It is skipped when Anheften.Angeheftet is already true.
            if (einst.MenueGefragt || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN"))) return;
            einst.MenueGefragt = true;
            try { einst.Speichern(); } catch { }
            if (Anheften.Angeheftet) return;
            Oeffnen();
            fenster.SeiteZeigen("menue");
            fenster.MenueAngebot();
        }

        /// <summary>
        /// Builds a fresh context menu each time and swaps it in, disposing the previous one only
        /// after the icon points to the new one. anAus is recreated on every build.
        /// </summary>
        private void MenueBauen()
        {
            ContextMenuStrip mn = new ContextMenuStrip();
            mn.Renderer = new LanvedorMenue(Thema.Aus(einst.Design));
            
            mn.Items.Add(Texte.Get("oeffnen"), null, (a,b) => Oeffnen());
            anAus = new ToolStripMenuItem(Texte.Get("dock_an")) { Checked = einst.DockAn, CheckOnClick = true };
            anAus.CheckedChanged += (a,b) => { einst.DockAn = anAus.Checked; Gespeichert();
                if (fenster != null && !fenster.IsDisposed) fenster.Aufbauen(); };
            mn.Items.Add(anAus);
            // Purchase entries and the licence text appear only when the licence kind is neither
            // "master" nor "lizenziert".
            if (lizenz.Art != "master" && lizenz.Art != "lizenziert")
            {
                mn.Items.Add(new ToolStripSeparator());
                mn.Items.Add(Hilfen.Mit(new ToolStripMenuItem(Texte.Get("kaufen")) { ForeColor = Thema.Aus(einst.Design).Accent, Font = new Font(mn.Font, FontStyle.Bold) }, it => it.Click += (a,b) => Kaufen()));
                mn.Items.Add(new ToolStripMenuItem(lizenz.Text) { Enabled = false });
            }
            if (Update.NeueVersion != "")
            {
                mn.Items.Add(new ToolStripSeparator());
                mn.Items.Add(Hilfen.Mit(new ToolStripMenuItem(Texte.Get("upd_installieren", Update.NeueVersion)) { ForeColor = Thema.Aus(einst.Design).Accent, Font = new Font(mn.Font, FontStyle.Bold) }, it => it.Click += (a,b) => UpdateAusfuehren()));
            }
            mn.Items.Add(new ToolStripSeparator());
            mn.Items.Add(Texte.Get("feedback"), null, (a,b) => { try { Process.Start(new ProcessStartInfo("https://vendor.example/feedback/") { UseShellExecute = true }); } catch { } });
            mn.Items.Add(Texte.Get("beenden"), null, (a, b) => ExitThread());
            ContextMenuStrip alt = symbol.ContextMenuStrip;
            symbol.ContextMenuStrip = mn; if (alt != null) alt.Dispose();
        }


        /// <summary>
        /// Persists settings and reapplies everything that depends on them: the hotkey, the
        /// language, the menu and the dock.
        /// </summary>
        private void Gespeichert()
        {
            try { einst.Speichern(); } catch { }
            if (kurztaste != null) kurztaste.Setzen(einst.Kurztaste);
            Texte.Setzen(einst.Sprache);
            MenueBauen(); dock.Aktualisieren();
        }

        private void Oeffnen()
        {
            if (fenster == null || fenster.IsDisposed)
            {
                // The callback passed to the main window mirrors Gespeichert, except it does not
                // save and it also re-reads the licence state.
                fenster = new Hauptfenster(() => einst, () =>
                {
                    if (kurztaste != null) kurztaste.Setzen(einst.Kurztaste);
                    Texte.Setzen(einst.Sprache);
                    lizenz = Lizenz.Zustand();
                    MenueBauen(); dock.Aktualisieren();
                });
                fenster.Show();
            }
            if (fenster.WindowState == FormWindowState.Minimized) fenster.WindowState = FormWindowState.Normal;
            fenster.Activate();
            // Items waiting in SendenAn are picked up on every open, not only when the window is
            // first created.
            var empfangen = SendenAn.Abholen();
            if (empfangen.Count > 0) fenster.Aufnehmen(empfangen);
            if (aufgeschoben)
            {
                aufgeschoben = false;
                // The deferred offers are posted rather than run directly, so they start after
                // Oeffnen has returned and the window is showing.
                ui.Post(delegate { NeuNachUpdate(); MenueAnbieten(); }, null);
            }
        }

        public void OriginaleFragen(IWin32Window besitzer)
        {
            // The dialogs below run nested message loops, during which timers or the hotkey can
            // call here again. The flag makes those calls return immediately.
            if (fragtGerade) return; fragtGerade = true;
            try
            {
                foreach (Kategorie k in Bibliotheken.OhneOriginal(einst))
                {
                    DialogResult s = LanvedorMeldung.Show(besitzer,
                        string.Format(Texte.Get("original_weg"), k.Name, k.Ordner), "DalnoNia",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    // Yes clears the source. No asks for a new folder; a chosen folder becomes the
                    // source and is synced into the category folder, and a cancelled dialog also
                    // clears the source.
                    if (s == DialogResult.Yes) { k.Quelle = ""; }
                    else
                    {
                        using (FolderBrowserDialog d = new FolderBrowserDialog { Description = Texte.Get("original_suchen", k.Name) })
                        {
                            if (d.ShowDialog(besitzer) == DialogResult.OK)
                            {
                                k.Quelle = d.SelectedPath;
                                Bibliotheken.Nachziehen(k.Quelle, k.Ordner);
                            }
                            else k.Quelle = "";
                        }
                    }
                    // Settings are saved after each category, so earlier answers survive if a
                    // later dialog is abandoned.
                    try { einst.Speichern(); } catch { }
                }
            }
            finally { fragtGerade = false; }
        }

        /// <summary>
        /// The menu and window are refreshed on every call. The balloon appears only for a version
        /// not announced before, and clicking it starts UpdateAusfuehren.
        /// </summary>
        private void UpdateMelden()
        {
            MenueBauen();
            if (fenster != null && !fenster.IsDisposed) fenster.Aufbauen();
            if (Update.NeueVersion == "" || Update.NeueVersion == gemeldet) return;
            gemeldet = Update.NeueVersion;
            try
            {
                symbol.ShowBalloonTip(8000, Texte.Get("upd_neu", Update.NeueVersion),
                    Texte.Get("upd_ballon", Update.NeueVersion),
                    ToolTipIcon.Info);
            }
            catch { }
        }

        private void UpdateAusfuehren()
        {
            // Returns while a download is already running or no newer version is known. The
            // confirmation dialog must also return true before anything starts.
            if (updateLaeuft || Update.NeueVersion == "") return;
            Thema th = Thema.Aus(einst.Design);
            float skala = Native.MonitorDpiVon(Cursor.Position) / 96f;

            string hinweis = Update.Hinweis.Trim();
            
            if (!WasIstNeu.Zeigen(th, skala, Texte.Get("upd_neu", Update.NeueVersion),
                    Texte.Get("wn_du_nutzt", Program.Version), hinweis == "" ? Texte.Get("wn_kein_text") : hinweis,
                    Texte.Get("wn_installieren")))
                return;
            updateLaeuft = true;
            Form fortschritt = new Form
            {
                Text = "DalnoNia – Update", FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen,
                BackColor = th.Bg, ForeColor = th.Text, ShowInTaskbar = true,
                ClientSize = new Size(440, 110), Icon = Programmsymbol.Holen(32), TopMost = true
            };
            Label info = new Label { Text = Texte.Get("upd_laedt", Update.NeueVersion), Left = 20, Top = 20, Width = 400, Height = 24, ForeColor = th.Text };
            // The bar shows a marquee until the first progress value of 0 or more arrives. It then
            // switches to a continuous bar capped at 100.
            ProgressBar leiste = new ProgressBar { Left = 20, Top = 56, Width = 400, Height = 20, Style = ProgressBarStyle.Marquee };
            fortschritt.Controls.Add(info); fortschritt.Controls.Add(leiste);
            fortschritt.HandleCreated += (a, e) => { Native.DunkleTitelleiste(fortschritt.Handle, th.Dunkel); };
            fortschritt.Show();
            string pfad = null; string fehler = null;
            Task.Run(() => { try { fehler = Update.Holen(pz => ui.Post(delegate {
                                            // Progress posts can arrive after the form has been
                                            // closed, so they are ignored once it is disposed.
                                            if (pz >= 0 && !fortschritt.IsDisposed)
                                            {
                                                leiste.Style = ProgressBarStyle.Continuous;
                                                leiste.Value = Math.Min(100, pz);
                                            }
                                        }, null), out pfad); }
                catch (Exception e) { fehler = e.Message; } })
                .ContinueWith(_t => ui.Post(delegate
                {
                    // pfad and fehler are written by the task and read here only after it has
                    // finished. A download without error is then started through Update.Starten,
                    // and success exits the application.
                    updateLaeuft = false;
                    if (!fortschritt.IsDisposed) fortschritt.Close();
                    if (fehler == null) fehler = Update.Starten(pfad);
                    if (fehler != null) LanvedorMeldung.Show(Texte.Get("upd_fehler", fehler), "DalnoNia",
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    else ExitThread();
                }, null));
        }

        /// <summary>
        /// Opens the purchase page with the shell's default handler. Any failure to launch is
        /// ignored.
        /// </summary>
        public static void Kaufen()
        {
            try { Process.Start(new ProcessStartInfo("https://vendor.example/product/") { UseShellExecute = true }); }
            catch { }
        }

        protected override void ExitThreadCore()
        {
            // The wait registrations are removed first, so no further signals post work while the
            // rest is being torn down.
            warten.Unregister(null); wartenMenue.Unregister(null);
            kurztaste?.Dispose();
            // The tray icon is hidden before it is disposed so it disappears from the notification
            // area.
            menue.Close(); symbol.Visible = false; symbol.Dispose();
            dock.Close(); dock.Dispose();
            if (fenster != null && !fenster.IsDisposed) fenster.Close();
            base.ExitThreadCore();
        }
    }
}
