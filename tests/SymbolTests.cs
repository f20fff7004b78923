/*
 * Checks the icon code. Every built-in name must render in every style as a coloured bitmap that
 * differs from the others in that style. Bibliotheken must copy a user's icon folder into its own
 * root and later fetch only new files, and must report a category only when its recorded source
 * has vanished. Pruefen must move an outside category in and rewrite symbol paths, including those
 * inside stacks. The tests also check which paths Sichern copies and which Vorhanden accepts.
 * Sammlung builds the source folders, each inside its own Datenordner.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace DalnoNia.Tests
{
    public class SymbolTests
    {
        // A folder of two icons, one of them in a subfolder, as a user's icon folder.
        private static string Sammlung(Datenordner d, string name)
        {
            string dir = Path.Combine(d.Pfad, "quelle-" + name);
            Directory.CreateDirectory(Path.Combine(dir, "unter"));
            // Both icons are rendered from the built-in library and saved as PNG. The text file is
            // not an image, so the folder counts as two icons.
            Symbolbibliothek.Bild("bib:modern/stern").Save(Path.Combine(dir, "stern.png"), ImageFormat.Png);
            Symbolbibliothek.Bild("bib:retro/herz").Save(Path.Combine(dir, "unter", "herz.png"), ImageFormat.Png);
            File.WriteAllText(Path.Combine(dir, "liesmich.txt"), "kein Symbol");
            return dir;
        }

        [Fact]
        public void JederNameJedesStilsIstFarbigUndVerschieden()
        {
            var namen = Symbolbibliothek.Namen().ToList();
            Assert.Contains("ordner-tuerkis-zu", namen);
            foreach (string stil in Symbolbibliothek.Stile)
            {
                var gesehen = new HashSet<string>();
                foreach (string n in namen)
                {
                    // Each icon is requested as "bib:" + style + "/" + name.
                    Bitmap b = Symbolbibliothek.Bild("bib:" + stil + "/" + n);
                    int bunt = 0;
                    var pixel = new System.Text.StringBuilder();
                    for (int y = 0; y < b.Height; y++)
                        for (int x = 0; x < b.Width; x++)
                        {
                            Color c = b.GetPixel(x, y);
                            // All ARGB values are concatenated into one fingerprint per image. A
                            // repeated fingerprint within a style means two names draw the same
                            // picture.
                            pixel.Append(c.ToArgb());
                            // A pixel counts as coloured when alpha exceeds 40 and its highest and
                            // lowest channels differ by more than 30. For example (200, 120, 120)
                            // has a spread of 80, while grey (128, 128, 128) has 0.
                            if (c.A > 40 && Math.Max(c.R, Math.Max(c.G, c.B)) - Math.Min(c.R, Math.Min(c.G, c.B)) > 30) bunt++;
                        }
                    Assert.True(bunt > 20, stil + "/" + n + " ist nicht farbig");
                    Assert.True(gesehen.Add(pixel.ToString()), stil + "/" + n + " gleicht einem anderen Symbol");
                }
            }
            // An unknown name yields null rather than an image.
            Assert.Null(Symbolbibliothek.Bild("bib:retro/gibt-es-nicht"));
            Texte.Setzen("de");
            // Anzeige turns the hyphenated name into a display text in the current language.
            Assert.Equal("Ordner blau offen", Symbolbibliothek.Anzeige("ordner-blau-offen"));
        }

        [Fact]
        public void AnlegenKopiertUndNachziehenHoltNurNeues()
        {
            using (var d = new Datenordner())
            {
                string quelle = Sammlung(d, "a");
                // Anlegen copies the source into a new folder under Wurzel and keeps the source
                // path in Quelle.
                Kategorie k = Bibliotheken.Anlegen("Sammlung A", quelle);
                Assert.StartsWith(Bibliotheken.Wurzel, k.Ordner);
                Assert.Equal(quelle, k.Quelle);
                Assert.Equal(2, Symbole.InOrdner(k.Ordner).Count);
                // Right after the copy Nachziehen finds nothing. After one new icon in the
                // subfolder it copies exactly that one, keeping its relative path.
                Assert.Equal(0, Bibliotheken.Nachziehen(quelle, k.Ordner));
                Symbolbibliothek.Bild("bib:modern/haus").Save(Path.Combine(quelle, "unter", "haus.png"), ImageFormat.Png);
                Assert.Equal(1, Bibliotheken.Nachziehen(quelle, k.Ordner));
                Assert.True(File.Exists(Path.Combine(k.Ordner, "unter", "haus.png")));
                // A second category of the same name gets a folder of its own.
                Assert.NotEqual(k.Ordner, Bibliotheken.Anlegen("Sammlung A", quelle).Ordner);
            }
        }

        [Fact]
        public void OhneOriginalMeldetNurFehlendeQuellen()
        {
            using (var d = new Datenordner())
            {
                var e = new Einstellungen();
                Kategorie bleibt = Bibliotheken.Anlegen("Bleibt", Sammlung(d, "b"));
                Kategorie weg = Bibliotheken.Anlegen("Weg", Sammlung(d, "w"));
                Kategorie ohneQuelle = Bibliotheken.Anlegen("Ohne", Sammlung(d, "o"));
                // Quelle is blanked before the source folder is deleted, so this category has no
                // recorded source at all.
                ohneQuelle.Quelle = "";
                e.Kategorien.AddRange(new[] { bleibt, weg, ohneQuelle });
                Directory.Delete(weg.Quelle, true);
                Directory.Delete(Path.Combine(d.Pfad, "quelle-o"), true);
                // Of the three, only "Weg" lost a recorded source. "Bleibt" still has its source,
                // and the category with an empty Quelle is not reported.
                Assert.Equal(new[] { "Weg" }, Bibliotheken.OhneOriginal(e).Select(k => k.Name));
            }
        }

        [Fact]
        public void PruefenBiegtAlteKategorieUndZuweisungenImStapelUm()
        {
            using (var d = new Datenordner())
            {
                string alt = Sammlung(d, "alt");
                var e = new Einstellungen();
                // The category points straight at the outside folder with no Quelle.
                var k = new Kategorie { Name = "Alt", Ordner = alt };
                e.Kategorien.Add(k);
                var kind = new Eintrag { Name = "Kind", Symbol = Path.Combine(alt, "unter", "herz.png") };
                var oben = new Eintrag { Name = "Oben", Symbol = Path.Combine(alt, "stern.png") };
                e.Eintraege.Add(oben);
                e.Eintraege.Add(new Eintrag { Name = "Stapel", Typ = "stapel", Kinder = new List<Eintrag> { kind } });
                // Pruefen returns true when it changed something. The folder moves under Wurzel,
                // the old path becomes Quelle, and symbol paths of top-level and stacked entries
                // point into the copy. A second run finds nothing to do and returns false.
                Assert.True(Bibliotheken.Pruefen(e));
                Assert.StartsWith(Bibliotheken.Wurzel, k.Ordner);
                Assert.Equal(alt, k.Quelle);
                Assert.Equal(Path.Combine(k.Ordner, "unter", "herz.png"), kind.Symbol);
                Assert.True(File.Exists(kind.Symbol) && File.Exists(oben.Symbol));
                Assert.False(Bibliotheken.Pruefen(e));
            }
        }

        [Fact]
        public void SichernKopiertNurDateienVonAussen()
        {
            using (var d = new Datenordner())
            {
                string datei = Path.Combine(Sammlung(d, "s"), "stern.png");
                // A file outside the library root is copied into Wurzel\Einzeln under its own
                // name. A path already there, or a bib: reference, comes back unchanged.
                string kopie = Bibliotheken.Sichern(datei);
                Assert.Equal(Path.Combine(Bibliotheken.Wurzel, "Einzeln", "stern.png"), kopie);
                Assert.True(File.Exists(kopie));
                Assert.Equal(kopie, Bibliotheken.Sichern(kopie));
                Assert.Equal("bib:modern/herz", Bibliotheken.Sichern("bib:modern/herz"));
            }
        }

        [Fact]
        public void VorhandenIstFalschNurBeiFehlenderDatei()
        {
            using (var d = new Datenordner())
            {
                string datei = Path.Combine(Sammlung(d, "v"), "stern.png");
                Assert.True(Bibliotheken.Vorhanden(datei));
                // An empty path and bib: references count as present. Only a missing file gives
                // false, also when an index follows the path after a comma, as in "fehlt.dll,3".
                Assert.True(Bibliotheken.Vorhanden(""));
                Assert.True(Bibliotheken.Vorhanden("bib:retro/haus"));
                Assert.False(Bibliotheken.Vorhanden(Path.Combine(d.Pfad, "fehlt.ico")));
                Assert.False(Bibliotheken.Vorhanden(Path.Combine(d.Pfad, "fehlt.dll,3")));
            }
        }
    }
}
