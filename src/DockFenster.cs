/*
 * Shows the dock as a borderless, never-activated layered window whose pixels DockZeichner paints
 * into a bitmap and Schicht.Setzen pushes to the screen. Three timers drive it: wache polls every
 * 60 ms and decides visibility through Anzeigen; takt runs the zoom animation in Schritt and stops
 * itself once everything has settled; laufTakt rescans running programs in the background every
 * three seconds. Aktualisieren rebuilds the entry list and placement after settings change.
 * Vermessen must run before drawing, because Neuzeichnen uses the platz, skala and kante it sets.
 * Mouse, file-drop and context-menu handlers edit the shared Einstellungen entries in place and
 * raise Geaendert or Bearbeiten for the owner to save or act on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>
    /// Das Dock am Bildschirmrand: ein schwebendes Fenster mit Alpha (Schicht.Setzen), gezeichnet
    /// von DockZeichner. Es wächst unter der Maus, startet Programme oder holt ihre Fenster nach
    /// vorn, öffnet Stapel als Raster, nimmt Dateien an und blendet sich nach den Einstellungen
    /// ein und aus. Solange Frei nein sagt (Lizenz), bleibt es unsichtbar.
    /// </summary>
    internal sealed class DockFenster : Form
    {
        public event Action OeffnenGewuenscht, BeendenGewuenscht, Geaendert;
        /// <summary>Dieselben Wörter, die Hauptfenster.AktionAusLeiste nimmt.</summary>
        public event Action<string, Eintrag> Bearbeiten;
        /// <summary>Die Lizenzsperre: solange sie nicht ja sagt (auch ungesetzt), bleibt das Dock weg.</summary>
        public Func<bool> Frei;

        private readonly Func<Einstellungen> einst;
        private readonly Func<Thema> thema;
        /// <summary>
        /// Animation timer: mouse, drag and stack events start it on demand, and Schritt stops it
        /// once zoom, bounce and drag are idle.
        /// </summary>
        private readonly Timer takt = new Timer { Interval = 15 };
        private readonly Timer wache = new Timer { Interval = 60 };
        private readonly Timer laufTakt = new Timer { Interval = 3000 };
        /// <summary>
        /// uhr is the time base for the edge and leave delays in Anzeigen; huepfUhr times the
        /// bounce, stapelUhr the hover delay before a stack opens.
        /// </summary>
        private readonly Stopwatch uhr = Stopwatch.StartNew();
        private readonly Stopwatch huepfUhr = new Stopwatch();
        private readonly Stopwatch stapelUhr = new Stopwatch();
        /// <summary>
        /// Per-entry zoom factors, eased toward their targets each tick; felder holds the hit
        /// rectangles from the last paint, in window coordinates.
        /// </summary>
        private float[] faktoren = new float[0];
        private RectangleF[] felder = new RectangleF[0];
        private List<Eintrag> liste = new List<Eintrag>();
        /// <summary>
        /// laufend is the case-insensitive lookup for the running dot; alleLaufenden keeps the scan
        /// order, for change detection and for listing programs that are not pinned.
        /// </summary>
        private HashSet<string> laufend = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private List<string> alleLaufenden = new List<string>();
        private bool laufSucht;
        /// <summary>
        /// Index fields use -1 for none. zuBei remembers the stack whose grid was opened last, so
        /// resting on it does not reopen the grid right after it closes.
        /// </summary>
        private int hover = -1, huepfIndex = -1, ziehIndex = -1, stapelWartet = -1, dateiUeber = -1, zuBei = -1;
        private bool gedrueckt, zieht, schiebt, eingeblendet, reserviert, menueOffen;
        private Point ziehStart;
        /// <summary>
        /// Times in uhr milliseconds when the pointer reached the edge or left the dock; -1 means
        /// the delay is not counting.
        /// </summary>
        private long randSeit = -1, wegSeit = -1;
        /// <summary>
        /// mausU is the pointer position along the edge, measured from the start of the resting
        /// dock, or -1 when the pointer is outside.
        /// </summary>
        private float skala = 1f, mausU = -1f;
        private int kante = 3;
        private Rectangle bildschirm, platz;
        private Form rasterFenster;

        public DockFenster(Func<Einstellungen> einst, Func<Thema> thema)
        {
            this.einst = einst;
            this.thema = thema;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "DalnoNia Dock";
            AllowDrop = true;
            takt.Tick += (a, b) => Schritt();
            wache.Tick += (a, b) => Wachen();
            laufTakt.Tick += (a, b) => LaufendeNeu();
        }

        /// <summary>
        /// An unset Frei counts as locked, so the dock stays hidden until the owner supplies the
        /// check.
        /// </summary>
        private bool IstFrei => Frei != null && Frei();

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // Layered, nie aktiv, nicht in der Taskleiste und nicht bei Alt+Tab.
                cp.ExStyle |= 0x80000 | 0x08000000 | 0x80;
                return cp;
            }
        }

        protected override bool ShowWithoutActivation => true;

        protected override void WndProc(ref Message m)
        {
            // Answering mouse activation with no-activate leaves focus in the window the user was
            // working in when clicking the dock.
            if (m.Msg == Native.WM_MOUSEACTIVATE) { m.Result = (IntPtr)Native.MA_NOACTIVATE; return; }
            base.WndProc(ref m);
        }

        /// <summary>Wert und Text für das Feld „Wo“ der Seite Leiste.</summary>
        public static (string, string)[] DockKanten()
        {
            // Each key is paired with its localised label, looked up as kante_ plus the key.
            return new[] { "oben", "unten", "links", "rechts", "taskleiste", "desktop" }.Select(k => (k, Texte.Get("kante_" + k))).ToArray();
        }

        /// <summary>Startet die Wache über Maus, Lizenz und laufende Programme.</summary>
        public void Starten()
        {
            // Aktualisieren runs first so list and placement exist before the timers poll;
            // LaufendeNeu runs once now so running programs appear without waiting three seconds.
            Aktualisieren();
            wache.Start();
            laufTakt.Start();
            LaufendeNeu();
        }

        /// <summary>Einstellungen oder Einträge haben sich geändert: Lage, Größe und Bild neu.</summary>
        public void Aktualisieren()
        {
            var e = einst();
            liste = Liste(e);
            // Factors reset to resting size for the new count and hover is cleared, since old
            // indices may now point to other entries.
            faktoren = DockZeichner.Eins(liste.Count);
            hover = -1;
            // Auf dem Desktop liegt das Dock unter den Fenstern.
            bool hinten = e.DockEbene == "hinten" || e.DockKante == "desktop";
            TopMost = !hinten;
            // Edge space is reserved only for an enabled, licensed, fixed dock on a screen edge;
            // every other case releases an existing reservation.
            Reservieren(e.DockAn && IstFrei && e.DockAnzeige == "fest" && e.DockReservieren && e.DockKante != "taskleiste" && e.DockKante != "desktop");
            // Anzeigen also calls Vermessen, so platz is current before Neuzeichnen runs below.
            if (!Anzeigen(Cursor.Position, uhr.ElapsedMilliseconds)) { if (Visible) Hide(); return; }
            Neuzeichnen();
            if (!Visible) Show();
            if (hinten) Native.SetWindowPos(Handle, new IntPtr(1), 0, 0, 0, 0, 0x13);   // HWND_BOTTOM
        }

        /// <summary>Die Einträge des Docks; mit LaufendeZeigen hinter einem Trenner die laufenden Programme, die nicht darin stehen.</summary>
        private List<Eintrag> Liste(Einstellungen e)
        {
            var l = e.Eintraege.ToList();
            if (!e.LaufendeZeigen) return l;
            // A running program counts as pinned when some entry's target, with environment
            // variables expanded, equals its path ignoring case; the rest become entries named
            // after their file name without extension.
            var fremde = alleLaufenden.Where(p => !e.Eintraege.Any(x => string.Equals(Environment.ExpandEnvironmentVariables(x.Ziel ?? ""), p, StringComparison.OrdinalIgnoreCase)))
                .Select(p => new Eintrag { Name = Path.GetFileNameWithoutExtension(p), Ziel = p }).ToList();
            // The separator is added only when at least one unpinned program exists, so it never
            // dangles at the end.
            if (fremde.Count > 0) { l.Add(new Eintrag { Typ = "trenner" }); l.AddRange(fremde); }
            return l;
        }

        // ---------------------------------------------------------------- Lage

        /// <summary>Die Kante des Docks: 0 links, 1 oben, 2 rechts, 3 unten; an der Taskleiste ihre Kante, frei auf dem Desktop unten.</summary>
        internal static int Kante(Einstellungen e, int taskKante)
        {
            // Unknown or null values, including desktop, fall to bottom (3); a taskbar edge
            // outside 0 to 3 also becomes bottom.
            switch (e.DockKante)
            {
                case "oben": return 1;
                case "links": return 0;
                case "rechts": return 2;
                case "taskleiste": return taskKante >= 0 && taskKante <= 3 ? taskKante : 3;
                default: return 3;
            }
        }

        /// <summary>
        /// Das Fenster des Docks auf dem Bildschirm: an der Kante der freien Fläche (Bildschirm ohne
        /// Taskleiste), entlang nach DockLage; frei auf dem Desktop um DockX, DockY.
        /// </summary>
        internal static Rectangle Platz(Einstellungen e, int kante, Rectangle bildschirm, Rectangle frei, int laenge, int dicke)
        {
            bool waag = DockZeichner.Waagrecht(kante);
            Size gr = waag ? new Size(laenge, dicke) : new Size(dicke, laenge);
            int x, y;
            if (e.DockKante == "desktop")
            {
                // DockX and DockY are screen fractions for the dock's centre: on a 1920×1080
                // screen at the origin, a 400×80 window at 0.5, 0.5 gets x = 960-200 = 760 and y =
                // 540-40 = 500.
                x = bildschirm.X + (int)(bildschirm.Width * e.DockX) - gr.Width / 2;
                y = bildschirm.Y + (int)(bildschirm.Height * e.DockY) - gr.Height / 2;
            }
            else
            {
                string lage = e.DockLage ?? "mitte";
                // entlang places the long side at the start, end or middle of the free span; with
                // frei.X 0, width 1920 and length 600, mitte gives 660 and ende 1320.
                Func<int, int, int> entlang = (anfang, laenge2) => lage == "anfang" ? anfang : lage == "ende" ? anfang + laenge2 - (waag ? gr.Width : gr.Height) : anfang + (laenge2 - (waag ? gr.Width : gr.Height)) / 2;
                // Across the edge the window sits flush with the side of the free area that kante
                // names.
                x = waag ? entlang(frei.X, frei.Width) : kante == 0 ? frei.Left : frei.Right - gr.Width;
                y = waag ? (kante == 1 ? frei.Top : frei.Bottom - gr.Height) : entlang(frei.Y, frei.Height);
            }
            // The final clamp keeps the window inside the free area, desktop placement included;
            // if the window is larger than the area, Math.Max wins and it starts at the left or
            // top.
            x = Math.Max(frei.Left, Math.Min(frei.Right - gr.Width, x));
            y = Math.Max(frei.Top, Math.Min(frei.Bottom - gr.Height, y));
            return new Rectangle(new Point(x, y), gr);
        }

        /// <summary>
        /// Falls back to the primary screen when the saved device name is null or matches no
        /// attached screen.
        /// </summary>
        private Screen Schirm(Einstellungen e) =>
            Screen.AllScreens.FirstOrDefault(s => s.DeviceName == e.DockBildschirm) ?? Screen.PrimaryScreen;

        /// <summary>Der Bildschirm ohne die Taskleiste.</summary>
        private static Rectangle OhneTaskleiste(Rectangle g, out int taskKante)
        {
            // If the taskbar cannot be queried, the whole screen counts as free; otherwise its
            // thickness is cut from the side given by taskKante.
            if (!Native.Taskleiste(out taskKante, out int dicke)) return g;
            return taskKante == 3 ? new Rectangle(g.X, g.Y, g.Width, g.Height - dicke)
                 : taskKante == 1 ? new Rectangle(g.X, g.Y + dicke, g.Width, g.Height - dicke)
                 : taskKante == 0 ? new Rectangle(g.X + dicke, g.Y, g.Width - dicke, g.Height)
                 : new Rectangle(g.X, g.Y, g.Width - dicke, g.Height);
        }

        /// <summary>
        /// Taskbar and desktop placement ignore the gap; a negative gap counts as 0, and the rest
        /// is scaled by DPI.
        /// </summary>
        private int Abstand(Einstellungen e) => e.DockKante == "taskleiste" || e.DockKante == "desktop" ? 0 : (int)(Math.Max(0, e.DockAbstand) * skala);

        /// <summary>Rechnet Kante, Maßstab und Platz neu.</summary>
        private void Vermessen(Einstellungen e)
        {
            Screen s = Schirm(e);
            bildschirm = s.Bounds;
            Rectangle frei = OhneTaskleiste(bildschirm, out int taskKante);
            // DPI is read at the screen's centre; 96 means scale 1, so 144 gives 1.5.
            skala = Native.MonitorDpiVon(new Point(bildschirm.X + bildschirm.Width / 2, bildschirm.Y + bildschirm.Height / 2)) / 96f;
            kante = Kante(e, taskKante);
            int px = e.DockPx;
            // The window must hold the fully magnified dock. Its length adds Zusatz at both ends;
            // its thickness adds the zoom overshoot above factor 1, another 0.45 icon size and
            // room for names. With px 48, skala 1 and zoom 2, the overshoot alone is 48 pixels.
            int laenge = (int)Math.Ceiling(DockZeichner.Laenge(liste, null, px, skala)) + 2 * DockZeichner.Zusatz(liste, e, px, skala);
            int dicke = Abstand(e) + DockZeichner.Dicke(px, skala) + (int)Math.Ceiling(px * skala * (DockZeichner.Zoom(e) - 1f))
                + (int)(px * skala * 0.45f) + DockZeichner.NamenPlatz(liste, e, DockZeichner.Waagrecht(kante), skala);
            platz = Platz(e, kante, bildschirm, frei, laenge, dicke);
        }

        // ---------------------------------------------------------------- Ein- und Ausblenden

        /// <summary>
        /// Soll das Dock jetzt zu sehen sein? Nie ohne Lizenz oder mit DockAn aus; über einem
        /// Vollbildprogramm nur mit DockVollbild; fest, an der Taskleiste und auf dem Desktop immer;
        /// sonst erscheint es, wenn die Maus DockVerzoegerung lang an der Kante steht, und geht,
        /// wenn sie DockWegZeit lang draußen ist.
        /// </summary>
        internal bool Anzeigen(Point maus, long ms)
        {
            var e = einst();
            // Without a licence, or with the dock off, eingeblendet is cleared, so re-enabling
            // starts from the hidden state that waits at the edge.
            if (!IstFrei || !e.DockAn) { eingeblendet = false; return false; }
            Vermessen(e);
            // A full-screen window in front hides the dock without touching eingeblendet, so
            // afterwards the dock returns to its earlier state.
            if (!e.DockVollbild && VollbildVorn()) return false;
            if (e.DockAnzeige == "fest" || e.DockKante == "taskleiste" || e.DockKante == "desktop") { eingeblendet = true; return true; }
            if (eingeblendet)
            {
                // While shown in auto mode, the leave timer runs only while the pointer is outside
                // the window and no menu or stack grid is open; with DockWegZeit 500 the dock
                // hides on the first poll at least 500 ms after leaving.
                if (platz.Contains(maus) || menueOffen || rasterFenster != null) wegSeit = -1;
                else if (wegSeit < 0) wegSeit = ms;
                else if (ms - wegSeit >= Math.Max(0, e.DockWegZeit)) { eingeblendet = false; randSeit = -1; }
            }
            else
            {
                // The pointer must touch the screen edge within one or two pixels and lie within
                // the dock's span. Leaving either resets the timer, so the delay counts unbroken
                // dwell time; with DockVerzoegerung 0 the dock appears on the first poll at the
                // edge.
                bool amRand = kante == 3 ? maus.Y >= bildschirm.Bottom - 2 : kante == 1 ? maus.Y <= bildschirm.Top + 1
                    : kante == 0 ? maus.X <= bildschirm.Left + 1 : maus.X >= bildschirm.Right - 2;
                bool entlang = DockZeichner.Waagrecht(kante) ? maus.X >= platz.Left && maus.X < platz.Right : maus.Y >= platz.Top && maus.Y < platz.Bottom;
                if (!amRand || !entlang) randSeit = -1;
                else if (randSeit < 0) randSeit = ms;
                if (randSeit >= 0 && ms - randSeit >= Math.Max(0, e.DockVerzoegerung)) { eingeblendet = true; wegSeit = -1; }
            }
            return eingeblendet;
        }

        /// <summary>Füllt ein anderes Programm den ganzen Bildschirm des Docks?</summary>
        private bool VollbildVorn()
        {
            IntPtr h = Native.GetForegroundWindow();
            // No foreground window, or the dock itself, never counts; the desktop and taskbar
            // classes are skipped because they also cover the screen.
            if (h == IntPtr.Zero || h == Handle) return false;
            string klasse = Native.Klasse(h);
            if (klasse == "Progman" || klasse == "WorkerW" || klasse == "Shell_TrayWnd") return false;
            Native.RECT r = Native.Rahmen(h);
            // A window whose rectangle reaches or passes every side of the dock's screen counts as
            // full screen.
            return r.L <= bildschirm.Left && r.T <= bildschirm.Top && r.R >= bildschirm.Right && r.B >= bildschirm.Bottom;
        }

        private void Wachen()
        {
            bool soll = Anzeigen(Cursor.Position, uhr.ElapsedMilliseconds);
            // The dock is repainted before Show so the first frame is current, and the animation
            // starts; hiding closes any open stack grid first.
            if (soll && !Visible) { Neuzeichnen(); Show(); if (!takt.Enabled) takt.Start(); }
            else if (!soll && Visible) { RasterZu(); Hide(); }
            // Restarts the animation when the pointer is over the visible dock but takt had
            // stopped after settling.
            if (soll && !takt.Enabled && platz.Contains(Cursor.Position)) takt.Start();
        }

        /// <summary>Als App-Leiste den Platz am Rand für andere Fenster freihalten, oder ihn wieder freigeben.</summary>
        private void Reservieren(bool an)
        {
            // Returns early only when releasing while nothing is reserved; turning it on repeats
            // the position steps each time, so changes of edge or size take effect.
            if (!IsHandleCreated || an == reserviert && !an) return;
            var d = new Native.APPBARDATA { cbSize = Marshal.SizeOf(typeof(Native.APPBARDATA)), hWnd = Handle };
            try
            {
                if (!an) { Native.SHAppBarMessage(1, ref d); reserviert = false; return; }            // ABM_REMOVE
                if (!reserviert) { d.uCallbackMessage = 0x8000 + 0x4C; Native.SHAppBarMessage(0, ref d); reserviert = true; }   // ABM_NEW
                Vermessen(einst());
                d.uEdge = (uint)kante;
                d.rc = new Native.RECT { L = bildschirm.Left, T = bildschirm.Top, R = bildschirm.Right, B = bildschirm.Bottom };
                // The reserved strip is only the gap plus the resting thickness, not the magnified
                // window, so zoomed icons reach beyond the reserved space.
                int dick = Abstand(einst()) + DockZeichner.Dicke(einst().DockPx, skala);
                if (kante == 3) d.rc.T = d.rc.B - dick; else if (kante == 1) d.rc.B = d.rc.T + dick;
                else if (kante == 0) d.rc.R = d.rc.L + dick; else d.rc.L = d.rc.R - dick;
                Native.SHAppBarMessage(2, ref d);                                                      // ABM_QUERYPOS
                Native.SHAppBarMessage(3, ref d);                                                      // ABM_SETPOS
            }
            catch { }
        }

        // ---------------------------------------------------------------- Zeichnen und Zoom

        /// <summary>Die Stelle entlang der Kante im Fenster, an der das ruhende Dock beginnt.</summary>
        private float Rueck() => ((DockZeichner.Waagrecht(kante) ? platz.Width : platz.Height) - DockZeichner.Laenge(liste, null, einst().DockPx, skala)) / 2f;

        private float Entlang(Point fensterPunkt) => DockZeichner.Waagrecht(kante) ? fensterPunkt.X : fensterPunkt.Y;

        private void Neuzeichnen()
        {
            var e = einst();
            // Nothing is drawn until Vermessen has produced a non-empty place.
            if (platz.Width <= 0 || platz.Height <= 0) return;
            // Factors are reset when the list length has changed since the last step, so indices
            // stay aligned with entries.
            if (faktoren.Length != liste.Count) faktoren = DockZeichner.Eins(liste.Count);
            // lang is the resting length and breit the length with current factors: with resting
            // 400, magnified 480 and Rueck 100, drawing starts at 60, so growth splits evenly on
            // both sides.
            float lang = DockZeichner.Laenge(liste, null, e.DockPx, skala), breit = DockZeichner.Laenge(liste, faktoren, e.DockPx, skala);
            // Das vergrößerte Dock bleibt um die Mitte des ruhenden.
            float anfang = Rueck() - (breit - lang) / 2f;
            using (var bmp = new Bitmap(platz.Width, platz.Height, PixelFormat.Format32bppPArgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Transparent);
                    // Malen returns the hit rectangles. During a file drag the drop target
                    // replaces the hover highlight, and the pressed look is suppressed once a drag
                    // has begun.
                    felder = DockZeichner.Malen(g, kante, platz.Size, anfang, Abstand(e), liste, e, e.DockPx, skala, thema(), faktoren,
                        dateiUeber >= 0 ? dateiUeber : hover, gedrueckt && !zieht, false, Hub(), Laeuft, zieht ? ziehIndex : -1);
                }
                // Bounds follow platz on every paint, so moves and size changes apply together
                // with the new bitmap.
                Bounds = platz;
                Schicht.Setzen(this, bmp, platz.Location);
            }
        }

        private float[] Hub()
        {
            var hub = new float[liste.Count];
            if (huepfIndex < 0 || huepfIndex >= hub.Length) return hub;
            // The bounce lasts 520 ms: the absolute sine makes two humps, the second at 45 percent
            // height, with a peak of 12 scaled pixels. At t 0.25 the lift is 12, at t 0.75 it is
            // 5.4.
            double t = huepfUhr.Elapsed.TotalMilliseconds / 520;
            if (t >= 1) { huepfIndex = -1; return hub; }
            hub[huepfIndex] = (float)(Math.Abs(Math.Sin(t * Math.PI * 2)) * (t < 0.5 ? 1 : 0.45) * 12 * skala);
            return hub;
        }

        private bool Laeuft(Eintrag x)
        {
            // The target is expanded the same way as in Liste, so an entry written with
            // environment variables still matches a running path.
            return !string.IsNullOrEmpty(x.Ziel) && laufend.Contains(Environment.ExpandEnvironmentVariables(x.Ziel));
        }

        private void LaufendeNeu()
        {
            var e = einst();
            // Skips when a scan is already running, when neither the running dot nor the running
            // list is wanted, or when the dock is hidden and the list is not shown.
            if (!Visible && !e.LaufendeZeigen || laufSucht || !e.LaufendPunkt && !e.LaufendeZeigen) return;
            laufSucht = true;
            // The process scan runs on the thread pool; the continuation is posted back through
            // the synchronisation context captured here on the UI thread, so the fields below are
            // written only there.
            System.Threading.Tasks.Task.Run(() => Programmfenster.AlleProgramme()).ContinueWith(r =>
            {
                laufSucht = false;
                // A failed or cancelled scan keeps the old lists; laufSucht is cleared first so
                // the next tick can retry.
                if (r.Status != System.Threading.Tasks.TaskStatus.RanToCompletion || IsDisposed) return;
                // Work follows only a real change in the ordered list: a full rebuild when running
                // programs are listed, otherwise just a repaint of the dots.
                bool neu = !r.Result.SequenceEqual(alleLaufenden, StringComparer.OrdinalIgnoreCase);
                alleLaufenden = r.Result;
                laufend = new HashSet<string>(r.Result, StringComparer.OrdinalIgnoreCase);
                if (neu && einst().LaufendeZeigen) Aktualisieren();
                else if (neu && Visible) Neuzeichnen();
            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void Schritt()
        {
            if (!Visible) { takt.Stop(); return; }
            var e = einst();
            Point p = PointToClient(Cursor.Position);
            // The pointer counts only when it is inside the window and no menu or stack grid is
            // open; during a file drag mausU stays -1.
            bool drin = ClientRectangle.Contains(p) && !menueOffen && rasterFenster == null;
            mausU = drin && dateiUeber < 0 ? Entlang(p) - Rueck() : -1;
            // While a context menu is open, hover and factors are frozen so the entry the menu
            // belongs to stays highlighted.
            int ziel = menueOffen ? hover : DockZeichner.RuheIndex(liste, mausU, e.DockPx, skala);
            if (!menueOffen) hover = ziel;
            StapelSchweben(ziel);
            float[] ziele = dateiUeber >= 0 ? DockZeichner.Ziele(liste, dateiUeber, e)
                : menueOffen ? (float[])faktoren.Clone() : DockZeichner.Fisch(liste, mausU, e, e.DockPx, skala);
            // Each tick moves every factor by this fraction of the remaining distance. At 0.25 a
            // gap of 1.0 shrinks to 0.75, then 0.5625, and so on, and snaps once it is under 0.01.
            float t = e.ZoomTempo == "schnell" ? 0.45f : e.ZoomTempo == "langsam" ? 0.12f : 0.25f;
            bool fertig = true;
            // On a length mismatch the targets are taken over directly, without easing.
            if (faktoren.Length != ziele.Length) faktoren = (float[])ziele.Clone();
            for (int i = 0; i < ziele.Length; i++)
            {
                float d = ziele[i] - faktoren[i];
                if (Math.Abs(d) < 0.01f) faktoren[i] = ziele[i];
                else { faktoren[i] += d * t; fertig = false; }
            }
            Neuzeichnen();
            // The timer stops only when nothing moves or waits; a pending stack hover keeps it
            // running so the delay can elapse.
            if (fertig && hover < 0 && huepfIndex < 0 && !zieht && stapelWartet < 0) takt.Stop();
        }

        /// <summary>Mit StapelHover öffnet ein Stapel nach StapelVerzoegerung, wenn die Maus auf ihm ruht.</summary>
        private void StapelSchweben(int i)
        {
            var e = einst();
            // Nach dem Schließen öffnet der Stapel erst wieder, wenn die Maus ihn verlassen hat.
            if (rasterFenster == null && i != zuBei) zuBei = -1;
            // Any state that rules out opening cancels the pending hover delay.
            if (!e.StapelHover || zieht || rasterFenster != null || i < 0 || i == zuBei || !liste[i].IstStapel) { stapelWartet = -1; return; }
            // The first tick over a new stack only starts the clock; later ticks on the same index
            // check the delay.
            if (i != stapelWartet) { stapelWartet = i; stapelUhr.Restart(); return; }
            if (stapelUhr.ElapsedMilliseconds >= Math.Max(0, e.StapelVerzoegerung)) { stapelWartet = -1; RasterAuf(i); }
        }

        /// <summary>Der Eintrag unter dem Punkt im Fenster, nach den gezeichneten Feldern, oder -1.</summary>
        private int Treffer(Point p)
        {
            for (int i = 0; i < felder.Length; i++) if (felder[i].Contains(p)) return i;
            return -1;
        }

        // ---------------------------------------------------------------- Maus

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!takt.Enabled) takt.Start();
            // Only a left-button drag of a pinned entry, or of an empty spot on the desktop dock,
            // goes on, and never while the dock is locked.
            if (e.Button != MouseButtons.Left || ziehIndex < 0 && !schiebt || einst().Gesperrt) return;
            var ds = SystemInformation.DragSize;
            // The system drag threshold separates a click from a drag; once crossed, zieht stays
            // true until the button is released.
            if (!zieht && (Math.Abs(e.X - ziehStart.X) > ds.Width || Math.Abs(e.Y - ziehStart.Y) > ds.Height)) zieht = true;
            if (!zieht) return;
            if (schiebt) { Schieben(e.Location); return; }
            // Überschreitet der Zeiger die Mitte eines anderen Symbols, wandert das gegriffene dorthin.
            var eintraege = einst().Eintraege;
            float u = Entlang(e.Location);
            // Only pinned entries, the first Eintraege.Count fields, take part, so running
            // programs listed after them are never reordered. The first field whose middle the
            // pointer has crossed wins, so a fast move can jump several places at once.
            for (int i = 0; i < Math.Min(felder.Length, eintraege.Count); i++)
            {
                if (i == ziehIndex) continue;
                float mitte = DockZeichner.Waagrecht(kante) ? felder[i].X + felder[i].Width / 2 : felder[i].Y + felder[i].Height / 2;
                if ((i < ziehIndex && u < mitte) || (i > ziehIndex && u > mitte))
                {
                    var x = eintraege[ziehIndex];
                    eintraege.RemoveAt(ziehIndex);
                    eintraege.Insert(i, x);
                    // liste is rebuilt from the reordered entries so hover and the grabbed index
                    // point at the moved entry; felder catch up with the repaint.
                    liste = Liste(einst());
                    ziehIndex = hover = i;
                    Neuzeichnen();
                    return;
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            gedrueckt = true;
            zieht = false;
            int i = Treffer(e.Location);
            // Only pinned entries can be grabbed; a hit on a running program beyond the pinned
            // list gives -1.
            ziehIndex = i < einst().Eintraege.Count ? i : -1;
            // Pressing empty space on the desktop dock moves the whole dock instead.
            schiebt = i < 0 && einst().DockKante == "desktop";
            ziehStart = e.Location;
            Neuzeichnen();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            gedrueckt = schiebt = false;
            // Releasing after a drag only ends it and reports the new order; the entry is not
            // opened.
            if (zieht)
            {
                zieht = false;
                ziehIndex = -1;
                Neuzeichnen();
                Geaendert?.Invoke();
                return;
            }
            ziehIndex = -1;
            int i = Treffer(e.Location);
            // Uses the fields from the last paint; a release outside them or on a separator only
            // repaints.
            Eintrag x = i >= 0 && i < liste.Count ? liste[i] : null;
            if (e.Button == MouseButtons.Left)
            {
                if (x == null || x.IstTrenner) { Neuzeichnen(); return; }
                if (x.IstStapel) { RasterAuf(i); return; }
                // The bounce is armed before the launch and plays whether or not the launch
                // succeeds.
                if (einst().Huepfen) { huepfIndex = i; huepfUhr.Restart(); if (!takt.Enabled) takt.Start(); }
                Oeffnen(x, (ModifierKeys & Keys.Shift) != 0);
            }
            else if (e.Button == MouseButtons.Right)
            {
                hover = i;
                ContextMenuStrip m = Kontextmenue(x);
                menueOffen = true;
                // The menu is disposed through BeginInvoke, after the Closed handler has returned;
                // closing also unfreezes hover and resumes the animation.
                m.Closed += (a, b) => { menueOffen = false; BeginInvoke(new Action(m.Dispose)); if (!takt.Enabled) takt.Start(); };
                m.Show(this, e.Location);
            }
            Neuzeichnen();
        }

        /// <summary>Das Dock auf dem Desktop folgt dem Zeiger; DockX, DockY sind die Mitte als Anteil des Bildschirms.</summary>
        private void Schieben(Point p)
        {
            var e = einst();
            // The new centre is the old centre plus the pointer's offset since the press, as a
            // screen fraction: on a 1920-wide screen at 0, a 400-wide dock at 760 dragged 96
            // pixels right gives (760+200+96)/1920 = 0.55.
            e.DockX = (platz.X + platz.Width / 2 + p.X - ziehStart.X - bildschirm.X) / (double)bildschirm.Width;
            e.DockY = (platz.Y + platz.Height / 2 + p.Y - ziehStart.Y - bildschirm.Y) / (double)bildschirm.Height;
            Vermessen(e);
            Neuzeichnen();
        }

        /// <summary>Startet den Eintrag, oder holt mit LaufendHolen sein offenes Fenster nach vorn (Umschalt startet neu).</summary>
        private void Oeffnen(Eintrag x, bool neu)
        {
            // With LaufendHolen, a successful switch to an existing window ends here; Shift, or a
            // false result, falls through to a normal start.
            if (!neu && einst().LaufendHolen && !string.IsNullOrEmpty(x.Ziel) && Programmfenster.Umschalten(x.Ziel)) return;
            // A failed start shows a warning naming the target instead of letting the exception
            // escape.
            try { Symbole.Starten(x); }
            catch { LanvedorMeldung.Show(Texte.Get("fehlt", x.Ziel), "DalnoNia", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }

        // ---------------------------------------------------------------- Stapel

        private void RasterAuf(int i)
        {
            // Only one grid exists at a time; zuBei marks this stack so hovering does not reopen
            // it straight after closing.
            RasterZu();
            zuBei = i;
            Eintrag stapel = liste[i];
            var e = einst();
            // The grid's close callback goes through BeginInvoke, so the form is not disposed
            // inside its own event.
            var raster = new Stapelraster(stapel, thema(), skala, bildschirm.Size, x => Oeffnen(x, false), () => BeginInvoke(new Action(RasterZu)));
            var f = new Form
            {
                FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual,
                TopMost = true, ClientSize = raster.Size, BackColor = thema().Bg, KeyPreview = true
            };
            f.Controls.Add(raster);
            // Über (unter, neben) dem Symbol, zur Bildschirmmitte hin, und ganz auf dem Bildschirm;
            // öffnet sich darin ein Ordner, folgt das Fenster seiner neuen Größe.
            RectangleF feld = i < felder.Length ? felder[i] : RectangleF.Empty;
            // The anchor is the centre of the icon in screen coordinates; without a field it falls
            // back to the window origin.
            Point mitte = PointToScreen(new Point((int)(feld.X + feld.Width / 2), (int)(feld.Y + feld.Height / 2)));
            Action legen = () =>
            {
                int x0 = mitte.X - raster.Width / 2, y0 = mitte.Y - raster.Height / 2;
                // Across the edge the grid sits just outside the dock window; along it, it is
                // centred on the icon, then clamped to the screen.
                if (kante == 3) y0 = platz.Top - raster.Height; else if (kante == 1) y0 = platz.Bottom;
                else if (kante == 0) x0 = platz.Right; else if (kante == 2) x0 = platz.Left - raster.Width;
                f.Bounds = new Rectangle(Math.Max(bildschirm.Left, Math.Min(bildschirm.Right - raster.Width, x0)),
                                         Math.Max(bildschirm.Top, Math.Min(bildschirm.Bottom - raster.Height, y0)), raster.Width, raster.Height);
            };
            legen();
            raster.Resize += (a, b) => legen();
            // Losing focus closes the grid, deferred until the deactivation has finished.
            f.Deactivate += (a, b) => BeginInvoke(new Action(RasterZu));
            f.KeyDown += (a, b) => { if (b.KeyCode == Keys.Escape) RasterZu(); };
            rasterFenster = f;
            f.Show();
            f.Activate();
        }

        private void RasterZu()
        {
            if (rasterFenster == null) return;
            Form f = rasterFenster;
            // The field is cleared before Close, so a Deactivate raised by closing finds nothing
            // left to close.
            rasterFenster = null;
            if (!f.IsDisposed) { f.Close(); f.Dispose(); }
            if (!takt.Enabled && Visible) takt.Start();
        }

        // ---------------------------------------------------------------- Dateien

        protected override void OnDragEnter(DragEventArgs e)
        {
            // Only file lists are accepted; any other dragged data is refused.
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) { e.Effect = DragDropEffects.None; return; }
            int i = Treffer(PointToClient(new Point(e.X, e.Y)));
            // A changed target restarts the animation so the icon under the dragged files grows.
            if (i != dateiUeber) { dateiUeber = i; if (!takt.Enabled) takt.Start(); }
            // Auf den Papierkorb geht es auch im gesperrten Dock.
            bool papierkorb = i >= 0 && i < liste.Count && Papierkorb.Ist(liste[i]);
            // Files dropped on the recycle bin are moved; anywhere else they are copied into the
            // dock unless it is locked.
            e.Effect = papierkorb ? DragDropEffects.Move : einst().Gesperrt ? DragDropEffects.None : DragDropEffects.Copy;
        }

        protected override void OnDragLeave(EventArgs e)
        {
            dateiUeber = -1;
            if (!takt.Enabled) takt.Start();
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            dateiUeber = -1;
            // Files released off every field get index -1 and are appended.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] dateien)
                Ablegen(dateien, Treffer(PointToClient(new Point(e.X, e.Y))));
        }

        /// <summary>
        /// Dateien, abgelegt auf Eintrag index (-1: freie Fläche): auf dem Papierkorb dorthin
        /// verschoben, auf einem Stapel in ihn hinein, auf einem Eintrag davor, sonst ans Ende.
        /// </summary>
        internal void Ablegen(string[] dateien, int index)
        {
            // A running program shown after the pinned list is not in Eintraege, so files dropped
            // on it are appended at the end.
            Eintrag ziel = index >= 0 && index < liste.Count ? liste[index] : null;
            if (ziel != null && Papierkorb.Ist(ziel)) { Papierkorb.Verschieben(dateien, Handle, false); return; }
            var e = einst();
            if (e.Gesperrt) return;
            var eintraege = e.Eintraege;
            foreach (string d in dateien)
            {
                var neu = new Eintrag { Name = Hauptfenster.NameVon(d), Ziel = d };
                if (ziel != null && ziel.IstStapel) (ziel.Kinder ?? (ziel.Kinder = new List<Eintrag>())).Add(neu);
                else if (ziel != null && eintraege.Contains(ziel)) eintraege.Insert(eintraege.IndexOf(ziel), neu);
                else eintraege.Add(neu);
            }
            Geaendert?.Invoke();
        }

        // ---------------------------------------------------------------- Kontextmenü

        /// <summary>Das Kontextmenü für einen Eintrag oder, mit null, für die freie Fläche.</summary>
        public ContextMenuStrip KontextmenueProbe(Eintrag eintrag) => Kontextmenue(eintrag);

        private ContextMenuStrip Kontextmenue(Eintrag x)
        {
            var e = einst();
            var th = thema();
            // The menu font scales with DPI: 12 pixels at scale 1, 18 at 1.5.
            var m = new ContextMenuStrip { Renderer = new LanvedorMenue(th), ShowImageMargin = false, Font = new Font("Segoe UI", 12f * skala, GraphicsUnit.Pixel) };
            // unter gives submenus the same renderer, without an image margin, as the top menu.
            Func<ToolStripMenuItem, ToolStripMenuItem> unter = it =>
            {
                if (it.DropDown is ToolStripDropDownMenu d) { d.Renderer = new LanvedorMenue(th); d.ShowImageMargin = false; }
                return it;
            };
            bool wechselbar = !e.Gesperrt;
            // imDock is false for running programs that are shown but not pinned; they get a keep
            // item instead of the edit items.
            bool imDock = x != null && e.Eintraege.Contains(x);
            if (x != null)
            {
                m.Items.Add(new ToolStripMenuItem(x.IstTrenner ? Texte.Get("trenner") : x.Name) { Enabled = false });
                string ziel = Environment.ExpandEnvironmentVariables(x.Ziel ?? "");
                bool datei = File.Exists(ziel), ordner = !x.IstStapel && Directory.Exists(ziel);
                // The content item looks the entry up by its index at click time, since liste may
                // have changed since the menu was built.
                if (x.IstStapel || ordner) m.Items.Add(Texte.Get("k_inhalt"), null, (a, b) => RasterAuf(liste.IndexOf(x)));
                if (!x.IstStapel && !x.IstTrenner) m.Items.Add(Texte.Get("k_oeffnen"), null, (a, b) => Oeffnen(x, true));
                // Elevated start is offered only for existing files ending in exe, lnk, bat or
                // cmd, using the shell runas verb; any failure, a declined prompt included, is
                // ignored.
                if (datei && (ziel.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || ziel.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) || ziel.EndsWith(".bat", StringComparison.OrdinalIgnoreCase) || ziel.EndsWith(".cmd", StringComparison.OrdinalIgnoreCase)))
                    m.Items.Add(Texte.Get("k_admin"), null, (a, b) => { try { Process.Start(new ProcessStartInfo(ziel) { UseShellExecute = true, Verb = "runas" }); } catch { } });
                if (datei) m.Items.Add(Texte.Get("k_ort"), null, (a, b) => { try { Process.Start("explorer.exe", "/select,\"" + ziel + "\""); } catch { } });
                if (ordner) m.Items.Add(Texte.Get("k_explorer"), null, (a, b) => { try { Process.Start("explorer.exe", "\"" + ziel + "\""); } catch { } });
                // Close windows appears only if windows of this target already exist when the menu
                // is built.
                if (!x.IstStapel && !x.IstTrenner && ziel != "" && Programmfenster.Von(ziel).Count > 0)
                    m.Items.Add(Texte.Get("k_fenster_zu"), null, (a, b) => Programmfenster.Schliessen(ziel));
                if (!imDock && !x.IstTrenner)
                    m.Items.Add(Texte.Get("k_behalten"), null, (a, b) => { e.Eintraege.Add(new Eintrag { Name = x.Name, Ziel = x.Ziel }); Geaendert?.Invoke(); });
                if (Shellmenue.Passt(x))
                    m.Items.Add(Texte.Get("k_windows"), null, (a, b) => Shellmenue.Zeigen(x.Ziel, Cursor.Position, new List<(string, Action)>()));
                if (imDock && wechselbar)
                {
                    m.Items.Add(new ToolStripSeparator());
                    if (!x.IstTrenner) m.Items.Add(Texte.Get("k_symbol"), null, (a, b) => Bearbeiten?.Invoke("symbol", x));
                    if (!x.IstTrenner) m.Items.Add(Texte.Get("k_umbenennen"), null, (a, b) => Bearbeiten?.Invoke("umbenennen", x));
                    m.Items.Add(Texte.Get("k_entfernen"), null, (a, b) => Bearbeiten?.Invoke("entfernen", x));
                }
                m.Items.Add(new ToolStripSeparator());
            }
            // Auf einem Stapel kommt Neues in ihn hinein.
            Eintrag in_ = x != null && x.IstStapel && imDock ? x : null;
            var hinzu = unter(new ToolStripMenuItem(in_ != null ? Texte.Get("k_in_ordner", x.Name) : Texte.Get("k_hinzu")) { Enabled = wechselbar });
            foreach (var (text, was) in new[] { ("programm", "programm"), ("ordner", "ordner"), ("schnell", "schnell"), ("stapel", "stapel"), ("laufwerk", "laufwerk"), ("k_trenner", "trenner") })
                hinzu.DropDownItems.Add(Texte.Get(text), null, (a, b) => Bearbeiten?.Invoke("hinzu:" + was, in_));
            m.Items.Add(hinzu);

            var dock = unter(new ToolStripMenuItem(Texte.Get("dock_menue")));
            var groesse = unter(new ToolStripMenuItem(Texte.Get("k_groesse")));
            foreach (int px in new[] { 32, 40, 48, 56, 64, 72, 96 })
                groesse.DropDownItems.Add(new ToolStripMenuItem(px + " px", null, (a, b) => { e.DockPx = px; Geaendert?.Invoke(); }) { Checked = e.DockPx == px });
            dock.DropDownItems.Add(groesse);
            var aussehen = unter(new ToolStripMenuItem(Texte.Get("k_aussehen")));
            aussehen.DropDownItems.Add(new ToolStripMenuItem(Texte.Get("k_hg_durch"), null, (a, b) => { e.Hintergrund = e.Hintergrund == "keiner" ? "design" : "keiner"; Geaendert?.Invoke(); }) { Checked = e.Hintergrund == "keiner" });
            aussehen.DropDownItems.Add(new ToolStripMenuItem(Texte.Get("k_rahmen_an"), null, (a, b) => { e.Rahmen = !e.Rahmen; Geaendert?.Invoke(); }) { Checked = e.Rahmen });
            aussehen.DropDownItems.Add(Texte.Get("k_rahmen_farbe"), null, (a, b) => Bearbeiten?.Invoke("einstellungen", null));
            dock.DropDownItems.Add(aussehen);
            var position = unter(new ToolStripMenuItem(Texte.Get("dock_position")));
            foreach (var (wert, text) in DockKanten())
                position.DropDownItems.Add(new ToolStripMenuItem(text, null, (a, b) => { e.DockKante = wert; Geaendert?.Invoke(); }) { Checked = (e.DockKante ?? "oben") == wert });
            dock.DropDownItems.Add(position);
            dock.DropDownItems.Add(new ToolStripMenuItem(Texte.Get("dock_vorn"), null, (a, b) => { e.DockEbene = e.DockEbene == "hinten" ? "vorn" : "hinten"; Geaendert?.Invoke(); }) { Checked = e.DockEbene != "hinten" });
            dock.DropDownItems.Add(new ToolStripMenuItem(Texte.Get("dock_auto"), null, (a, b) => { e.DockAnzeige = e.DockAnzeige == "fest" ? "auto" : "fest"; Geaendert?.Invoke(); }) { Checked = e.DockAnzeige != "fest" });
            dock.DropDownItems.Add(new ToolStripSeparator());
            dock.DropDownItems.Add(Texte.Get("dock_einstellungen"), null, (a, b) => Bearbeiten?.Invoke("dock", null));
            m.Items.Add(dock);
            m.Items.Add(new ToolStripSeparator());
            m.Items.Add(Texte.Get("k_einstellungen"), null, (a, b) => Bearbeiten?.Invoke("einstellungen", null));
            m.Items.Add(Texte.Get("oeffnen"), null, (a, b) => OeffnenGewuenscht?.Invoke());
            m.Items.Add(Texte.Get("beenden"), null, (a, b) => BeendenGewuenscht?.Invoke());
            return m;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposal releases the edge reservation and closes any grid before the timers are
                // disposed.
                Reservieren(false);
                RasterZu();
                takt.Dispose(); wache.Dispose(); laufTakt.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
