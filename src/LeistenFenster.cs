/*
 * Shows a row of launcher entries as a borderless, layered, topmost tool window that never takes
 * focus, and magnifies the icons near the mouse pointer. A 15 ms timer runs Schritt, which reads
 * the cursor, works out a target scale per entry, eases faktoren toward it and repaints through
 * Neuzeichnen. Neuzeichnen also stores the hit rectangles in felder, which Treffer, UnterSymbol,
 * drag reordering and menu placement then use. Open menus (own context menus, stack menus opened
 * by click or hover, and the shell menu) hold the zoom still through festIndex and the static
 * MenueOffen flag, and a 100 ms watch timer closes them once the pointer has stayed away long
 * enough. A 3 s timer collects the running executables in the background, and file drops add
 * entries or are passed to Papierkorb; edits are reported through events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>
    /// Die Schwimmleiste: ein transparenter Streifen. Das Fenster hat die Größe der
    /// maximalen Vergrößerung; die Leiste selbst sitzt an einer Kante davon.
    /// </summary>
    internal sealed class LeistenFenster : Form
    {
        /// <summary>Offene Menüs aller Leisten in diesem Prozess.</summary>
        private static readonly HashSet<ToolStripDropDown> offeneMenues = new HashSet<ToolStripDropDown>();
        /// <summary>Wann zuletzt Dateien über die Leiste gezogen wurden.</summary>
        private static DateTime ziehtSeit = DateTime.MinValue;
        /// <summary>
        /// Prozesse bekannter Dock-Programme, über die sich die Leiste wieder legt.
        /// </summary>
        internal static readonly HashSet<string> DockProzesse = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "RocketDock.exe", "ObjectDock.exe", "Nexus.exe", "CircleDock.exe",
            "XWindowsDock.exe", "WinLaunch.exe", "Aqua Dock.exe",
        };

        /// <summary>Ist ein Menü der Leiste oder der Shell offen, oder werden gerade Dateien gezogen?</summary>
        public static bool MenueOffen
        {
            get
            {
                // Disposed or hidden menus are dropped first, so a menu that is no longer visible
                // stops counting even if its Closed handler never removed it.
                offeneMenues.RemoveWhere(m => m.IsDisposed || !m.Visible);
                // A file drag counts as open for 15 s after the last drag event: last DragOver 10
                // s ago gives 10 < 15, so true. After a reset to MinValue the difference is huge
                // and this term is false.
                return offeneMenues.Count > 0 || shellMenueOffen || (DateTime.Now - ziehtSeit).TotalSeconds < 15;
            }
        }
        /// <summary>
        /// Set only in Schritt, and only when the labels setting Beschriftung is off.
        /// </summary>
        private readonly ToolTip tipp = new ToolTip { InitialDelay = 400, ShowAlways = true };

        /// <summary>
        /// Raised with ZielFenster from the exclusion item of the context menu.
        /// </summary>
        public event Action<IntPtr> Ausschliessen;
        /// <summary>
        /// Drives Schritt. It is started by mouse moves, drag events, closed menus and hops, and it
        /// stops itself once the zoom has settled and nothing is hovered.
        /// </summary>
        private readonly Timer takt = new Timer { Interval = 15 };
        private readonly Func<Einstellungen> einst;
        private readonly Func<Thema> thema;
        private int hover = -1;
        /// <summary>
        /// Current magnification per entry, where 1 is rest size; ZeigenBei, Neuzeichnen and
        /// Schritt resize it whenever the entry count changes.
        /// </summary>
        private float[] faktoren = new float[0];
        /// <summary>
        /// Entry rectangles in client coordinates as returned by the last LeistenZeichner.Malen;
        /// every hit test reads them, so they are only as current as the last repaint.
        /// </summary>
        private RectangleF[] felder = new RectangleF[0];
        private bool gedrueckt;
        /// <summary>
        /// Multiplies every pixel size; ZeigenBei repaints when it differs from gezeichneteSkala.
        /// </summary>
        public float Skala = 1f;
        /// <summary>
        /// Window whose process name the context menu offers for exclusion.
        /// </summary>
        public IntPtr ZielFenster = IntPtr.Zero;
        public string Ausrichtung;           // "links" | "mitte" | "rechts"
        private Point basis;                 // Position für die Ruhegröße
        private readonly Timer laufTakt = new Timer { Interval = 3000 };
        private HashSet<string> laufend = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// True while a process scan is running, so timer ticks do not start overlapping scans.
        /// </summary>
        private bool laufSucht;
        /// <summary>
        /// Entry that is currently hopping, or -1; Hub resets it after 520 ms.
        /// </summary>
        private int huepfIndex = -1;
        private readonly Stopwatch huepfUhr = new Stopwatch();
        private Point ziehStart;
        private bool zieht;
        const int WS_EX_LAYERED = 0x80000;
        /// <summary>
        /// Entry pressed with the left button, or -1. During a drag it follows the entry to its new
        /// position.
        /// </summary>
        private int ziehIndex = -1;
        /// <summary>
        /// Pointer position along the rest-size strip, from RuheU, or -1 outside. It stays frozen
        /// while a menu is open and is -1 while files hover over the bar.
        /// </summary>
        private float mausU = -1f;
        /// <summary>
        /// Last valid mausU. It is kept after the pointer leaves until every factor is back at
        /// rest, so Neuzeichnen keeps anchoring the shrinking bar at the same spot.
        /// </summary>
        private float layoutU = -1f;
        /// <summary>
        /// hoverStapel is the stack waiting out the hover delay, offenerStapel the stack whose
        /// hover menu is open, and nichtWieder a stack whose menu closed after the pointer left;
        /// the pointer must leave that stack before it can reopen.
        /// </summary>
        private int hoverStapel = -1, offenerStapel = -1, nichtWieder = -1;
        private readonly Stopwatch hoverUhr = new Stopwatch();
        private readonly Stopwatch draussenUhr = new Stopwatch();
        /// <summary>
        /// Started at construction; measures the time since the last change of the stable hover
        /// index that Halten uses.
        /// </summary>
        private readonly Stopwatch wechselUhr = Stopwatch.StartNew();
        private float gezeichneteSkala;
        private ContextMenuStrip hoverMenue;
        internal Point? probeCursor;          // Prüflauf: so tut, als stünde der Zeiger hier
        private ToolStripDropDown wacheMenue;
        private Rectangle wacheFeld;
        private readonly Timer menueWache = new Timer { Interval = 100 };
        private readonly Stopwatch menueDraussen = new Stopwatch();
        private static bool shellMenueOffen;
        /// <summary>
        /// Milliseconds the pointer must stay outside both field and menu before WacheSchritt
        /// closes the menu.
        /// </summary>
        internal const int MENUE_FRIST = 650;

        public event Action<string, Eintrag> Bearbeiten;     // "symbol", "umbenennen", "entfernen", "einstellungen", "hinzu:…"
        public event Action OeffnenGewuenscht;
        public event Action Geaendert;
        private int dateiUeber = -1;        // Eintrag, über dem Dateien schweben (gleich wie die Lupe reagiert)
        private int festIndex = -1;         // Eintrag, der wegen eines offenen Menüs groß bleibt

        public LeistenFenster(Func<Einstellungen> einst, Func<Thema> thema)
        {
            // Settings and theme are stored as functions, so every call reads their current values
            // instead of a snapshot.
            this.einst = einst;
            this.thema = thema;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "DalnoNia Leiste";
            // Lets files be dropped on the bar; see the drag handlers below.
            AllowDrop = true;
            takt.Tick += (a, b) => Schritt();
            menueWache.Tick += (a, b) => WacheSchritt();
            laufTakt.Tick += (a, b) => LaufendeNeu();
            // Runs for the whole life of the form; LaufendeNeu returns at once when the bar is
            // hidden or the running dot is turned off.
            laufTakt.Start();
        }

        /// <summary>
        /// Welche Programme laufen gerade – alle paar Sekunden neu ermittelt, im Hintergrund.
        /// </summary>
        private void LaufendeNeu()
        {
            // Skips the tick when hidden, when the setting is off, or when the previous scan has
            // not returned yet.
            if (!Visible || !einst().LaufendPunkt || laufSucht) return;
            laufSucht = true;
            // The scan runs on the thread pool and builds a fresh set there; laufend is only
            // replaced in the continuation.
            System.Threading.Tasks.Task.Run(() =>
            {
                var pfade = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var p in System.Diagnostics.Process.GetProcesses())
                {
                    // Reading MainModule throws for some processes; the empty catch skips those,
                    // and finally disposes each Process either way.
                    try { var f = p.MainModule?.FileName; if (!string.IsNullOrEmpty(f)) pfade.Add(f); }
                    catch { } finally { p.Dispose(); }
                }
                return pfade;
            }).ContinueWith(r =>
            {
                laufSucht = false;
                // A failed scan, or a form disposed meanwhile, keeps the old set.
                if (r.Status != System.Threading.Tasks.TaskStatus.RanToCompletion || IsDisposed) return;
                // SetEquals ignores order, so only a real change in running paths triggers a
                // repaint.
                var neu = !r.Result.SetEquals(laufend);
                laufend = r.Result;
                // Nur bei einer Änderung neu zeichnen.
                if (neu) Neuzeichnen();
            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Läuft das Programm des Eintrags gerade (nach dem vollen Pfad der .exe)?
        /// </summary>
        private bool Laeuft(Eintrag x)
        {
            // Only targets ending in .exe can show as running. Environment variables in Ziel are
            // expanded before the lookup, and the set compares case-insensitively.
            if (string.IsNullOrEmpty(x.Ziel) || !x.Ziel.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) return false;
            return laufend.Contains(Environment.ExpandEnvironmentVariables(x.Ziel));
        }

        /// <summary>Der Hub-Versatz je Eintrag in Pixeln.</summary>
        private float[] Hub()
        {
            // Every entry gets 0 except the hopping one.
            var hub = new float[einst().Eintraege.Count];
            if (huepfIndex < 0 || huepfIndex >= hub.Length) return hub;
            // t runs from 0 to 1 over 520 ms; at 1 the hop ends and huepfIndex goes back to -1.
            var t = huepfUhr.Elapsed.TotalMilliseconds / 520;   // ein kurzer Sprung
            if (t >= 1) { huepfIndex = -1; return hub; }
            // Zwei Sprünge, der zweite niedriger.
            var z = Math.Abs(Math.Sin(t * Math.PI * 2)) * (t < 0.5 ? 1 : 0.45);
            // Example: at t = 0.25, |sin(π/2)| = 1, so the lift is 9 × Skala px; at t = 0.75 it is
            // 0.45 × 9 = 4.05 × Skala px. Since the sine is 0 at t = 0.5, the switch to the lower
            // bounce is smooth.
            hub[huepfIndex] = (float)(z * 9 * Skala);
            return hub;
        }

        protected override CreateParams CreateParams
        {
            get
            {
                // Adds the layered, no-activate, topmost and tool-window styles, so the bar floats
                // above other windows, does not take focus and stays out of Alt+Tab.
                var cp = base.CreateParams;
                cp.ExStyle |= WS_EX_LAYERED | 0x08000000 /*WS_EX_NOACTIVATE*/ | 0x00000008 /*WS_EX_TOPMOST*/ | 0x00000080 /*WS_EX_TOOLWINDOW*/;
                return cp;
            }
        }

        /// <summary>
        /// Together with the WM_MOUSEACTIVATE handling below, neither showing nor clicking the bar
        /// activates it.
        /// </summary>
        protected override bool ShowWithoutActivation => true;
        protected override void WndProc(ref Message m)
        {
            // Answering MA_NOACTIVATE lets the click through as mouse input without making this
            // the active window.
            if (m.Msg == Native.WM_MOUSEACTIVATE)
            {
                m.Result = (IntPtr)Native.MA_NOACTIVATE;
                return;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Size of the strip itself, from the entries, SymbolPx and Skala, without room for
        /// magnification.
        /// </summary>
        public Size Masse() => LeistenZeichner.Groesse(einst().Eintraege, einst().SymbolPx, Skala);

        /// <summary>Die Leiste samt dem Platz für Vergrößerung und Rand.</summary>
        private Size Fenstergroesse()
        {
            var em = einst();
            var m = Masse();
            // The window is the strip plus LeistenZeichner's extra width and height, so magnified
            // icons and labels fit inside the bitmap.
            return new Size(m.Width + LeistenZeichner.ZusatzBreite(em, Skala),
                            m.Height + LeistenZeichner.ZusatzHoehe(em, Skala));
        }

        /// <summary>Liegt ein Dock über der Leiste? Dann kommt sie wieder nach oben.</summary>
        internal bool VorDocks()
        {
            // A hidden bar, or one without a handle, has nothing to protect.
            if (!Visible || !IsHandleCreated) return false;
            Native.GetWindowRect(Handle, out var rect);
            var s = StreifenAufBildschirm;
            // If the strip rectangle is empty, the whole window rectangle is tested instead.
            if (s.IsEmpty) s = new Rectangle(rect.L, rect.T, rect.W, rect.H);
            return VorDocks(Handle, s);
        }

        /// <summary>Liegt über <paramref name="r"/> ein Dock-Fenster? Dann kommt <paramref name="eigen"/> wieder nach oben.</summary>
        internal static bool VorDocks(IntPtr eigen, Rectangle r)
        {
            // The 2 px margin makes docks that only touch the bar count as covering it.
            r.Inflate(2, 2);
            bool verdeckt = false;
            // EnumWindows walks top-level windows from the top of the Z-order down, so returning
            // false on the own handle ends the walk: only windows above the bar are considered.
            Native.EnumWindows((h, x) =>
            {
                // Nur Fenster über dem eigenen zählen.
                if (h == eigen) return false;
                // Hidden or cloaked windows are skipped and the walk continues.
                if (!Native.IsWindowVisible(h) || Native.Verhuellt(h)) return true;
                if (!DockProzesse.Contains(Symbole.Prozessname(h))) return true;
                Native.GetWindowRect(h, out var rt);
                // The first visible dock window that overlaps ends the walk with verdeckt set.
                if (!rt.Leer && r.IntersectsWith(new Rectangle(rt.L, rt.T, rt.W, rt.H)))
                {
                    verdeckt = true;
                    return false;
                }
                return true;
            }, IntPtr.Zero);
            // Raises the bar above the dock without moving, resizing or activating it.
            if (verdeckt) Native.SetWindowPos(eigen, Native.HWND_TOPMOST, 0, 0, 0, 0, 0x0013 /*SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE*/);
            return verdeckt;
        }

        public void ZeigenBei(int x, int y)
        {
            // Already visible at the same spot and scale with the animation idle: nothing changes,
            // so no repaint. basis is still assigned before the early return.
            var gleich = Visible && basis.X == x && basis.Y == y && gezeichneteSkala == Skala && !takt.Enabled;
            basis = new Point(x, y);
            if (gleich) return;
            // A changed entry count resets every factor to rest size 1.
            if (faktoren.Length != einst().Eintraege.Count)
                faktoren = Enumerable.Repeat(1f, einst().Eintraege.Count).ToArray();
            if (!Visible) Show();
            Neuzeichnen();
            gezeichneteSkala = Skala;
        }

        public void Neuzeichnen()
        {
            // Without a window handle there is nothing to paint into yet.
            if (!IsHandleCreated) return;
            var e = einst();
            if (faktoren.Length != e.Eintraege.Count)
                faktoren = Enumerable.Repeat(1f, e.Eintraege.Count).ToArray();
            var m = Masse();
            var gross = Fenstergroesse();
            // The alignment comes from this instance first, then from the settings, then the
            // default "rechts".
            var aus = Ausrichtung ?? e.Ausrichtung ?? "rechts";
            // Places the larger window so the rest strip sits at basis. With m.Width 300 and
            // gross.Width 500: "links" gives x = basis.X, "rechts" gives basis.X − 200 (right
            // edges line up), and "mitte" gives basis.X − 100.
            int x = aus == "links" ? basis.X : aus == "mitte" ? basis.X + m.Width / 2 - gross.Width / 2 : basis.X + m.Width - gross.Width;
            int y = basis.Y;
            // Die Leiste in ihrer Ruhebreite wird am Fensterrand ausgerichtet, die Symbole
            // daran gezeichnet.
            float ruheW = LeistenZeichner.Breite(e.Eintraege, faktoren, e.SymbolPx, Skala);
            // ax is the right end of a strip of the current width ruheW (computed with the current
            // factors) inside the window: ruheW for "links", half window plus half strip for
            // "mitte", and the window edge for "rechts". Malen draws from this anchor.
            float ax = aus == "links" ? ruheW : aus == "mitte" ? gross.Width / 2f + ruheW / 2f : gross.Width;
            // While the zoom follows the pointer, and not during a reorder drag, the anchor is
            // worked out from layoutU instead.
            if (layoutU >= 0 && !zieht)
            {
                // Der Mauszeiger behält am Fensterrand seinen Anteil der bisherigen Layoutbreite –
                // die Leiste wächst nach links und rechts.
                float vorher = RuheLinks(e, gross.Width) + layoutU
                               - LeistenZeichner.Abbilden(e.Eintraege, faktoren, layoutU, e.SymbolPx, Skala);
                // vorher is the left end that puts the point Abbilden reports for layoutU at the
                // window x that layoutU has at rest. Example: rest left 100, layoutU 40, Abbilden
                // 60 gives vorher 80, and with ruheW 350, ax = 430. The clamp keeps the strip
                // inside the window.
                ax = Math.Max(ruheW, Math.Min(gross.Width, vorher + ruheW));
            }
            // A premultiplied ARGB bitmap the size of the whole window, cleared to transparent so
            // everything outside the drawing stays see-through.
            using (var bmp = new Bitmap(gross.Width, gross.Height, PixelFormat.Format32bppPArgb))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Transparent);
                    // Malen both draws and returns the new field rectangles. Hover is passed as -1
                    // while an entry is fixed by a menu, the pressed look is dropped during a
                    // drag, the dragged index is passed only while dragging, and Laeuft is handed
                    // over as the running-dot test.
                    felder = LeistenZeichner.Malen(g, ax, 0, e.Eintraege, e, Skala, thema(), faktoren,
                        festIndex >= 0 ? -1 : hover, gedrueckt && !zieht, true, Hub(), Laeuft, zieht ? ziehIndex : -1);
                }
                // The bitmap only lives inside this using block, so it is disposed right after
                // Schicht.Setzen.
                Schicht.Setzen(this, bmp, new Point(x, y));
            }
            // Every repaint raises the bar to the top again without moving or activating it.
            Native.SetWindowPos(Handle, Native.HWND_TOPMOST, 0, 0, 0, 0, 0x0013 /*SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE*/);
        }

        /// <summary>Der linke Rand der Leiste in Ruhegröße, im Fenster gemessen.</summary>
        private float RuheLinks(Einstellungen e, int fensterBreite)
        {
            // Always uses factor 1 for every entry, so the result is the rest-size left edge
            // whatever the zoom state.
            float ruheW = LeistenZeichner.Breite(e.Eintraege,
                Enumerable.Repeat(1f, e.Eintraege.Count).ToArray(), e.SymbolPx, Skala);
            var aus = Ausrichtung ?? e.Ausrichtung ?? "rechts";
            // Example: "mitte" with a 500 px window and ruheW 300 gives a left edge of 100.
            return aus == "links" ? 0 : aus == "mitte" ? fensterBreite / 2f - ruheW / 2f : fensterBreite - ruheW;
        }

        /// <summary>Der Zeigerwert entlang der Leiste in Ruhegröße, oder -1 außerhalb.</summary>
        private float RuheU(Point p)
        {
            var e = einst();
            int fensterBreite = Fenstergroesse().Width;
            int slot = LeistenZeichner.Slot(e.SymbolPx, Skala);
            float ruheW = LeistenZeichner.Breite(e.Eintraege,
                Enumerable.Repeat(1f, e.Eintraege.Count).ToArray(), e.SymbolPx, Skala);
            // Solange die Lupe wirkt, zählt auch die Höhe der vergrößerten Symbole.
            float hZoom = mausU >= 0 ? e.SymbolPx * Skala * (Math.Max(100, e.Zoom) / 100f - 1f) : 0;
            float h = slot + hZoom;
            float ruhe = p.X - RuheLinks(e, fensterBreite);
            // Allows 2 px above the window; anything outside the rest strip returns -1, which
            // Schritt treats as the pointer having left.
            if (p.Y < -2 || p.Y > h || ruhe < 0 || ruhe > ruheW) return -1;
            return ruhe;
        }

        /// <summary>Ein Stapelmenü ist durch Schweben offen.</summary>
        internal bool HoverMenueOffen => hoverMenue != null && hoverMenue.Visible;

        /// <summary>
        /// Opens stack i as if by hovering and registers it as the hover menu, so HoverAufklappen
        /// then decides when it closes.
        /// </summary>
        internal void ProbeHoverOeffnen(int i)
        {
            var m = StapelOeffnen(i);
            hoverMenue = m;
            offenerStapel = i;
            // The check on hoverMenue == m stops a menu that closes late from clearing a newer
            // one.
            m.Closed += (a, b) => { if (hoverMenue == m) { hoverMenue = null; offenerStapel = -1; } };
        }

        /// <summary>
        /// With -1 only the branch for an already open hover menu has any effect.
        /// </summary>
        internal void ProbeHoverPruefen() => HoverAufklappen(-1);

        /// <summary>Liegt Punkt <paramref name="p"/> (Bildschirm) im Stapelmenü oder einem seiner Untermenüs?</summary>
        private static bool ImMenue(ToolStripDropDown m, Point p)
        {
            // Searches visible submenus recursively through items that have dropdown items.
            if (m == null || !m.Visible) return false;
            if (m.Bounds.Contains(p)) return true;
            foreach (ToolStripItem it in m.Items)
                if (it is ToolStripMenuItem mi && mi.HasDropDownItems && ImMenue(mi.DropDown, p))
                    return true;
            return false;
        }

        private void HoverAufklappen(int h)
        {
            // While a hover menu is open, this branch only decides between keeping and closing it;
            // no other stack opens.
            if (hoverMenue != null)
            {
                // Am Symbol oder im Menü bleibt es offen.
                var an = probeCursor ?? Cursor.Position;
                bool amSymbol = false;
                if (offenerStapel >= 0 && offenerStapel < felder.Length)
                {
                    var gu = felder[offenerStapel];
                    var lo = PointToScreen(Point.Empty);
                    // The keep-open zone spans from the icon top to 6 × Skala below the menu
                    // anchor and is 4 × Skala wider on each side, so the pointer can travel from
                    // the icon into the menu below it.
                    int uy = UnterSymbol(offenerStapel).Y + (int)(6 * Skala);
                    Rectangle br = new Rectangle(lo.X + (int)gu.X - (int)(4 * Skala), lo.Y + (int)gu.Y,
                        (int)gu.Width + (int)(8 * Skala), uy - (int)gu.Y);
                    amSymbol = br.Contains(an);
                }
                if (ImMenue(hoverMenue, an) || amSymbol)
                {
                    draussenUhr.Reset();
                    return;
                }
                // Länger als 600 ms draußen: wieder zuklappen.
                if (!draussenUhr.IsRunning) { draussenUhr.Start(); return; }
                // After more than 600 ms outside, the menu closes and the stack is remembered in
                // nichtWieder, so it does not pop open again while the pointer still rests on it.
                if (draussenUhr.ElapsedMilliseconds > 600) { nichtWieder = offenerStapel; hoverMenue.Close(); hoverMenue = null; offenerStapel = -1; draussenUhr.Reset(); }
                return;
            }
            // Einmal zugeklappt, öffnet es erst nach dem Verlassen des Symbols wieder.
            if (h != nichtWieder) nichtWieder = -1;
            if (h == nichtWieder) { hoverStapel = -1; hoverUhr.Reset(); return; }
            // Resets the wait when stack hover is off, another menu is open, the index is not a
            // stack, or a drag is running.
            if (!einst().StapelHover || MenueOffen || h < 0 || h >= einst().Eintraege.Count
                || !einst().Eintraege[h].IstStapel || zieht) { hoverStapel = -1; hoverUhr.Reset(); return; }
            // A new candidate only starts the clock, and the menu opens on a later tick. Example:
            // with StapelVerzoegerung 400, it opens on the first tick that finds 400 ms or more on
            // the same stack; a negative delay counts as 0.
            if (h != hoverStapel) { hoverStapel = h; hoverUhr.Restart(); return; }
            if (hoverUhr.ElapsedMilliseconds >= Math.Max(0, einst().StapelVerzoegerung))
            {
                hoverUhr.Reset();
                hoverStapel = -1;
                var m = StapelOeffnen(h);
                hoverMenue = m;
                offenerStapel = h;
                m.Closed += (a, b) => { if (hoverMenue == m) { hoverMenue = null; offenerStapel = -1; } };
            }
        }

        private void Schritt()
        {
            // A hidden bar stops its own animation.
            if (!Visible) { takt.Stop(); return; }
            var p = PointToClient(Cursor.Position);
            var em = einst();
            // mausU is frozen while a menu is open, and set to -1 while files hover so the fisheye
            // is off.
            if (!MenueOffen) mausU = dateiUeber >= 0 ? -1 : RuheU(p);
            // Beim geöffneten Menü bleibt die Schwebe stehen – sonst lockert der Mauszeiger darunter
            // die Symbole und das Menü verschiebt sich.
            var ziel = MenueOffen ? festIndex : LeistenZeichner.RuheIndex(em.Eintraege, mausU, em.SymbolPx, Skala);
            // With a menu open, -1 is passed, so no new hover menu can open.
            HoverAufklappen(MenueOffen ? -1 : ziel);
            // Hervorgehoben wird das Ziel der Dateien, sonst das feste oder das Symbol unter dem Zeiger.
            int vorzeigen = dateiUeber >= 0 ? dateiUeber : MenueOffen ? festIndex : ziel;
            // The tooltip only changes when the shown index changes; with labels on, it is left as
            // is here.
            if (vorzeigen != hover)
            {
                hover = vorzeigen;
                if (!einst().Beschriftung)
                    tipp.SetToolTip(this, vorzeigen >= 0 ? einst().Eintraege[vorzeigen].Name : "");
            }
            // Zeigt eine Datei auf ein Feld, wächst dieses Symbol allein, statt einer Schwebe zu folgen.
            var ziele = MenueOffen
                ? (float[])faktoren.Clone()
                : dateiUeber >= 0
                    ? LeistenZeichner.Ziele(einst().Eintraege.Count, dateiUeber, einst())
                    : LeistenZeichner.Fisch(em.Eintraege, mausU, em, Skala);
            // With a menu open the targets are the current factors, so nothing moves; over a
            // dropped file only that entry grows; otherwise the fisheye follows the pointer.
            if (mausU >= 0) layoutU = mausU;
            // fertig bleibt true, solange jeder Schritt unter 0,01 liegt.
            float t = einst().ZoomTempo == "schnell" ? 0.45f : einst().ZoomTempo == "langsam" ? 0.12f : 0.25f;
            // Each tick covers the fraction t of the remaining distance. Example with 0.25, going
            // from 1 to 2: 1.25, 1.4375, 1.578… until the gap drops under 0.01, when the factor
            // snaps to its target.
            bool fertig = true;
            // If the entry count changed, the factors jump straight to their targets.
            if (faktoren.Length != ziele.Length) faktoren = (float[])ziele.Clone();
            for (int i = 0; i < ziele.Length; i++)
            {
                float d = ziele[i] - faktoren[i];
                if (Math.Abs(d) < 0.01f) faktoren[i] = ziele[i];
                else { faktoren[i] += d * t; fertig = false; }
            }
            // Erst wenn die Symbole wieder die Ruhegröße haben, ist der Randwert unwirksam.
            if (fertig && mausU < 0 && !MenueOffen) layoutU = -1;
            // Repaints on every tick, including the last one that reaches the targets.
            Neuzeichnen();
            // The timer stops only when the zoom has settled, nothing is hovered, the pointer is
            // outside, no hop or drag is running and no hover menu is open.
            if (fertig && hover < 0 && mausU < 0 && huepfIndex < 0 && !zieht && hoverMenue == null) takt.Stop();
        }

        /// <summary>
        /// Welcher Eintrag unter dem Zeiger ist – mit Halt des letzten, solange er nur am Rand kratzt.
        /// </summary>
        internal static int Halten(int alt, int roh, bool nochImAltenFeld, long msSeitWechsel)
        {
            // Examples: old 3, new 4 while the pointer is still inside the enlarged field 3 gives
            // 3; outside it but only 50 ms after the last change still gives 3; from 90 ms on it
            // gives 4. A new value of -1 outside the old field is returned at once.
            if (roh == alt) return alt;
            if (alt >= 0 && nochImAltenFeld) return alt;
            // Übergang zwischen zwei Feldern in einem Zug: kurz hängen, sonst flackert die
            // Beschriftung.
            if (alt >= 0 && roh >= 0 && msSeitWechsel < 90) return alt;
            return roh;
        }

        private int Stabil(Point p)
        {
            int roh = Treffer(p);
            bool alt = hover >= 0 && hover < felder.Length && RectangleF.Inflate(felder[hover], 2 * Skala, 3 * Skala).Contains(p);
            int h = Halten(hover, roh, alt, wechselUhr.ElapsedMilliseconds);
            if (h != hover) wechselUhr.Restart();
            return h;
        }

        /// <summary>Der Punkt direkt unter einem Symbol, an dem sein Menü aufgeht.</summary>
        private Point UnterSymbol(int i)
        {
            var e = einst();
            var r = felder[i];
            var slot = LeistenZeichner.Slot(e.SymbolPx, Skala);
            // Height below the field top: the larger of the slot and the magnified icon plus half
            // the slot padding. If Slot returned 64 with SymbolPx 48, Skala 1 and factor 1.5, that
            // is 72 + 8 = 80, so the point is r.Y + 84 at the field's left edge.
            float ych = Math.Max(slot, e.SymbolPx * Skala * Math.Max(1f, i < faktoren.Length ? faktoren[i] : 1f)
                        + (slot - e.SymbolPx * Skala) / 2f);
            return new Point((int)r.Left, (int)(r.Y + ych + 4 * Skala));
        }

        /// <summary>
        /// Sorgt dafür, dass ein offenes Menü wieder verschwindet, sobald der Zeiger
        /// Eintragsfeld und Menü eine Weile verlassen hat.
        /// </summary>
        private void WacheStarten(ToolStripDropDown m, int i)
        {
            // Null when the watched menu is the shell menu; then only shellMenueOffen and the
            // pointer decide.
            wacheMenue = m;
            var lo = PointToScreen(Point.Empty);
            // The guarded area is the entry's field from its top to just below the menu anchor.
            // Without a valid index it is a square of 48 × Skala around the cursor.
            wacheFeld = i >= 0 && i < felder.Length
                ? new Rectangle(lo.X + (int)felder[i].X, lo.Y + (int)felder[i].Y,
                                (int)felder[i].Width, UnterSymbol(i).Y - (int)felder[i].Y + 2)
                : Rectangle.Inflate(new Rectangle(Cursor.Position, Size.Empty), (int)(24 * Skala), (int)(24 * Skala));
            menueDraussen.Reset();
            // The clock is reset before the watch starts, so time outside from an earlier menu
            // does not carry over.
            menueWache.Start();
        }

        private void WacheSchritt()
        {
            // Kein Menü mehr offen: die Wache endet.
            if (!shellMenueOffen && (wacheMenue == null || wacheMenue.IsDisposed || !wacheMenue.Visible))
            {
                // Neither the shell menu flag nor a visible own menu is left, so the watch stops.
                menueWache.Stop();
                wacheMenue = null;
                return;
            }
            var p = Cursor.Position;
            // Native.AufWindowsMenue covers the shell menu, which ImMenue cannot see.
            if (wacheFeld.Contains(p) || Native.AufWindowsMenue(p) || ImMenue(wacheMenue, p))
            {
                menueDraussen.Reset();                // auf dem Eintrag oder im Menü
                return;
            }
            // The first tick outside starts the clock; the menu closes once MENUE_FRIST (650 ms)
            // has passed, about seven ticks of 100 ms.
            if (!menueDraussen.IsRunning) { menueDraussen.Restart(); return; }
            if (menueDraussen.ElapsedMilliseconds < MENUE_FRIST) return;
            // Lange genug draußen: Menü schließen.
            menueDraussen.Reset();
            // The shell menu is ended through Native.EndMenu; an own menu is closed directly.
            if (shellMenueOffen) Native.EndMenu(); else wacheMenue?.Close();
        }

        /// <summary>Das Symbol, über dem der Punkt steht, oder -1.</summary>
        private int Treffer(Point p)
        {
            var e = einst();
            var slot = LeistenZeichner.Slot(e.SymbolPx, Skala);
            // Fields are checked in order and the first that contains the point wins.
            for (int i = 0; i < felder.Length; i++)
            {
                var r = felder[i];
                // Trefferbereich eines Feldes: seine Breite, in der Höhe bis unter das (vergrößerte) Symbol.
                float ych = Math.Max(slot, e.SymbolPx * Skala * (faktoren.Length > i ? faktoren[i] : 1f)
                            + (slot - e.SymbolPx * Skala) / 2f);
                // The hit area keeps the field's width and reaches from its top to below the
                // possibly magnified icon, so the label area below does not count.
                var bereich = new RectangleF(r.X, r.Y, r.Width, ych);
                if (bereich.Contains(p)) return i;
            }
            return -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Any mouse movement wakes the animation.
            if (!takt.Enabled) takt.Start();
            // Reordering needs the left button held on an entry and an unlocked bar.
            if (e.Button != MouseButtons.Left || ziehIndex < 0 || einst().Gesperrt) return;
            var ds = SystemInformation.DragSize;
            if (!zieht)
            {
                // The drag starts once the pointer moves more than the system drag size along
                // either axis.
                if (Math.Abs(e.X - ziehStart.X) > ds.Width || Math.Abs(e.Y - ziehStart.Y) > ds.Height)
                    zieht = true;
            }
            if (!zieht) return;
            var liste = einst().Eintraege;
            // Überschreitet der Zeiger die Mitte eines anderen Symbols, wandert das gegriffene dorthin.
            for (int i = 0; i < felder.Length; i++)
            {
                if (i == ziehIndex) continue;
                float mitte = felder[i].X + felder[i].Width / 2;
                // An entry moves once the pointer crosses a neighbour's centre. Moving left it
                // jumps to the leftmost field crossed; moving right it advances one field per
                // mouse event, because the loop takes the first match.
                if ((i < ziehIndex && e.X < mitte) || (i > ziehIndex && e.X > mitte))
                {
                    var x = liste[ziehIndex];
                    // This edits the settings list itself; the new order is reported through
                    // Geaendert on mouse up.
                    liste.RemoveAt(ziehIndex);
                    liste.Insert(i, x);
                    ziehIndex = i;
                    hover = i;
                    Neuzeichnen();
                    return;
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            // The press is drawn, and the entry under it becomes the drag candidate.
            gedrueckt = true;
            zieht = false;
            ziehIndex = Treffer(e.Location);
            ziehStart = e.Location;
            Neuzeichnen();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            gedrueckt = false;
            // A finished drag only saves the order; no click action follows.
            if (zieht)
            {
                zieht = false;
                ziehIndex = -1;
                Neuzeichnen();
                Geaendert?.Invoke();                // geänderte Reihenfolge sichern
                return;
            }
            ziehIndex = -1;
            Neuzeichnen();
            int i = Treffer(e.Location);
            var liste = einst().Eintraege;
            if (e.Button == MouseButtons.Left)
            {
                // An empty spot or a separator does nothing on left click.
                if (i < 0 || liste[i].IstTrenner) return;
                var x = liste[i];
                // Stapel hüpfen nicht, sie öffnen ein Menü.
                if (einst().Huepfen && !x.IstStapel) { huepfIndex = i; huepfUhr.Restart(); if (!takt.Enabled) takt.Start(); }
                // Ist das Stapelmenü schon durch Schweben offen, kein zweites öffnen.
                if (x.IstStapel) { if (hoverMenue == null) StapelOeffnen(i); return; }
                // Any other entry is launched through Starten.
                Starten(x);
            }
            else if (e.Button == MouseButtons.Right)
            {
                // A right click on an empty spot passes null, which gives a menu without entry
                // items.
                var x = i >= 0 ? liste[i] : null;
                // Unter dem Symbol aufgehen, sonst am Zeiger.
                var loc = i >= 0 ? UnterSymbol(i) : e.Location;
                // The shell menu is tried first when Shellmenue.Passt allows it; if WindowsMenue
                // returns false, the own context menu is shown.
                if (Shellmenue.Passt(x) && WindowsMenue(x, PointToScreen(loc))) return;
                Zeigen(Kontextmenue(x), loc, i);
            }
        }

        /// <summary>Das Windows-Kontextmenü der Datei mit eigenen Einträgen.</summary>
        private bool WindowsMenue(Eintrag x, Point bildschirm)
        {
            // A locked bar offers no edit items, only settings and open.
            bool wechselbar = !einst().Gesperrt;
            var extra = new List<(string, Action)>();
            if (wechselbar) extra.Add((Texte.Get("k_symbol"), () => Bearbeiten?.Invoke("symbol", x)));
            if (wechselbar) extra.Add((Texte.Get("k_umbenennen"), () => Bearbeiten?.Invoke("umbenennen", x)));
            if (wechselbar) extra.Add((Texte.Get("k_entfernen"), () => Bearbeiten?.Invoke("entfernen", x)));
            if (wechselbar) extra.Add((null, null));
            extra.Add((Texte.Get("k_einstellungen"), () => Bearbeiten?.Invoke("einstellungen", null)));
            extra.Add((Texte.Get("oeffnen"), () => OeffnenGewuenscht?.Invoke()));
            gedrueckt = false;
            festIndex = einst().Eintraege.IndexOf(x);     // sonst klappt die Leiste beim Klick weg
            hover = festIndex;
            Neuzeichnen();
            // The flag is held while Shellmenue.Zeigen runs, so MenueOffen holds the zoom; finally
            // clears it and the fixed entry even if the call throws.
            shellMenueOffen = true;
            WacheStarten(null, festIndex);       // das Windows-Menü hat eine eigene Klasse – nur der Zeiger entscheidet
            try { return Shellmenue.Zeigen(x.Ziel, bildschirm, extra); }
            finally { shellMenueOffen = false; festIndex = -1; if (!takt.Enabled) takt.Start(); }
        }

        private ContextMenuStrip Kontextmenue(Eintrag x)
        {
            var th = thema();
            // A new menu is built on every right click; Zeigen disposes it after it closes.
            var m = new ContextMenuStrip { Renderer = new LanvedorMenue(th), ShowImageMargin = false,
                // Mitskaliert wie die Leiste.
                Font = new Font("Segoe UI", 12f * Skala, GraphicsUnit.Pixel) };
            bool wechselbar = !einst().Gesperrt;
            if (x != null)
            {
                // Überschrift: der Name des Eintrags, nicht anklickbar.
                m.Items.Add(new ToolStripMenuItem(x.IstTrenner ? Texte.Get("trenner") : x.Name) { Enabled = false });
                // Stacks and separators get no open item.
                if (!x.IstStapel && !x.IstTrenner) m.Items.Add(Texte.Get("k_oeffnen"), null, (a, b) => Starten(x));
                if (wechselbar && !x.IstTrenner) m.Items.Add(Texte.Get("k_symbol"), null, (a, b) => Bearbeiten?.Invoke("symbol", x));
                if (wechselbar && !x.IstTrenner) m.Items.Add(Texte.Get("k_umbenennen"), null, (a, b) => Bearbeiten?.Invoke("umbenennen", x));
                if (wechselbar) m.Items.Add(Texte.Get("k_entfernen"), null, (a, b) => Bearbeiten?.Invoke("entfernen", x));
                m.Items.Add(new ToolStripSeparator());
            }
            // On a stack, the add items put new entries into that stack; otherwise ziel is null
            // and they go to the top level.
            var hinzu = new ToolStripMenuItem(x != null && x.IstStapel ? Texte.Get("k_in_ordner", x.Name) : Texte.Get("k_hinzu"));
            Eintrag ziel = x != null && x.IstStapel ? x : null;
            hinzu.DropDownItems.Add(Texte.Get("programm"), null, (a, b) => Bearbeiten?.Invoke("hinzu:programm", ziel));
            hinzu.DropDownItems.Add(Texte.Get("ordner"), null, (a, b) => Bearbeiten?.Invoke("hinzu:ordner", ziel));
            hinzu.DropDownItems.Add(Texte.Get("schnell"), null, (a, b) => Bearbeiten?.Invoke("hinzu:schnell", ziel));
            hinzu.DropDownItems.Add(Texte.Get("stapel"), null, (a, b) => Bearbeiten?.Invoke("hinzu:stapel", ziel));
            hinzu.DropDownItems.Add(Texte.Get("laufwerk"), null, (a, b) => Bearbeiten?.Invoke("hinzu:laufwerk", ziel));
            hinzu.DropDownItems.Add(Texte.Get("k_trenner"), null, (a, b) => Bearbeiten?.Invoke("hinzu:trenner", ziel));
            // A locked bar disables the whole add submenu.
            hinzu.Enabled = wechselbar;
            // The submenu gets the same theme renderer as the menu itself.
            if (hinzu.DropDown is ToolStripDropDownMenu untermenueLeiste) { untermenueLeiste.Renderer = new LanvedorMenue(th); untermenueLeiste.ShowImageMargin = false; }
            m.Items.Add(hinzu);
            m.Items.Add(new ToolStripSeparator());
            m.Items.Add(Texte.Get("k_einstellungen"), null, (a, b) => Bearbeiten?.Invoke("einstellungen", null));
            m.Items.Add(Texte.Get("oeffnen"), null, (a, b) => OeffnenGewuenscht?.Invoke());
            var proz = Symbole.Prozessname(ZielFenster);
            // Only when the target window has a non-empty process name.
            if (proz != "") m.Items.Add(Texte.Get("ausschliessen", proz), null, (a, b) => Ausschliessen?.Invoke(ZielFenster));
            return m;
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            // Copy is offered only for file drops onto an unlocked bar.
            e.Effect = !einst().Gesperrt && e.Data.GetDataPresent(DataFormats.FileDrop)
                ? DragDropEffects.Copy : DragDropEffects.None;
            // An accepted drag keeps MenueOffen true.
            if (e.Effect != DragDropEffects.None) ziehtSeit = DateTime.Now;
        }
        protected override void OnDragLeave(EventArgs e)
        {
            // Ending the drag lifts the hold on MenueOffen and clears the highlight; the timer
            // lets the icons shrink back.
            ziehtSeit = DateTime.MinValue;
            dateiUeber = -1;
            if (!takt.Enabled) takt.Start();
        }
        protected override void OnDragOver(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) { e.Effect = DragDropEffects.None; return; }
            ziehtSeit = DateTime.Now;                // hält MenueOffen wach, solange Dateien schweben
            var liste = einst().Eintraege;
            // Drag coordinates are in screen space and are turned into client coordinates for
            // Treffer.
            int i = Treffer(PointToClient(new Point(e.X, e.Y)));
            if (i != dateiUeber) { dateiUeber = i; if (!takt.Enabled) takt.Start(); }
            // A Papierkorb entry accepts Move even on a locked bar; other targets accept Copy only
            // when unlocked.
            bool papierkorb = i >= 0 && i < liste.Count && Papierkorb.Ist(liste[i]);
            e.Effect = papierkorb ? DragDropEffects.Move : einst().Gesperrt ? DragDropEffects.None : DragDropEffects.Copy;
        }
        protected override void OnDragDrop(DragEventArgs e)
        {
            ziehtSeit = DateTime.MinValue;
            dateiUeber = -1;
            if (!takt.Enabled) takt.Start();       // damit die Felder wieder zurückschrumpfen
            // Data that is not a file list is ignored.
            if (!(e.Data.GetData(DataFormats.FileDrop) is string[] dateien)) return;
            var liste = einst().Eintraege;
            var i = Treffer(PointToClient(new Point(e.X, e.Y)));
            var ziel = i >= 0 && i < liste.Count ? liste[i] : null;
            // Drops on a Papierkorb entry go to Papierkorb.Verschieben and add nothing, locked or
            // not.
            if (ziel != null && Papierkorb.Ist(ziel)) { Papierkorb.Verschieben(dateien, Handle, false); return; }
            if (einst().Gesperrt) return;
            foreach (var d in dateien)
            {
                var neu = new Eintrag { Name = Hauptfenster.NameVon(d), Ziel = d };
                // On a stack the files are appended to its children, and the list is created if
                // null. On another entry each file is inserted before it, which keeps their order:
                // a and b dropped on index 3 end up at 3 and 4. Dropped on empty space, they go to
                // the end.
                if (ziel != null && ziel.IstStapel) (ziel.Kinder ?? (ziel.Kinder = new List<Eintrag>())).Add(neu);
                else if (ziel != null) liste.Insert(liste.IndexOf(ziel), neu);
                else liste.Add(neu);
            }
            Neuzeichnen();
            Geaendert?.Invoke();
        }

        /// <summary>Öffnet den Ordnerinhalt als Menü am Symbol (Klick oder Schweben).</summary>
        internal ContextMenuStrip StapelOeffnen(int i)
        {
            // Builds the stack menu and shows it under the icon with that entry fixed.
            var m = Stapelmenue(einst().Eintraege[i]);
            Zeigen(m, UnterSymbol(i), i);
            return m;
        }

        /// <summary>Zeigt die Leiste gerade eine Beschriftung oder vergrößerte Symbole?</summary>
        internal bool ZeigtBeschriftungOderZoom =>
            hover >= 0 || faktoren.Any(f => Math.Abs(f - 1f) > 0.01f);

        /// <summary>Der Streifen der Leiste in Bildschirmkoordinaten.</summary>
        internal Rectangle StreifenAufBildschirm
        {
            get
            {
                // Width and height come from Masse, the left edge from the first field; before the
                // first paint the offset is 0.
                var m = Masse();
                var v = felder.Length > 0 ? felder[0] : RectangleF.Empty;
                return new Rectangle(PointToScreen(Point.Empty).X + (int)v.X,
                    PointToScreen(Point.Empty).Y, m.Width, m.Height);
            }
        }

        /// <summary>Nur für den Prüflauf: hebt Symbol i schwebend an, ganz ohne Cursor.</summary>
        internal void ProbeHover(int i)
        {
            // Sets the factors straight to their targets with no easing.
            hover = i;
            faktoren = LeistenZeichner.Ziele(einst().Eintraege.Count, i, einst());
            Neuzeichnen();
        }

        private void Zeigen(ContextMenuStrip m, Point p, int fest = -1)
        {
            // Registered before showing, so MenueOffen is true while the menu is up.
            offeneMenues.Add(m);
            gedrueckt = false;
            festIndex = fest;
            hover = fest;
            // Die Leiste ohne Zerren liegen lassen: sonst springt das Menü hin und her.
            if (fest < 0) for (int i = 0; i < faktoren.Length; i++) faktoren[i] = 1f;
            // Redraws with the fixed entry highlighted, or at rest size when nothing is fixed.
            Neuzeichnen();
            m.Closed += (a, b) =>
            {
                // Closing unregisters the menu, frees the fixed entry only if no newer menu has
                // taken it, and restarts the animation.
                offeneMenues.Remove(m);
                if (festIndex == fest) festIndex = -1;
                if (!takt.Enabled) takt.Start();
                // Erst nach dem Click-Handler freigeben.
                BeginInvoke((Action)(() => m.Dispose()));
            };
            // The point is in this form's client coordinates.
            m.Show(this, p);
            // The watch starts after the menu is shown, so its bounds are known.
            WacheStarten(m, fest);
        }

        private static void Starten(Eintrag eintrag)
        {
            // Any exception while launching shows a warning naming the target instead of reaching
            // the caller.
            try { Symbole.Starten(eintrag); }
            catch { LanvedorMeldung.Show(Texte.Get("fehlt", eintrag.Ziel), "DalnoNia", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }

        private ContextMenuStrip Stapelmenue(Eintrag stapel)
        {
            var th = thema();
            // Menu icons are 24 px times Skala, rounded: Skala 1.25 gives 30.
            int sym = (int)Math.Round(24 * Skala);
            var m = new ContextMenuStrip
            {
                Renderer = new LanvedorMenue(th),
                ImageScalingSize = new Size(sym, sym),
                Font = new Font("Segoe UI", 13f * Skala, GraphicsUnit.Pixel),  // wie die Beschriftung der Leiste
            };
            Fuellen(m.Items, stapel, sym);
            return m;
        }

        private void Fuellen(ToolStripItemCollection items, Eintrag stapel, int sym)
        {
            var kinder = stapel.Kinder ?? new List<Eintrag>();
            // An empty stack shows one disabled placeholder item.
            if (kinder.Count == 0) items.Add(new ToolStripMenuItem(Texte.Get("stapel_leer")) { Enabled = false });
            foreach (var kind in kinder)
            {
                var mi = new ToolStripMenuItem(kind.Name, Symbole.Von(kind))
                { Padding = new Padding(0, (int)(4 * Skala), 0, (int)(4 * Skala)) };
                // Nested stacks become submenus filled recursively; other entries launch on click.
                if (kind.IstStapel) Fuellen(mi.DropDownItems, kind, sym);
                else mi.Click += (a, b) => Starten(kind);
                // Submenus get the same icon size and theme renderer as the top menu.
                if (mi.DropDown is ToolStripDropDownMenu untermenue)
                {
                    untermenue.ImageScalingSize = new Size(sym, sym);
                    untermenue.Renderer = new LanvedorMenue(thema());
                }
                items.Add(mi);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the three timers and the tooltip along with the form.
            if (disposing) { takt.Dispose(); tipp.Dispose(); laufTakt.Dispose(); menueWache.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
