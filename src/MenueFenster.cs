/*
 * Shows a custom popup menu window, either beside the taskbar or under a button, and animates it
 * in with a selected effect driven by a 15 ms timer. Oeffnen works out the monitor scale, builds
 * the menu picture with MenueBild, places the window and picks the effect. It then starts the
 * stopwatch and the timer. On each tick, Schritt plays the opening frames through Rahmen until
 * they finish, then checks for clicks outside, tracks hover, eases highlights and repaints only
 * when something changed. Folder windows are kept in a list ordered by depth and closed from the
 * end, and Schliessen either hides the menu at once or hands off to the short fade in Ausblenden.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>Das eigene Fenster fürs Menü. Ein ContextMenuStrip wäre einfacher, bekommt aber
    /// weder Ecken noch echte Schlagschatten. Es schließt sich, sobald die Maus eine Weile
    /// draußen ist.</summary>
    internal sealed class MenueFenster : MenueSchicht
    {
        /// <summary>
        /// Returns false so this window may take activation; Nachvorn activates it, and
        /// OnDeactivate closes the menu when it loses activation.
        /// </summary>
        protected override bool NieAktivieren { get { return false; } }

        /// <summary>
        /// A single timer drives the opening effect, the hover and leave tracking after it, and the
        /// closing fade.
        /// </summary>
        private readonly Timer takt = new Timer { Interval = 15 };
        /// <summary>
        /// Measures time since opening, for animation progress and the 60 ms click guard, and is
        /// restarted in Schliessen to time the fade.
        /// </summary>
        private readonly Stopwatch uhr = new Stopwatch();
        private readonly Func<Einstellungen> einst;
        public event Action EinrichtenGewuenscht;

        private string effekt = "aufrollen";
        private int dauer = 400;
        private MenueBild bild;
        private Bitmap fertig;
        /// <summary>
        /// Monitor DPI divided by 96, for example 144 DPI gives 1.5; used for the picture, the
        /// folder windows and the fade offset.
        /// </summary>
        private float s = 1f;
        /// <summary>
        /// One highlight level per menu item, from 0 to 1, eased toward its target on each tick.
        /// </summary>
        private float[] glanz = new float[0];
        private Kristalle kristalle;
        private Stopwatch hoverUhr = new Stopwatch();
        /// <summary>
        /// Progress from 0 to 1 of the sweep that starts when the pointer enters an item; -1 means
        /// no sweep is running.
        /// </summary>
        private float streifen = -1f;
        private int hover = -1;
        /// <summary>
        /// The menu opened most recently; IstMenue checks handles against it.
        /// </summary>
        private static MenueFenster offenesMenue;
        private Thema T;
        private Point ort;
        private Rectangle arbeit;
        private bool schliesst;
        private bool neuMalen;
        /// <summary>Für die Selbstprüfung: eine vorgetäuschte Mausstellung.</summary>
        internal Point? probeCursor;
        /// <summary>
        /// Open folder windows ordered by depth; index 0 belongs to the item in offen.
        /// </summary>
        private readonly List<Untermenue> unter = new List<Untermenue>();
        /// <summary>
        /// Index of the item whose folder is shown, or -1; wartet is the folder item whose hover
        /// delay is still running.
        /// </summary>
        private int offen = -1;
        private int wartet = -1;
        /// <summary>
        /// Runs while the pointer is neither on the offen item nor on any folder window; after 600
        /// ms all folders close.
        /// </summary>
        private readonly Stopwatch weg = new Stopwatch();
        /// <summary>
        /// Time of the last close; MinValue means the first toggle is never held back.
        /// </summary>
        private DateTime zu = DateTime.MinValue;
        /// <summary>
        /// Set only during UmschaltenUnter; an empty rectangle means placement at the taskbar.
        /// </summary>
        private Rectangle anker = Rectangle.Empty;
        /// <summary>
        /// True when the menu opens downward below a button; this flips the roll and slide effects
        /// and moves the crystal origin to the top right.
        /// </summary>
        private bool vonOben;
        /// <summary>
        /// Leaving only closes the menu after the pointer has been inside once, so a menu opened
        /// while the pointer is elsewhere does not vanish at once.
        /// </summary>
        private bool warDrin;
        /// <summary>
        /// An extra area that counts as inside for the leave check: the taskbar strip, or the
        /// button grown by 4 px on each side.
        /// </summary>
        private Rectangle leistenFeld;
        private int unterPx = 20;
        private float unterText = 12.5f;
        private readonly Stopwatch verlassen = new Stopwatch();

        public MenueFenster(Func<Einstellungen> einst)
        {
            this.einst = einst;
            // A WinForms timer raises Tick on the UI thread, so Schritt can touch the window
            // directly.
            takt.Tick += (a, b) => Schritt();
        }

        public static Thema ThemaVon(Einstellungen e)
        {
            // Uses MenueDesign unless it is empty or "programm"; in either of those cases the
            // program's Design is used.
            return Thema.Aus(string.IsNullOrEmpty(e.MenueDesign) || e.MenueDesign == "programm" ? e.Design : e.MenueDesign);
        }
        /// <summary>
        /// A menu that is still fading out counts as closed, so a toggle during the fade reaches
        /// the time guard instead of closing again.
        /// </summary>
        public bool Offen { get { return Visible && !schliesst; } }
        internal int UnterAnzahl { get { return unter.Count; } }
        internal bool ProbeVonOben { get { return vonOben; } }
        internal MenueBild Bild_ { get { return bild; } }
        public void Umschalten()
        {
            if (Offen) { Schliessen(); return; }
            // direkt nach einem Klick auf den Knopf wieder aufzugehen hieße, das Schließen
            // und das Öffnen in dieselbe Sekunde zu legen
            if ((DateTime.Now - zu).TotalMilliseconds < 700) return;
            Oeffnen();
        }

        /// <summary>
        /// The probe position, when set, replaces the real cursor in every pointer check.
        /// </summary>
        private Point Maus { get { return probeCursor ?? Cursor.Position; } }

        /// <summary>Ob dieses Fenster oder einer seiner Ordner gehört.</summary>
        public static bool IstMenue(IntPtr h)
        {
            // Matches the menu window or any of its open folder windows; false when no menu was
            // opened or it has been disposed.
            return offenesMenue != null && !offenesMenue.IsDisposed &&
                (h == offenesMenue.Handle || offenesMenue.unter.Any(u => u.Handle == h));
        }

        /// <summary>Öffnet das Menü an einem Knopf; ein weiterer Aufruf schließt es wieder.</summary>
        public void UmschaltenUnter(Rectangle unter)
        {
            if (Offen) { Schliessen(); return; }
            // Toggles within 400 ms after the last close are ignored.
            if ((DateTime.Now - zu).TotalMilliseconds < 400) return;
            anker = unter;
            // The finally block clears anker even if opening throws, so later Oeffnen calls fall
            // back to taskbar placement.
            try { Oeffnen(); }
            finally { anker = Rectangle.Empty; }
        }
        public void Oeffnen()
        {
            // Registered first, so IstMenue recognises this window from now on.
            offenesMenue = this;
            var e = einst();
            Texte.Setzen(e.Sprache);
            T = ThemaVon(e);
            // Reading Handle forces the native window to exist before DPI, placement and painting
            // use it.
            _ = Handle;
            Point maus = Maus;
            Screen b = Screen.FromPoint(maus);
            // Der Maßstab kommt vom Monitor, nicht vom Programm.
            s = Native.MonitorDpiVon(maus) / 96f;
            // Taskbar placement is computed first; Kante passes the taskbar edge to the picture.
            bild = new MenueBild(e, T, s) { Kante = LeistenKante(b) };
            glanz = new float[bild.Punkte.Count];
            hover = offen = wartet = -1;
            streifen = -1;
            schliesst = false;
            arbeit = Flaeche(b);
            leistenFeld = LeistenRechteck(b);
            warDrin = false;
            verlassen.Reset();
            ort = Lage(bild.Groesse, b, maus);
            vonOben = false;
            // With a button anchor, scale, picture, area and position are all recomputed for the
            // anchor's monitor, replacing the taskbar values above.
            if (!anker.IsEmpty)
            {
                // unter dem Knopf, bündig an seiner rechten Kante, bei einem schmalen Knopf mittig
                b = Screen.FromRectangle(anker);
                s = Native.MonitorDpiVon(new Point(anker.X + anker.Width / 2, anker.Y + anker.Height / 2)) / 96f;
                bild = new MenueBild(e, T, s) { Kante = -1 };
                glanz = new float[bild.Punkte.Count]; arbeit = Flaeche(b);
                leistenFeld = Rectangle.Inflate(anker, 4, 4);
                Size gr = bild.Groesse;
                // Example: anchor X 1000 and Width 40 with a menu 300 wide gives x = 1040 - 300 =
                // 740; an anchor 2 px wide or narrower centres the menu on anchor.X.
                int x = anker.Width <= 2 ? anker.X - gr.Width / 2 : anker.Right - gr.Width;
                int y = anker.Bottom + 2;
                vonOben = true;
                // Reicht der Platz darunter nicht, geht das Menü über dem Knopf auf
                if (y + gr.Height > arbeit.Bottom) { y = anker.Top - gr.Height - 2; vonOben = false; }
                // Clamped into the work area, for example x = -20 with arbeit.Left 0 becomes 0.
                ort = new Point(Math.Max(arbeit.Left, Math.Min(arbeit.Right - gr.Width, x)),
                                Math.Max(arbeit.Top, Math.Min(arbeit.Bottom - gr.Height, y)));
            }
            fertig?.Dispose();
            // The fully painted picture with no hover or sweep; effects and the fade draw from it.
            fertig = bild.Malen(glanz, -1, -1, -1);
            effekt = MenueEffekt.Waehlen(e.MenueEffekt);
            dauer = MenueEffekt.Dauer(e.MenueTempo);
            // The crystal effect starts at the top right corner when opening downward; otherwise
            // it starts at the pointer's x on the bottom edge, clamped to the picture width.
            kristalle = effekt == "kristall"
                ? new Kristalle(bild.Groesse,
                                vonOben ? new PointF(bild.Groesse.Width, 0)
                                        : new PointF(Math.Max(0, Math.Min(bild.Groesse.Width, maus.X - ort.X)), bild.Groesse.Height), 7)
                : null;
            Bounds = new Rectangle(ort, bild.Groesse);
            // Frame 0 is painted before Show, so the first visible frame is the start of the
            // effect.
            Rahmen(0);
            Show();
            Nachvorn();
            // The animation clock starts only after the window is shown and in front.
            uhr.Restart();
            takt.Start();
        }

        // Ganz nach oben legen und in den Vordergrund holen.
        private void Nachvorn()
        {
            // Flags 0x0001 and 0x0002 are SWP_NOSIZE and SWP_NOMOVE, so only the z-order changes
            // to topmost.
            Native.SetWindowPos(Handle, Native.HWND_TOPMOST, 0, 0, 0, 0, 0x0001 | 0x0002);
            Native.SetForegroundWindow(Handle);
            Activate();
        }

        /// <summary>Ob die Symbole der Taskleiste links ausgerichtet sind.</summary>
        private static bool TaskleisteLinks()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced"))
                    return k?.GetValue("TaskbarAl") is int m && m == 0;
            }
            catch { return false; }
        }

        internal static Rectangle LeistenRechteck(Screen bs)
        {
            Rectangle g = bs.Bounds;
            if (!Native.Taskleiste(out int kante, out int größe)) return Rectangle.Empty;
            // Edge codes match the rectangles built here: 0 left, 1 top, 3 bottom, any other value
            // right.
            switch (kante)
            {
                case 3: return new Rectangle(g.X, g.Bottom - größe, g.Width, größe);
                case 1: return new Rectangle(g.X, g.Y, g.Width, größe);
                case 0: return new Rectangle(g.X, g.Y, größe, g.Height);
                default: return new Rectangle(g.Right - größe, g.Y, größe, g.Height);
            }
        }
        /// <summary>Die Kante, an der die Taskleiste sitzt, oder -1.</summary>
        internal static int LeistenKante(Screen bs)
        {
            // -1 when Taskleiste reports no taskbar.
            return Native.Taskleiste(out int kante, out _) ? kante : -1;
        }
        /// <summary>Die Arbeitsfläche ohne die Taskleiste.</summary>
        internal static Rectangle Flaeche(Screen bs)
        {
            Rectangle a = bs.WorkingArea;
            Rectangle g = bs.Bounds;
            if (!Native.Taskleiste(out int kante, out int größe)) return a;
            // Screen bounds minus the taskbar strip, intersected with WorkingArea so that the
            // smaller area wins on each side.
            Rectangle f = kante == 3 ? new Rectangle(g.X, g.Y, g.Width, g.Height - größe)
                        : kante == 1 ? new Rectangle(g.X, g.Y + größe, g.Width, g.Height - größe)
                        : kante == 0 ? new Rectangle(g.X + größe, g.Y, g.Width - größe, g.Height)
                                     : new Rectangle(g.X, g.Y, g.Width - größe, g.Height);
            return Rectangle.Intersect(a, f);
        }

        /// <summary>Wohin das Menü kommt: an die Seite der Taskleiste, und neben die Maus, wenn
        /// sie auf der Leiste steht.</summary>
        internal static Point Lage(Size gr, Screen bs, Point maus)
        {
            Rectangle a = Flaeche(bs);
            int kante = LeistenKante(bs);
            // The pointer lies outside the work area, which means it is on the taskbar.
            bool daneben = !a.Contains(maus);
            // The menu starts 24 px left of the pointer when the pointer is on the taskbar;
            // otherwise it starts at the left edge.
            int x = daneben ? maus.X - 24 : a.Left;
            int y = a.Bottom - gr.Height;
            // Sind die Symbole einer waagrechten Leiste links ausgerichtet, steht das Menü links.
            if (kante == 3 || kante == 1) { if (TaskleisteLinks()) x = a.Left; }
            if (kante == 1) y = a.Top;
            if (kante == 0) x = a.Left;
            if (kante == 2) x = a.Right - gr.Width;
            // With a side taskbar, the menu is centred on the pointer; for example pointer y 500
            // and height 400 give y 300.
            if ((kante == 0 || kante == 2) && daneben) y = maus.Y - gr.Height / 2;
            x = Math.Max(a.Left, Math.Min(a.Right - gr.Width, x));
            y = Math.Max(a.Top, Math.Min(a.Bottom - gr.Height, y));
            return new Point(x, y);
        }

        private void Rahmen(float t)
        {
            // Premultiplied ARGB canvas, handed to Bild at ort once the effect frame is drawn.
            using (Bitmap leinwand = new Bitmap(bild.Groesse.Width,
                                                bild.Groesse.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
            {
                using (Graphics g = Graphics.FromImage(leinwand))
                {
                    g.Clear(Color.Transparent);
                    // Aufrollen und Gleiten blicken aus der Kante hervor, die der Knopf meint. Ist sie die
                    // obere, wird das Bild dafür gespiegelt.
                    if (vonOben && (effekt == "aufrollen" || effekt == "gleiten"))
                    {
                        using (Bitmap auf = (Bitmap)fertig.Clone())
                        using (Bitmap frei = new Bitmap(leinwand.Width,
                                                        leinwand.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
                        {
                            // Rotate180FlipX amounts to a vertical flip. Drawing the effect on the
                            // flipped image and flipping back makes it run from the top edge.
                            auf.RotateFlip(RotateFlipType.Rotate180FlipX);
                            using (Graphics gf = Graphics.FromImage(frei))
                            {
                                gf.Clear(Color.Transparent);
                                MenueEffekt.Malen(gf, auf, effekt, t, T, kristalle);
                            }
                            frei.RotateFlip(RotateFlipType.Rotate180FlipX);
                            g.DrawImageUnscaled(frei, 0, 0);
                        }
                    }
                    else
                        MenueEffekt.Malen(g, fertig, effekt, t, T, kristalle);
                }
                Bild(leinwand, ort);
            }
        }

        private void Schritt()
        {
            // Once the window is hidden, the timer stops itself.
            if (!Visible) { takt.Stop(); return; }
            if (schliesst) { Ausblenden(); return; }
            // A zero duration (the probe's fast forward) counts as finished.
            float t = dauer > 0 ? (float)uhr.Elapsed.TotalMilliseconds / dauer : 1;
            // Example: dauer 400 and 100 ms elapsed give t 0.25. Until t reaches 1, only effect
            // frames are drawn and no hover or clicks are handled.
            if (t < 1)
            {
                Rahmen(t);
                return;
            }
            // The click-outside check runs before hover tracking because it may close the menu.
            WaechterMaus();
            HoverRechnen();
            bool noch = false;
            for (int i = 0; i < glanz.Length; i++)
            {
                // An item aims for full highlight while hovered or while its folder is open.
                float soll = (i == hover || i == offen) ? 1f : 0f;
                float rest = soll - glanz[i];
                // Each tick closes 28% of the remaining gap, for example 0 to 0.28 to 0.4816, and
                // snaps to the target once the gap is below 0.02.
                if (Math.Abs(rest) < 0.02f) glanz[i] = soll;
                else { glanz[i] += rest * 0.28f; noch = true; }
            }
            if (streifen >= 0)
            {
                // At 0.055 per tick, a sweep lasts about 19 ticks.
                streifen += 0.055f;
                noch = true;
                if (streifen > 1) streifen = -1;
            }
            // Repaints only while something is animating or after a hover change.
            if (noch || neuMalen)
            {
                neuMalen = false;
                fertig.Dispose(); fertig = bild.Malen(glanz, streifen, hover, offen);
                Bild(fertig, ort);
            }
        }

        private void HoverRechnen()
        {
            Point m = Maus;
            // An item counts as hovered only when the pointer is in the menu and not over a folder
            // window lying on top of it.
            int neu = Bounds.Contains(m) && !unter.Any(u => u.Bounds.Contains(m))
                ? bild.Treffer(new Point(m.X - ort.X, m.Y - ort.Y)) : -1;
            if (neu != hover)
            {
                hover = neu;
                // Entering a new item restarts the sweep.
                if (neu >= 0) streifen = 0;
                neuMalen = true;
                // Only folder items arm the hover delay.
                wartet = neu >= 0 && bild.Punkte[neu].IstOrdner ? neu : -1;
                hoverUhr.Restart();
            }
            // A negative delay setting is treated as 0.
            if (wartet >= 0 && wartet != offen && hoverUhr.ElapsedMilliseconds >= Math.Max(0, einst().MenueVerzoegerung))
            {
                int a = wartet; wartet = -1;
                OrdnerOeffnen(a);
            }
            // Verlassen heißt: vom Menü, allen Ordnern und der Leiste ist die Maus weg, und das ein Weilchen.
            bool drin = Bounds.Contains(m) || unter.Any(u => u.Bounds.Contains(m)) || leistenFeld.Contains(m);
            if (drin) { warDrin = true; verlassen.Reset(); }
            else if (warDrin)
            {
                if (!verlassen.IsRunning) verlassen.Restart();
                else if (verlassen.ElapsedMilliseconds > VERLASSEN_MS) { Schliessen(); return; }
            }
            // An open folder closes once the pointer has been away from its item and from all
            // folder windows for more than 600 ms.
            if (offen >= 0)
            {
                bool noch = hover == offen || unter.Any(u => u.Bounds.Contains(m));
                if (noch) weg.Reset();
                else if (!weg.IsRunning) weg.Start();
                else if (weg.ElapsedMilliseconds > 600)
                {
                    UnterSchliessen(0); offen = -1; neuMalen = true; weg.Reset();
                }
            }
        }

        internal const int VERLASSEN_MS = 600;
        internal bool ProbeWarDrin { get { return warDrin; } }

        internal void OrdnerOeffnen(int i)
        {
            // Closes every folder window before opening the new one.
            UnterSchliessen(0);
            offen = i; neuMalen = true; weg.Reset();
            RectangleF f = bild.Punkte[i].Feld;
            // der Ordner erbt die Symbolgröße (höchstens 32) und die Schriftgröße des Punkts
            unterPx = Math.Min(bild.Punkte[i].Px, 32);
            unterText = bild.Punkte[i].TextPx;
            // The item's field in screen coordinates, used as the anchor for the folder window.
            Rectangle fa = new Rectangle(ort.X + (int)f.X, ort.Y + (int)f.Y, (int)f.Width, (int)f.Height);
            UnterZeigen(bild.Punkte[i].E, fa, 0);
        }

        private void UnterZeigen(Eintrag x, Rectangle anker, int tiefe)
        {
            // Closes this depth and everything deeper first, so each depth holds at most one
            // window.
            UnterSchliessen(tiefe);
            Untermenue u = new Untermenue(x, T, s, unterPx, unterText) { Warten = einst().MenueVerzoegerung };
            u.Starten += Starten;
            // Hovering a child entry with null closes the deeper windows; a folder entry opens a
            // window one level deeper.
            u.Ueberfahren += (k, r) => { if (k == null) UnterSchliessen(tiefe + 1); else UnterZeigen(k, r, tiefe + 1); };
            // Lets a folder window ask whether a point lies in any of its deeper windows.
            u.ImKind = p => unter.Skip(tiefe + 1).Any(a => a.Bounds.Contains(p));
            unter.Add(u);
            u.ZeigenNeben(anker, arbeit);
        }

        private void UnterSchliessen(int abTiefe)
        {
            // Windows are removed from the end, so the deepest one closes first and the list stays
            // ordered.
            while (unter.Count > abTiefe)
            {
                Untermenue u = unter[unter.Count - 1];
                unter.RemoveAt(unter.Count - 1);
                u.Close();
                u.Dispose();
            }
        }

        private void WaechterMaus()
        {
            // Ein Klick außerhalb schließt.
            bool press = (Native.GetAsyncKeyState(1) & 0x8000) != 0 || (Native.GetAsyncKeyState(2) & 0x8000) != 0;
            if (!press) return;
            Point m = Maus;
            if (!Bounds.Contains(m) && !unter.Any(u => u.Bounds.Contains(m))) Schliessen();
        }

        private void Starten(Eintrag x)
        {
            // Null and folder entries launch nothing.
            if (x == null || x.IstStapel) return;
            // The menu hides at once, before the entry is started.
            Schliessen(true);
            try { Symbole.Starten(x); }
            catch { LanvedorMeldung.Show(Texte.Get("fehlt", x.Ziel), "DalnoNia", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            if (Offen) Schliessen();
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) { Schliessen(); e.Handled = true; }
            base.OnKeyDown(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!takt.Enabled) takt.Start();
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            // Mouse-ups within 60 ms of opening, or of starting to close, are ignored.
            if (uhr.ElapsedMilliseconds < 60) return;
            int i = bild.Treffer(e.Location);
            if (i < 0)
            {
                // A click on empty space in a menu with a single item asks for setup.
                if (bild.Punkte.Count == 1) { Schliessen(true); EinrichtenGewuenscht?.Invoke(); }
                return;
            }
            KlickAuf(i);
        }
        internal void KlickAuf(int i)
        {
            MenuePunkt p = bild.Punkte[i];
            // The gear item closes the menu and raises EinrichtenGewuenscht.
            if (p.IstZahnrad) { Schliessen(true); EinrichtenGewuenscht?.Invoke(); return; }
            if (p.E.IstStapel) { OrdnerOeffnen(i); return; }
            Starten(p.E);
        }

        public void Schliessen(bool sofort = false)
        {
            if (!Visible) return;
            // Stored for the time guards in Umschalten and UmschaltenUnter.
            zu = DateTime.Now;
            UnterSchliessen(0);
            offen = -1;
            // Hides without a fade and stops the timer.
            if (sofort) { Hide(); takt.Stop(); schliesst = false; return; }
            schliesst = true;
            // The stopwatch now times the fade.
            uhr.Restart();
            if (!takt.Enabled) takt.Start();
        }

        private void Ausblenden()
        {
            // The fade lasts 110 ms.
            float t = (float)uhr.Elapsed.TotalMilliseconds / 110;
            if (t >= 1) { Hide(); takt.Stop(); schliesst = false; return; }
            // auflösen und dabei ein Stück nach unten rücken
            using (Bitmap leinwand = new Bitmap(bild.Groesse.Width, bild.Groesse.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
            {
                using (Graphics g = Graphics.FromImage(leinwand))
                using (System.Drawing.Imaging.ImageAttributes a = new System.Drawing.Imaging.ImageAttributes())
                {
                    g.Clear(Color.Transparent);
                    // Matrix33 scales alpha, so t 0.5 draws at half opacity.
                    a.SetColorMatrix(new System.Drawing.Imaging.ColorMatrix { Matrix33 = 1 - t });
                    // Example: t 0.5 and s 1.5 shift the picture 7 px down, cutting off its bottom
                    // rows.
                    int versatz = (int)(t * 10 * s);
                    g.DrawImage(fertig, new Rectangle(0, versatz, leinwand.Width, leinwand.Height - versatz), 0, 0,
                                leinwand.Width, leinwand.Height - versatz, GraphicsUnit.Pixel, a);
                }
                Bild(leinwand, ort);
            }
        }

        internal void ProbeTakt(Point? cursor)
        {
            // The probe position stays in place after this call.
            probeCursor = cursor;
            HoverRechnen();
        }

        /// <summary>Für die Selbstprüfung: den Aufblendvorgang vorspulen, weil ein Bild aus der
        /// Prüfung heraus sonst nie in seiner vollen Stellung wäre.</summary>
        internal void ProbeAbspielen()
        {
            // Restart followed by Stop leaves a stopped clock; dauer 0 makes Schritt treat the
            // opening as finished.
            uhr.Restart();
            uhr.Stop();
            dauer = 0;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the timer, the painted picture and all folder windows.
            if (disposing) { takt.Dispose(); fertig?.Dispose(); UnterSchliessen(0); }
            base.Dispose(disposing);
        }
    }
}
