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
            using (Bitmap fertig = new MenueBild(e, Thema.DunkelT, 1f).Malen(null, -1f, -1, -1))
                foreach (string eff in new[] { "aufrollen", "pixel", "kristall", "gleiten", "aus" })
                    using (var bild = new Bitmap(fertig.Width, fertig.Height))
                    {
                        using (Graphics g = Graphics.FromImage(bild))
                        {
                            g.Clear(Color.Transparent);
                            MenueEffekt.Malen(g, fertig, eff, 1f, Thema.DunkelT, new Kristalle(fertig.Size, new PointF(0, fertig.Height), 7));
                        }
                        for (int y = 0; y < fertig.Height; y += 7)
                            for (int x = 0; x < fertig.Width; x += 7)
                                Assert.Equal(fertig.GetPixel(x, y), bild.GetPixel(x, y));
                    }
        }

        [Fact]
        public void WaehlenUndDauer()
        {
            string[] alle = { "aufrollen", "pixel", "kristall", "gleiten" };
            for (int i = 0; i < 20; i++) Assert.Contains(MenueEffekt.Waehlen("zufall"), alle);
            Assert.Equal("aus", MenueEffekt.Waehlen("aus"));
            Assert.Equal("pixel", MenueEffekt.Waehlen("pixel"));
            Assert.Equal("aufrollen", MenueEffekt.Waehlen("unbekannt"));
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
                    u.Ueberfahren += (k, r) => gemeldet.Add("ueber " + (k?.Name ?? "-") + (r.IsEmpty ? "" : " feld"));
                    u.Starten += k => gemeldet.Add("start " + k.Name);
                    u.ZeigenNeben(new Rectangle(100, 100, 200, 30), new Rectangle(0, 0, 1920, 1040));
                    // Two rows of 32 px with 6 px margins: the folder first, then the file.
                    Assert.Equal(2 * 32 + 12, u.Height);
                    Assert.Equal(298, u.Left);
                    Bedienung.Ausloesen(u, "OnMouseMove", Bedienung.Maus(40, 6 + 16));
                    System.Threading.Thread.Sleep(200);
                    Bedienung.Ausloesen(u, "OnMouseMove", Bedienung.Maus(40, 6 + 18));
                    Bedienung.Ausloesen(u, "OnMouseMove", Bedienung.Maus(40, 6 + 32 + 16));
                    Bedienung.Ausloesen(u, "OnMouseUp", Bedienung.Maus(40, 6 + 32 + 16));
                    u.Close();
                }
                Assert.Equal(new[] { "ueber Unterordner feld", "ueber -", "start Notiz" }, gemeldet);
            }
        }

        [Fact]
        public void AnheftenFolgtDenDateien()
        {
            using (var d = new Datenordner())
            {
                Assert.False(Anheften.Vorhanden);
                Assert.True(Anheften.Anlegen());
                Assert.True(Anheften.Vorhanden);
                Assert.StartsWith(d.Pfad, Anheften.Datei);
                Assert.Equal("LANVEDORTools.DalnoNia.Menue", Anheften.GeleseneAumid());
                Assert.False(Anheften.Angeheftet);
                string angeheftet = Path.Combine(d.Pfad, "angeheftet");
                Directory.CreateDirectory(angeheftet);
                File.Copy(Anheften.Datei, Path.Combine(angeheftet, Path.GetFileName(Anheften.Datei)));
                Assert.True(Anheften.Angeheftet);
                Anheften.Entfernen();
                Assert.False(Anheften.Vorhanden);
                Assert.Equal("", Anheften.GeleseneAumid());
            }
        }
    }
}
