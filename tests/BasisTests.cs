/*
 * Checks three pieces of static program state: the text table in both languages, the colour
 * themes, and the trial period the licence reports. These tests change state shared by the whole
 * process, namely the language, the trial start and the data folder. Each test therefore restores
 * what it changed, through Texte.Setzen("de") or a Datenordner.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DalnoNia.Tests
{
    public class BasisTests
    {
        [Fact]
        public void TexteInBeidenSprachen()
        {
            Texte.Setzen("de");
            Assert.Equal("Einstellungen", Texte.Get("einstellungen"));
            // Arguments are filled into the text, so the "fehlt" text with "x" ends in ": x".
            Assert.Equal("Nicht gefunden: x", Texte.Get("fehlt", "x"));
            Texte.Setzen("en");
            Assert.Equal("Settings", Texte.Get("einstellungen"));
            // An unknown key comes back unchanged instead of failing.
            Assert.Equal("gibt-es-nicht", Texte.Get("gibt-es-nicht"));
            // German is set again because Texte is shared with the later tests, which expect
            // German texts.
            Texte.Setzen("de");
        }

        [Fact]
        public void JedesDesignHatEigeneFarben()
        {
            var feste = Thema.Designs.Where(d => d.key != "system").Select(d => Thema.Aus(d.key)).ToList();
            // Counts distinct background/accent pairs, which equals the number of fixed designs
            // only if no two designs share both colours.
            Assert.Equal(feste.Count, feste.Select(t => t.Bg.ToArgb() + "/" + t.Accent.ToArgb()).Distinct().Count());
            Assert.True(Thema.Aus("dunkel").Dunkel);
            Assert.False(Thema.Aus("hell").Dunkel);
            // "system" and an unknown key follow Windows' own setting.
            bool hell = Thema.WindowsIstHell();
            Assert.Equal(!hell, Thema.Aus("system").Dunkel);
            Assert.Equal(Thema.Aus("system").Bg, Thema.Aus("gibt-es-nicht").Bg);
        }

        [Fact]
        public void TestzeitraumWieBeimStart()
        {
            using (var d = new Datenordner())
            {
                Lizenz.ProbeRegistryLoeschen();
                var s = Lizenz.Zustand();
                Assert.True(s.Art == "test" && s.TestTage == 7 && s.LeisteFrei);
                Lizenz.ProbeTestbeginn(DateTime.UtcNow.AddDays(-6.5));
                s = Lizenz.Zustand();
                // Half a day left is reported as one whole day: 7 − 6.5 = 0.5 → 1.
                Assert.True(s.Art == "test" && s.TestTage == 1 && s.LeisteFrei);
                Lizenz.ProbeTestbeginn(DateTime.UtcNow.AddDays(-8));
                s = Lizenz.Zustand();
                Assert.True(s.Art == "ohne" && !s.LeisteFrei);
                // Deleting lizenz.json starts no new trial: the registry keeps the old start.
                File.Delete(Path.Combine(d.Pfad, "lizenz.json"));
                s = Lizenz.Zustand();
                Assert.True(s.Art == "ohne" && !s.LeisteFrei);
            }
        }
    }
}
