/*
 * Shows a folder's contents as a ContextMenuStrip under a button on a host control, opened by a
 * click right away or by hovering after a delay. Melden arms the delay and Klick opens
 * immediately; both end in Zeigen. A 60 ms timer runs Schritt, which opens the waiting folder once
 * its delay has passed. While a menu is open, Schritt instead closes it after the pointer has been
 * off the button and the whole menu tree for over 550 ms. Bauen and Fuellen build the item tree
 * recursively, and leaf items start their entry when clicked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>Die ausklappbare Liste eines Ordners mit ihren Symbolen und ihrer Schrift.</summary>
    internal sealed class OrdnerAufklapper : IDisposable
    {
        private readonly Timer takt = new Timer { Interval = 60 };
        private readonly Control wirt;
        private readonly Func<Thema> thema;
        private readonly Stopwatch uhr = new Stopwatch();
        private readonly Stopwatch weg = new Stopwatch();
        private Eintrag wartet;                  // Ordner, für den die Verzögerung läuft
        /// <summary>
        /// The folder whose menu is currently open.
        /// </summary>
        private Eintrag gezeigt;
        private Rectangle feld;                  // Knopf in Formkoordinaten
        private int verzoegerung;
        private ContextMenuStrip menue;
        public float Skala = 1f;

        public OrdnerAufklapper(Control wirt, Func<Thema> thema)
        {
            this.wirt = wirt;
            this.thema = thema;
            takt.Tick += (s, e) => Schritt();
        }

        internal bool Offen { get { return menue != null && menue.Visible; } }

        public void Melden(Eintrag x, Rectangle f, int verz)
        {
            // A repeated report for the folder already waiting or shown only updates the button
            // rectangle and does not restart the delay.
            if (ReferenceEquals(x, wartet) || ReferenceEquals(x, gezeigt))
            {
                if (x != null) feld = f;
                return;
            }
            wartet = verz < 0 ? null : x;     // verz==-1 nimmt nur die Meldung zurück, nicht einen offenen Ordner
            feld = f;
            verzoegerung = verz;
            // A null or withdrawn report leaves the timer as it is; Schritt stops it when nothing
            // is pending.
            if (wartet != null) { uhr.Restart(); takt.Start(); }
        }

        public void Klick(Eintrag x, Rectangle f)
        {
            wartet = null;
            feld = f;
            Zeigen(x);
        }

        private void Zeigen(Eintrag x)
        {
            // Any previous menu is closed first.
            Schliessen();
            gezeigt = x;
            menue = Bauen(x, thema(), Skala);
            var m = menue;
            // The handler clears the fields only if this menu is still the current one. Dispose is
            // posted with BeginInvoke so the menu is not disposed inside its own Closed event.
            menue.Closed += (s, e) => { if (ReferenceEquals(menue, m)) { menue = null; gezeigt = null; } wirt.BeginInvoke((Action)(m.Dispose)); };
            // Opens 2 px below the button, in host coordinates.
            menue.Show(wirt, new Point(feld.Left, feld.Bottom + 2));
            takt.Start();   // damit auch ohne Hover geschlossen wird, wenn die Maus ganz weggeht
        }
        private void Schliessen()
        {
            // Fields are cleared before Close, so the Closed handler finds another menu current
            // and leaves them alone.
            var m = menue; menue = null; gezeigt = null;
            if (m == null) return;
            m.Close();
        }

        /// <summary>Ob der Punkt in diesem Menü oder in einem, das es schon geöffnet hat, liegt.</summary>
        private static bool Drin(ToolStripDropDown m, Point p)
        {
            if (m == null || !m.Visible) return false;
            if (m.Bounds.Contains(p)) return true;
            foreach (var x in m.Items)
            {
                var k = x as ToolStripMenuItem;
                // Recurses into submenus that are open.
                if (k != null && k.HasDropDownItems && Drin(k.DropDown, p)) return true;
            }
            return false;
        }

        private void Schritt()
        {
            if (wirt.IsDisposed) { takt.Stop(); return; }
            if (menue != null)
            {
                // Schließen, sobald die Maus weder auf dem Knopf noch auf dem Menü steht, erst nach
                // einer Frist, sonst zuckt das Menü, sobald man über seinen Rand fährt.
                Point p = Cursor.Position;
                // The button rectangle is extended 6 px downward to cover the 2 px gap to the
                // menu.
                Rectangle f = wirt.RectangleToScreen(new Rectangle(feld.X, feld.Y, feld.Width, feld.Height + 6));
                if (f.Contains(p) || Drin(menue, p)) { weg.Reset(); return; }
                if (!weg.IsRunning) { weg.Start(); return; }
                if (weg.ElapsedMilliseconds > 550) { weg.Reset(); Schliessen(); }
                return;
            }
            // The timer stops when no menu is open and nothing is waiting.
            if (wartet == null) { takt.Stop(); return; }
            if (uhr.ElapsedMilliseconds >= verzoegerung)
            {
                Eintrag a = wartet; wartet = null;
                Zeigen(a);
            }
        }

        /// <summary>Baut das Menü eines Ordners samt seinen Unterordnern.</summary>
        internal static ContextMenuStrip Bauen(Eintrag x, Thema t, float s)
        {
            // 20 px icons scaled by s, for example 1.5 gives 30.
            int sym = (int)Math.Round(20 * s);
            ContextMenuStrip m = new ContextMenuStrip
            {
                Renderer = new LanvedorMenue(t),
                ImageScalingSize = new Size(sym, sym),
                Font = new Font("Segoe UI", 12.5f * s, GraphicsUnit.Pixel)
            };
            // The menu owns its font.
            m.Disposed += (a, b) => m.Font.Dispose();
            Fuellen(m.Items, x, t, sym, s);
            return m;
        }
        private static void Fuellen(ToolStripItemCollection items, Eintrag x, Thema t, int sym, float s)
        {
            bool gekuerzt;
            // Separators are dropped; gekuerzt marks a shortened list and adds a disabled closing
            // item.
            List<Eintrag> kinder = MenueInhalt.Kinder(x, out gekuerzt).Where(k => !k.IstTrenner).ToList();
            if (kinder.Count == 0)
                items.Add(new ToolStripMenuItem(Texte.Get("mn_ordner_leer")) { Enabled = false });
            foreach (Eintrag kind in kinder)
            {
                ToolStripMenuItem mi = new ToolStripMenuItem(kind.Name, Symbole.Von(kind));
                // Folders recurse into their own drop-downs; other entries start on click and show
                // a warning if starting fails.
                if (kind.IstStapel) Fuellen(mi.DropDownItems, kind, t, sym, s);
                else mi.Click += (a, b) => { try { Symbole.Starten(kind); } catch { LanvedorMeldung.Show(Texte.Get("fehlt", kind.Ziel), "DalnoNia", MessageBoxButtons.OK, MessageBoxIcon.Warning); } };
                ToolStripDropDownMenu untermenue = mi.DropDown as ToolStripDropDownMenu;
                // Submenus get the same renderer and icon size as the top menu.
                if (untermenue != null) { untermenue.ImageScalingSize = new Size(sym, sym); untermenue.Renderer = new LanvedorMenue(t); }
                items.Add(mi);
            }
            if (gekuerzt) items.Add(new ToolStripMenuItem(Texte.Get("mn_mehr")) { Enabled = false });
        }

        public void Dispose()
        {
            // The timer is disposed first, so no tick runs after the menu closes.
            takt.Dispose();
            Schliessen();
        }
    }
}
