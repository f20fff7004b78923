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
        private static Einstellungen Zwei(out Eintrag programm, out Eintrag stapel)
        {
            var e = new Einstellungen();
            programm = new Eintrag { Name = "Shell", Ziel = "/bin/sh" };
            stapel = new Eintrag { Name = "Werkzeuge", Typ = "stapel", Kinder = new List<Eintrag>() };
            e.Eintraege.Add(programm);
            e.Eintraege.Add(stapel);
            return e;
        }

        private static List<string> Texte_(ToolStripItemCollection items) =>
            items.Cast<ToolStripItem>().SelectMany(i => new[] { i.Text }.Concat(i is ToolStripMenuItem m ? Texte_(m.DropDownItems) : new List<string>())).ToList();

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
                using (var m = d.KontextmenueProbe(stapel))
                {
                    var t = Texte_(m.Items);
                    Assert.Contains(Texte.Get("k_inhalt"), t);
                    Assert.Contains(Texte.Get("k_in_ordner", "Werkzeuge"), t);
                    Assert.DoesNotContain(Texte.Get("k_oeffnen"), t);
                }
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
            e.DockKante = "unten"; e.DockAnzeige = "auto"; e.DockVerzoegerung = 200; e.DockWegZeit = 500;
            using (var d = new DockFenster(() => e, () => Thema.DunkelT))
            {
                Rectangle b = Screen.PrimaryScreen.Bounds;
                var rand = new Point(b.X + b.Width / 2, b.Bottom - 1);
                var weg = new Point(b.X + b.Width / 2, b.Y + b.Height / 2);
                // Without the licence's yes the dock never shows.
                Assert.False(d.Anzeigen(rand, 0));
                Assert.False(d.Anzeigen(rand, 1000));
                bool frei = false;
                d.Frei = () => frei;
                Assert.False(d.Anzeigen(rand, 2000));
                frei = true;
                Assert.False(d.Anzeigen(rand, 3000));
                Assert.False(d.Anzeigen(rand, 3150));
                Assert.True(d.Anzeigen(rand, 3210));
                Assert.True(d.Anzeigen(weg, 3300));
                Assert.True(d.Anzeigen(weg, 3790));
                Assert.False(d.Anzeigen(weg, 3810));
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
            var schirm = new Rectangle(0, 0, 1920, 1080);
            var frei = new Rectangle(0, 0, 1920, 1040);
            Assert.Equal(new Rectangle(660, 960, 600, 80), DockFenster.Platz(e, 3, schirm, frei, 600, 80));
            Assert.Equal(new Rectangle(660, 0, 600, 80), DockFenster.Platz(e, 1, schirm, frei, 600, 80));
            Assert.Equal(new Rectangle(0, 220, 80, 600), DockFenster.Platz(e, 0, schirm, frei, 600, 80));
            Assert.Equal(new Rectangle(1840, 220, 80, 600), DockFenster.Platz(e, 2, schirm, frei, 600, 80));
            e.DockLage = "anfang";
            Assert.Equal(0, DockFenster.Platz(e, 3, schirm, frei, 600, 80).X);
            e.DockLage = "ende";
            Assert.Equal(1040 - 600, DockFenster.Platz(e, 0, schirm, frei, 600, 80).Y);
            e.DockKante = "desktop"; e.DockX = 0.5; e.DockY = 0.25;
            Assert.Equal(new Rectangle(660, 230, 600, 80), DockFenster.Platz(e, 3, schirm, frei, 600, 80));
            e.DockKante = "taskleiste";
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
                Assert.Equal(b.Bottom, ohne.Bottom);
                Assert.InRange(ohne.X + ohne.Width / 2 - (b.X + b.Width / 2), -1, 1);
                es.DockAbstand = 16;
                d.Aktualisieren();
                Assert.Equal(ohne.Height + 16, d.Bounds.Height);
                Assert.Equal(b.Bottom, d.Bounds.Bottom);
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
                d.Ablegen(new[] { "/tmp/a.txt" }, 0);
                d.Ablegen(new[] { "/tmp/b.txt" }, 1);
                d.Ablegen(new[] { "/tmp/c.txt" }, -1);
                Assert.Equal(new[] { "/tmp/a.txt", "/bin/sh", "", "shell:::{645FF040-5081-101B-9F08-00AA002F954E}", "/tmp/c.txt" }, e.Eintraege.Select(x => x.Ziel));
                Assert.Equal("/tmp/b.txt", stapel.Kinder.Single().Ziel);
                Assert.Equal("a", e.Eintraege[0].Name);
                // On the recycle bin nothing is added, and a locked dock takes nothing.
                d.Ablegen(new[] { "/tmp/d.txt" }, 2);
                e.Gesperrt = true;
                d.Ablegen(new[] { "/tmp/e.txt" }, -1);
                Assert.Equal(5, e.Eintraege.Count);
                Assert.Equal(3, geaendert);
            }
        }

        [Fact]
        public void PapierkorbUndKurztaste()
        {
            Assert.True(Papierkorb.Ist(new Eintrag { Ziel = "shell:::{645FF040-5081-101B-9F08-00AA002F954E}" }));
            Assert.False(Papierkorb.Ist(new Eintrag { Ziel = @"C:\" }));
            Assert.False(Papierkorb.Ist(new Eintrag()));
            var k = new Kurztaste(() => { });
            k.Setzen(true);
            Assert.True(k.Aktiv);
            k.Setzen(false);
            Assert.False(k.Aktiv);
            k.Setzen(true);
            k.Dispose();
            Assert.False(k.Aktiv);
        }
    }
}
