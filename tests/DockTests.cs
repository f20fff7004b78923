/*
 * Drives a DockFenster without a user. The tests build settings in code, call its probes
 * (KontextmenueProbe, Anzeigen, Platz, Ablegen) and fire its protected mouse, key and message
 * handlers through Bedienung. They then check the settings written back and how often Geaendert
 * fired. Most tests share the two-entry layout from Zwei and set Frei so that the licence check
 * lets the dock show.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DalnoNia.Tests
{
    public class DockTests
    {
        /// <summary>
        /// One program entry and one empty stack, in that order; the out parameters let tests reach
        /// both without indexing into e.Eintraege.
        /// </summary>
        private static Einstellungen Zwei(out Eintrag programm, out Eintrag stapel)
        {
            var e = new Einstellungen();
            programm = new Eintrag { Name = "Shell", Ziel = "/bin/sh" };
            stapel = new Eintrag { Name = "Werkzeuge", Typ = "stapel", Kinder = new List<Eintrag>() };
            e.Eintraege.Add(programm);
            e.Eintraege.Add(stapel);
            return e;
        }

        /// <summary>
        /// Flattens a menu depth-first, each item followed by everything in its drop-down, so the
        /// asserts also find entries in submenus.
        /// </summary>
        private static List<ToolStripItem> Punkte(ToolStripItemCollection items) =>
            items.Cast<ToolStripItem>().SelectMany(i => new[] { i }.Concat(i is ToolStripMenuItem m ? Punkte(m.DropDownItems) : new List<ToolStripItem>())).ToList();

        /// <summary>
        /// The trailing underscore keeps this helper apart from the Texte class used in the same
        /// tests.
        /// </summary>
        private static List<string> Texte_(ToolStripItemCollection items) => Punkte(items).Select(i => i.Text).ToList();

        private static IEnumerable<Control> Alle(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(Alle(k)));

        [Fact]
        public void KontextmenuePasstZumZiel()
        {
            Texte.Setzen("de");
            var e = Zwei(out Eintrag programm, out Eintrag stapel);
            using (var d = new DockFenster(() => e, () => Thema.DunkelT))
            {
                bool beendet = false;
                d.BeendenGewuenscht += () => beendet = true;
                using (var m = d.KontextmenueProbe(programm))
                {
                    var t = Texte_(m.Items);
                    Assert.Contains(Texte.Get("k_oeffnen"), t);
                    Assert.Contains(Texte.Get("k_ort"), t);
                    Assert.Contains(Texte.Get("k_entfernen"), t);
                    Assert.DoesNotContain(Texte.Get("k_inhalt"), t);
                }
                // For a stack, the open item gives way to show-content, and the move-to-folder
                // item carries the stack's name.
                using (var m = d.KontextmenueProbe(stapel))
                {
                    var t = Texte_(m.Items);
                    Assert.Contains(Texte.Get("k_inhalt"), t);
                    Assert.Contains(Texte.Get("k_in_ordner", "Werkzeuge"), t);
                    Assert.DoesNotContain(Texte.Get("k_oeffnen"), t);
                }
                // With the dock locked and no entry under the mouse, the remove item is absent and
                // the add item is present but disabled; quit still works and raises
                // BeendenGewuenscht.
                e.Gesperrt = true;
                using (var m = d.KontextmenueProbe(null))
                {
                    var t = Texte_(m.Items);
                    Assert.DoesNotContain(Texte.Get("k_entfernen"), t);
                    Assert.False(m.Items.Cast<ToolStripItem>().First(i => i.Text == Texte.Get("k_hinzu")).Enabled);
                    m.Items.Cast<ToolStripItem>().First(i => i.Text == Texte.Get("beenden")).PerformClick();
                }
                Assert.True(beendet);
            }
        }

        [Fact]
        public void LizenzSperreUndAutomatischesAusblenden()
        {
            var e = Zwei(out _, out _);
            // Showing waits 200 after the mouse reaches the edge, and hiding waits 500 after it
            // leaves; the second argument to Anzeigen is the current time in those same units.
            e.DockKante = "unten"; e.DockAnzeige = "auto"; e.DockVerzoegerung = 200; e.DockWegZeit = 500;
            using (var d = new DockFenster(() => e, () => Thema.DunkelT))
            {
                Rectangle b = Screen.PrimaryScreen.Bounds;
                // One pixel above the bottom of the primary screen counts as touching the edge,
                // while the screen centre counts as away.
                var rand = new Point(b.X + b.Width / 2, b.Bottom - 1);
                var weg = new Point(b.X + b.Width / 2, b.Y + b.Height / 2);
                // Without the licence's yes the dock never shows.
                Assert.False(d.Anzeigen(rand, 0));
                Assert.False(d.Anzeigen(rand, 1000));
                bool frei = false;
                d.Frei = () => frei;
                // As long as Frei returns false, the dock stays hidden however long the mouse
                // waits at the edge.
                Assert.False(d.Anzeigen(rand, 2000));
                frei = true;
                // Timing starts at the first edge call after Frei turns true, at 3000: 150 later
                // is under the 200 delay, and 210 later the dock shows.
                Assert.False(d.Anzeigen(rand, 3000));
                Assert.False(d.Anzeigen(rand, 3150));
                Assert.True(d.Anzeigen(rand, 3210));
                // Leaving starts the hide timer at 3300: 3790 is 490 later and the dock is still
                // shown, while 3810 is 510 later, past the 500.
                Assert.True(d.Anzeigen(weg, 3300));
                Assert.True(d.Anzeigen(weg, 3790));
                Assert.False(d.Anzeigen(weg, 3810));
                // A fixed dock shows away from the edge, but switching DockAn off still hides it.
                e.DockAnzeige = "fest";
                Assert.True(d.Anzeigen(weg, 4000));
                e.DockAn = false;
                Assert.False(d.Anzeigen(weg, 4100));
            }
        }

        [Fact]
        public void PlatzAnJederKanteNachLageUndAbstand()
        {
            var e = new Einstellungen();
            // A 1920 × 1080 screen whose work area loses 40 px at the bottom, and a dock 600 long
            // and 80 thick.
            var schirm = new Rectangle(0, 0, 1920, 1080);
            var frei = new Rectangle(0, 0, 1920, 1040);
            // Edge 3 is the bottom: the dock is centred, x = (1920 − 600) / 2 = 660, and rests on
            // the work area, y = 1040 − 80 = 960.
            Assert.Equal(new Rectangle(660, 960, 600, 80), DockFenster.Platz(e, 3, schirm, frei, 600, 80));
            Assert.Equal(new Rectangle(660, 0, 600, 80), DockFenster.Platz(e, 1, schirm, frei, 600, 80));
            // On the side edges (0 left, 2 right), length and thickness swap and the centring uses
            // the work-area height: (1040 − 600) / 2 = 220; the right dock starts at 1920 − 80 =
            // 1840.
            Assert.Equal(new Rectangle(0, 220, 80, 600), DockFenster.Platz(e, 0, schirm, frei, 600, 80));
            Assert.Equal(new Rectangle(1840, 220, 80, 600), DockFenster.Platz(e, 2, schirm, frei, 600, 80));
            e.DockLage = "anfang";
            Assert.Equal(0, DockFenster.Platz(e, 3, schirm, frei, 600, 80).X);
            e.DockLage = "ende";
            // "ende" pushes a side dock to the far end of the work area: 1040 − 600 = 440.
            Assert.Equal(1040 - 600, DockFenster.Platz(e, 0, schirm, frei, 600, 80).Y);
            // On the desktop, DockX and DockY place the dock's centre as fractions of the whole
            // screen: 0.5 · 1920 − 300 = 660 and 0.25 · 1080 − 40 = 230.
            e.DockKante = "desktop"; e.DockX = 0.5; e.DockY = 0.25;
            Assert.Equal(new Rectangle(660, 230, 600, 80), DockFenster.Platz(e, 3, schirm, frei, 600, 80));
            e.DockKante = "taskleiste";
            // With "taskleiste", the edge follows the second argument, and -1 falls back to 3, the
            // bottom.
            Assert.Equal(1, DockFenster.Kante(e, 1));
            Assert.Equal(3, DockFenster.Kante(e, -1));

            // The shown dock sits on the bottom edge of the screen, thicker by the distance.
            var es = Zwei(out _, out _);
            es.DockKante = "unten"; es.DockAnzeige = "fest"; es.DockAbstand = 0;
            using (var d = new DockFenster(() => es, () => Thema.DunkelT) { Frei = () => true })
            {
                Rectangle b = Screen.PrimaryScreen.Bounds;
                d.Aktualisieren();
                Rectangle ohne = d.Bounds;
                // The shown dock touches the screen's own bottom, not the work area's, and is
                // centred to within one pixel of rounding.
                Assert.Equal(b.Bottom, ohne.Bottom);
                Assert.InRange(ohne.X + ohne.Width / 2 - (b.X + b.Width / 2), -1, 1);
                es.DockAbstand = 16;
                d.Aktualisieren();
                // DockAbstand adds to the window's thickness instead of lifting it: the height
                // grows by 16 while the bottom stays in place.
                Assert.Equal(ohne.Height + 16, d.Bounds.Height);
                Assert.Equal(b.Bottom, d.Bounds.Bottom);
            }
        }

        [Fact]
        public void DesktopDockLiegtHintenUndFolgtDemZiehen()
        {
            var e = Zwei(out _, out _);
            e.DockKante = "desktop";
            using (var d = new DockFenster(() => e, () => Thema.DunkelT) { Frei = () => true })
            {
                int geaendert = 0;
                d.Geaendert += () => geaendert++;
                d.Aktualisieren();
                Assert.False(d.TopMost);
                Rectangle b = Screen.PrimaryScreen.Bounds, vorher = d.Bounds;
                // Pressed on the background (above the icons), moved by 100, -50 and let go.
                Bedienung.Ausloesen(d, "OnMouseDown", Bedienung.Maus(1, 1));
                Bedienung.Ausloesen(d, "OnMouseMove", Bedienung.Maus(101, -49));
                Bedienung.Ausloesen(d, "OnMouseUp", Bedienung.Maus(101, -49));
                // One drag raises Geaendert once and stores the new centre as fractions. It starts
                // from 0.5 and 0.85 and moves by 100/width and −50/height, and the window moves by
                // the same pixels within rounding.
                Assert.Equal(1, geaendert);
                Assert.Equal(0.5 + 100.0 / b.Width, e.DockX, 2);
                Assert.Equal(0.85 - 50.0 / b.Height, e.DockY, 2);
                Assert.InRange(d.Left - vorher.Left, 99, 101);
                Assert.InRange(d.Top - vorher.Top, -51, -49);
                // A locked dock stays where it is.
                e.Gesperrt = true;
                double x = e.DockX;
                Bedienung.Ausloesen(d, "OnMouseDown", Bedienung.Maus(1, 1));
                Bedienung.Ausloesen(d, "OnMouseMove", Bedienung.Maus(101, 1));
                Bedienung.Ausloesen(d, "OnMouseUp", Bedienung.Maus(101, 1));
                // Geaendert still stands at 1, so the ignored drag raised no event.
                Assert.Equal(x, e.DockX);
                Assert.Equal(1, geaendert);
            }
        }

        [Fact]
        public void StapelrasterFolgtEinemOrdnerDarin()
        {
            using (var dn = new Datenordner())
            {
                string ordner = dn.OrdnerMit(50);
                var e = Zwei(out _, out Eintrag stapel);
                e.DockAnzeige = "fest";
                stapel.Kinder.Add(new Eintrag { Name = "Viele", Ziel = ordner });
                using (var d = new DockFenster(() => e, () => Thema.DunkelT) { Frei = () => true })
                {
                    d.Aktualisieren();
                    using (var m = d.KontextmenueProbe(stapel))
                        Punkte(m.Items).First(i => i.Text == Texte.Get("k_inhalt")).PerformClick();
                    // The show-content item opens the stack's grid in a form of its own, found
                    // here by its single Stapelraster control.
                    Form f = Application.OpenForms.Cast<Form>().Single(x => x.Controls.Count == 1 && x.Controls[0] is Stapelraster);
                    Control raster = f.Controls[0];
                    // The click that follows hits the centre of the first cell: a 14 margin plus
                    // half of a 104-wide cell, and a 48 header plus half of a 96-high cell.
                    Size klein = raster.Size;
                    // A click on the folder, the first cell, shows its content in the same grid.
                    Bedienung.Ausloesen(raster, "OnMouseClick", Bedienung.Maus(14 + 52, 48 + 48));
                    Assert.NotEqual(klein, raster.Size);
                    // The form's client area grows along with the grid and stays wholly on the
                    // primary screen.
                    Assert.Equal(raster.Size, f.ClientSize);
                    Assert.True(Screen.PrimaryScreen.Bounds.Contains(f.Bounds));
                    // Its 40 entries and the cell that opens the folder all lie in the grid.
                    Assert.True((raster.Width - 28) / 104 * ((raster.Height - 62) / 96) >= 41);
                }
            }
        }

        [Fact]
        public void DurchsichtigHeisstAufSeiteMenueUndBildDasselbe()
        {
            using (new Datenordner())
            {
                Texte.Setzen("de");
                var e = Zwei(out _, out _);
                using (var f = new Hauptfenster(() => e, () => { }))
                {
                    f.SeiteZeigen("aussehen");
                    var hg = Alle(f).OfType<LanvedorAuswahl>().Single(a => a.Werte.Contains("farbe"));
                    hg.Index = 1;
                    // Starting from index 1, one Down key moves the choice on through the
                    // control's own key handler, as a user would.
                    Bedienung.Ausloesen(hg, "OnKeyDown", new KeyEventArgs(Keys.Down));
                }
                // A fresh dock reading the same settings must then tick the transparent item in
                // its menu.
                using (var d = new DockFenster(() => e, () => Thema.DunkelT))
                using (var m = d.KontextmenueProbe(null))
                    Assert.True(((ToolStripMenuItem)Punkte(m.Items).First(i => i.Text == Texte.Get("k_hg_durch"))).Checked);
                using (var bm = new Bitmap(100, 50))
                {
                    using (var g = Graphics.FromImage(bm))
                        LeistenZeichner.Platte(g, new RectangleF(0, 0, 100, 50), 8, e, Thema.DunkelT, 1f);
                    // Drawing the plate with these settings leaves the centre pixel fully
                    // transparent.
                    Assert.Equal(0, bm.GetPixel(50, 25).A);
                }
            }
        }

        [Fact]
        public void AbgelegteDateien()
        {
            var e = Zwei(out Eintrag programm, out Eintrag stapel);
            e.Eintraege.Add(new Eintrag { Name = "Papierkorb", Ziel = "shell:::{645FF040-5081-101B-9F08-00AA002F954E}" });
            using (var d = new DockFenster(() => e, () => Thema.DunkelT) { Frei = () => true })
            {
                int geaendert = 0;
                d.Geaendert += () => geaendert++;
                d.Aktualisieren();
                // Drops go at positions 0, 1 and -1: a lands before the program, b inside the
                // stack's children and c at the end, while the stack's own Ziel stays "".
                d.Ablegen(new[] { "/tmp/a.txt" }, 0);
                d.Ablegen(new[] { "/tmp/b.txt" }, 1);
                d.Ablegen(new[] { "/tmp/c.txt" }, -1);
                Assert.Equal(new[] { "/tmp/a.txt", "/bin/sh", "", "shell:::{645FF040-5081-101B-9F08-00AA002F954E}", "/tmp/c.txt" }, e.Eintraege.Select(x => x.Ziel));
                Assert.Equal("/tmp/b.txt", stapel.Kinder.Single().Ziel);
                // The new entry's name is the file name without its extension.
                Assert.Equal("a", e.Eintraege[0].Name);
                // On the recycle bin nothing is added, and a locked dock takes nothing.
                d.Ablegen(new[] { "/tmp/d.txt" }, 2);
                e.Gesperrt = true;
                d.Ablegen(new[] { "/tmp/e.txt" }, -1);
                Assert.Equal(5, e.Eintraege.Count);
                // Three drops were accepted and raised three Geaendert events; the two refused
                // drops raised none.
                Assert.Equal(3, geaendert);
            }
        }

        [Fact]
        public void KurztasteLoestNurBeiIhrerMeldungAus()
        {
            int gedrueckt = 0;
            using (var k = new Kurztaste(() => gedrueckt++))
            {
                // Reflection reaches the private control that receives hot-key messages, so its
                // WndProc can be fed messages directly.
                var empfaenger = (Control)typeof(Kurztaste).GetField("empfaenger", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(k);
                // WM_HOTKEY with the program's own id, then with another one.
                foreach (int id in new[] { 0x4C54, 7 })
                    Bedienung.Ausloesen(empfaenger, "WndProc", Message.Create(empfaenger.Handle, 0x0312, (IntPtr)id, IntPtr.Zero));
            }
            // Only the message carrying the program's own id ran the callback, and disposing did
            // not run it.
            Assert.Equal(1, gedrueckt);
        }
    }
}
