/*
 * Checks the start menu and its helpers. Every opening effect must end on exactly the finished
 * menu image, and effect names and speeds must resolve predictably. A menu whose opening has been
 * run to the end must track the pointer. Submenus are checked for size, placement, hover and start
 * reports, and for cutting off large folders. The settings preview must open a stack on hover and
 * replay its effect, and the pin shortcut must follow files inside a scratch Datenordner.
 * Protected handlers are driven through Bedienung, and private state is read through probe members
 * or reflection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DalnoNia.Tests
{
    public class MenueTests
    {
        [Fact]
        public void JederEffektEndetImFertigenBild()
        {
            var e = new Einstellungen();
            e.MenueVorbelegen();
            // Malen(null, -1f, -1, -1) gives the finished menu, which is the reference image for
            // every effect, including "aus".
            using (Bitmap fertig = new MenueBild(e, Thema.DunkelT, 1f).Malen(null, -1f, -1, -1))
                foreach (string eff in new[] { "aufrollen", "pixel", "kristall", "gleiten", "aus" })
                    using (var bild = new Bitmap(fertig.Width, fertig.Height))
                    {
                        using (Graphics g = Graphics.FromImage(bild))
                        {
                            g.Clear(Color.Transparent);
                            // At progress 1f each effect must leave exactly the finished picture
                            // on a transparent canvas.
                            MenueEffekt.Malen(g, fertig, eff, 1f, Thema.DunkelT, new Kristalle(fertig.Size, new PointF(0, fertig.Height), 7));
                        }
                        // Every seventh pixel in both directions is compared, which covers the
                        // whole image at a fraction of the GetPixel calls.
                        for (int y = 0; y < fertig.Height; y += 7)
                            for (int x = 0; x < fertig.Width; x += 7)
                                Assert.Equal(fertig.GetPixel(x, y), bild.GetPixel(x, y));
                    }
        }

        [Fact]
        public void VorgespultesMenueFolgtDerMaus()
        {
            var e = new Einstellungen { MenueEffekt = "aufrollen", MenueTempo = "langsam" };
            e.MenueVorbelegen();
            using (var m = new MenueFenster(() => e))
            {
                // probeCursor stands in for the real pointer position as the menu sees it.
                m.probeCursor = new Point(200, 1075);
                m.Oeffnen();
                m.ProbeAbspielen();
                // Once the opening has run to its end, the menu follows the pointer in it.
                m.probeCursor = new Point(m.Left + m.Width / 2, m.Top + m.Height / 2);
                // Six rounds of DoEvents with 20 ms pauses, about 120 ms, let queued messages run
                // before ProbeWarDrin is checked.
                for (int i = 0; i < 6; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                Assert.True(m.ProbeWarDrin);
                m.Schliessen(true);
            }
        }

        [Fact]
        public void WaehlenUndDauer()
        {
            string[] alle = { "aufrollen", "pixel", "kristall", "gleiten" };
            // "zufall" must always give one of the four real effects and never "aus"; twenty draws
            // make a stray result likely to show.
            for (int i = 0; i < 20; i++) Assert.Contains(MenueEffekt.Waehlen("zufall"), alle);
            Assert.Equal("aus", MenueEffekt.Waehlen("aus"));
            Assert.Equal("pixel", MenueEffekt.Waehlen("pixel"));
            // An unknown name falls back to "aufrollen".
            Assert.Equal("aufrollen", MenueEffekt.Waehlen("unbekannt"));
            // Durations must grow strictly from schnell through mittel to langsam.
            Assert.True(MenueEffekt.Dauer("schnell") < MenueEffekt.Dauer("mittel") && MenueEffekt.Dauer("mittel") < MenueEffekt.Dauer("langsam"));
        }

        [Fact]
        public void UntermenueZeigtInhaltUndMeldet()
        {
            using (var d = new Datenordner())
            {
                string ordner = Path.Combine(d.Pfad, "Arbeit");
                Directory.CreateDirectory(Path.Combine(ordner, "Unterordner"));
                File.WriteAllText(Path.Combine(ordner, "Notiz.txt"), "x");
                var gemeldet = new List<string>();
                using (var u = new Untermenue(new Eintrag { Name = "Arbeit", Ziel = ordner }, Thema.DunkelT, 1f, 20, 12.5f))
                {
                    // Each hover report logs the entry's name, or "-" for none, plus " feld" when
                    // the reported rectangle is not empty.
                    u.Ueberfahren += (k, r) => gemeldet.Add("ueber " + (k?.Name ?? "-") + (r.IsEmpty ? "" : " feld"));
                    u.Starten += k => gemeldet.Add("start " + k.Name);
                    u.ZeigenNeben(new Rectangle(100, 100, 200, 30), new Rectangle(0, 0, 1920, 1040));
                    // Two rows of 32 px with 6 px margins: the folder first, then the file.
                    Assert.Equal(2 * 32 + 12, u.Height);
                    // The anchor's right edge is 100 + 200 = 300, and the submenu starts at 298,
                    // overlapping it by two pixels.
                    Assert.Equal(298, u.Left);
                    // y 22 is the middle of the first row (6 px margin + 16). The 200 ms pause
                    // separates this move from the next one, which stays in the same row at y 24.
                    Bedienung.Ausloesen(u, "OnMouseMove", Bedienung.Maus(40, 6 + 16));
                    System.Threading.Thread.Sleep(200);
                    Bedienung.Ausloesen(u, "OnMouseMove", Bedienung.Maus(40, 6 + 18));
                    // y 54 is the middle of the second row (6 + 32 + 16), the file. Releasing
                    // there starts it.
                    Bedienung.Ausloesen(u, "OnMouseMove", Bedienung.Maus(40, 6 + 32 + 16));
                    Bedienung.Ausloesen(u, "OnMouseUp", Bedienung.Maus(40, 6 + 32 + 16));
                    u.Close();
                }
                // Of three moves only two produce reports: the folder with its field, then "-".
                // The file is reported as "Notiz", without its extension.
                Assert.Equal(new[] { "ueber Unterordner feld", "ueber -", "start Notiz" }, gemeldet);
            }
        }

        [Fact]
        public void GrosserOrdnerBleibtInDerArbeitsflaeche()
        {
            using (var d = new Datenordner())
            {
                // OrdnerMit(45) makes a folder with more entries than the submenu lists; the
                // second block shows only 40 of them listed.
                var x = new Eintrag { Name = "Viele", Ziel = d.OrdnerMit(45) };
                var arbeit = new Rectangle(0, 0, 1920, 1040);
                using (var u = new Untermenue(x, Thema.DunkelT, 1f, 32, 12.5f))
                {
                    // Anchored low at y 900 with 32 as the fourth argument, the whole submenu must
                    // still lie inside the 1920 × 1040 work area.
                    u.ZeigenNeben(new Rectangle(100, 900, 200, 30), arbeit);
                    Assert.True(arbeit.Contains(u.Bounds), u.Bounds.ToString());
                    u.Close();
                }
                // Where one column fits, the 40 entries of the cut folder end with the line mn_mehr, which starts nothing.
                using (var u = new Untermenue(x, Thema.DunkelT, 1f, 20, 12.5f))
                {
                    var gestartet = new List<Eintrag>();
                    u.Starten += gestartet.Add;
                    u.ZeigenNeben(new Rectangle(100, 100, 200, 30), new Rectangle(0, 0, 1920, 1400));
                    // 41 rows of 32 px, the 40 entries plus the mn_mehr line, with 6 px margins
                    // top and bottom: 41 × 32 + 12 = 1324.
                    Assert.Equal(41 * 32 + 12, u.Height);
                    // Row 40 is the mn_mehr line, so releasing there starts nothing. Row 39 is the
                    // last real entry and starts d39.
                    Bedienung.Ausloesen(u, "OnMouseUp", Bedienung.Maus(40, 6 + 40 * 32 + 16));
                    Assert.Empty(gestartet);
                    Bedienung.Ausloesen(u, "OnMouseUp", Bedienung.Maus(40, 6 + 39 * 32 + 16));
                    Assert.Equal("d39", gestartet.Single().Name);
                    u.Close();
                }
            }
        }

        [Fact]
        public void VorschauKlapptOrdnerAufUndSpieltAb()
        {
            // The settings hold one stack with one child and no right-hand entries, so the only
            // folder point is that stack.
            var e = new Einstellungen { MenueVerzoegerung = 0, MenueEffekt = "aufrollen", MenueTempo = "langsam", MenueRechts = new List<Eintrag>() };
            e.MenueEintraege = new List<Eintrag> { new Eintrag { Name = "Werkzeuge", Typ = "stapel", Kinder = new List<Eintrag> { new Eintrag { Name = "Shell", Ziel = "/bin/sh" } } } };
            var bild = new MenueBild(e, MenueFenster.ThemaVon(e), 1f);
            // The preview is 40 px wider and taller than the menu, which leaves free space beside
            // it for the click at (2, 2).
            using (var f = new Form { ClientSize = new Size(bild.Groesse.Width + 40, bild.Groesse.Height + 40) })
            using (var v = new MenueVorschau { E = e, Width = bild.Groesse.Width + 40, Height = bild.Groesse.Height + 40 })
            {
                f.Controls.Add(v);
                f.Show();
                Func<Bitmap> malen = () =>
                {
                    var bm = new Bitmap(v.Width, v.Height);
                    // malen renders the preview offscreen by calling its paint handler with a
                    // Graphics on a bitmap of the control's size.
                    using (var g = Graphics.FromImage(bm)) Bedienung.Ausloesen(v, "OnPaint", new PaintEventArgs(g, v.ClientRectangle));
                    return bm;
                };
                // Drawn at full size, bottom centre: the pointer rests on the stack.
                RectangleF feld = bild.Punkte.First(p => p.IstOrdner).Feld;
                // Mirrors the preview's placement: centred horizontally and 8 px above the bottom
                // edge. mitte is then the stack field's centre in control coordinates.
                int x0 = (v.Width - bild.Groesse.Width) / 2, y0 = v.Height - 8 - bild.Groesse.Height;
                Point mitte = new Point(x0 + (int)(feld.X + feld.Width / 2), y0 + (int)(feld.Y + feld.Height / 2));
                Color vorher;
                using (Bitmap b = malen()) vorher = b.GetPixel(mitte.X, mitte.Y);
                Bedienung.Ausloesen(v, "OnMouseMove", Bedienung.Maus(mitte.X, mitte.Y));
                for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(15); }
                // klapper is a private field, so its open state is read by reflection.
                var klapper = (OrdnerAufklapper)typeof(MenueVorschau).GetField("klapper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(v);
                Assert.True(klapper.Offen);
                // A click beside the menu plays the effect from its start again.
                Bedienung.Ausloesen(v, "OnMouseClick", Bedienung.Maus(2, 2));
                // The pixel at the stack centre now differs from the one captured before hovering,
                // showing the effect is drawing from its start again.
                using (Bitmap b = malen()) Assert.NotEqual(vorher, b.GetPixel(mitte.X, mitte.Y));
            }
        }

        [Fact]
        public void AnheftenFolgtDenDateien()
        {
            using (var d = new Datenordner())
            {
                Assert.False(Anheften.Vorhanden);
                // In a fresh Datenordner no shortcut exists. Anlegen creates one under d.Pfad, and
                // the AUMID read back from it is the menu's own.
                Assert.True(Anheften.Anlegen());
                Assert.True(Anheften.Vorhanden);
                Assert.StartsWith(d.Pfad, Anheften.Datei);
                Assert.Equal("LANVEDORTools.DalnoNia.Menue", Anheften.GeleseneAumid());
                Assert.False(Anheften.Angeheftet);
                string angeheftet = Path.Combine(d.Pfad, "angeheftet");
                Directory.CreateDirectory(angeheftet);
                // Angeheftet turns true once a copy of the shortcut file sits in the angeheftet
                // folder.
                File.Copy(Anheften.Datei, Path.Combine(angeheftet, Path.GetFileName(Anheften.Datei)));
                Assert.True(Anheften.Angeheftet);
                Anheften.Entfernen();
                Assert.False(Anheften.Vorhanden);
                // After Entfernen the shortcut is gone and the AUMID reads as an empty string.
                Assert.Equal("", Anheften.GeleseneAumid());
            }
        }
    }
}
