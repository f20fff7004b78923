/*
 * Checks update handling: dotted version comparison, reading a version file through a file URI
 * given in an environment variable, and the refusals from Holen and Starten.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace DalnoNia.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void VersionenPunktweise()
        {
            // Parts are compared as numbers, so 0.10.0 beats 0.9.9 and 0.4 beats 0.3.9. Equal
            // versions and an empty version are not newer.
            Assert.True(Update.IstNeuer("0.3.4", "0.3.3"));
            Assert.True(Update.IstNeuer("0.4", "0.3.9"));
            Assert.True(Update.IstNeuer("0.10.0", "0.9.9"));
            Assert.False(Update.IstNeuer("0.3.4", "0.3.4"));
            Assert.False(Update.IstNeuer("0.3.3", "0.3.4"));
            Assert.False(Update.IstNeuer("", "0.3.4"));
        }

        [Fact]
        public void VersionsDateiNurFuerDiesesProdukt()
        {
            using (var d = new Datenordner())
            {
                string datei = Path.Combine(d.Pfad, "version.json");
                // The update address points at a local file URI. The finally block clears it and
                // restores German for later tests.
                Environment.SetEnvironmentVariable("LANVEDOR_TASKPRO_UPDATEADRESSE", new Uri(datei).AbsoluteUri);
                try
                {
                    Texte.Setzen("en");
                    File.WriteAllText(datei, "{\"version\":\"9.9.9\",\"produkt\":\"dalnonia\",\"hinweis\":\"- neu\",\"hinweis_en\":\"- new\"}", new UTF8Encoding(false));
                    // With English set, VersionsDatei returns the hinweis_en note together with
                    // the version.
                    Assert.Equal(("9.9.9", "- new"), Update.VersionsDatei());
                    Update.Pruefen();
                    Assert.Equal("9.9.9", Update.NeueVersion);
                    Assert.Equal("9.9.9", Update.ServerVersion);
                    // A file for another produkt, an HTML page and a missing file all give null.
                    // After that, Pruefen resets NeueVersion to an empty string.
                    File.WriteAllText(datei, "{\"version\":\"9.9.9\",\"produkt\":\"lanvedor-fotos\"}");
                    Assert.Null(Update.VersionsDatei());
                    File.WriteAllText(datei, "<html>404</html>");
                    Assert.Null(Update.VersionsDatei());
                    File.Delete(datei);
                    Assert.Null(Update.VersionsDatei());
                    Update.Pruefen();
                    Assert.Equal("", Update.NeueVersion);
                }
                finally { Environment.SetEnvironmentVariable("LANVEDOR_TASKPRO_UPDATEADRESSE", null); Texte.Setzen("de"); }
            }
        }

        [Fact]
        public void HolenUndStartenVerweigern()
        {
            using (var d = new Datenordner())
            {
                Texte.Setzen("de");
                // Without a licence, Holen returns the licence message and sets no path.
                Assert.Equal(Texte.Get("upd_lizenz_noetig"), Update.Holen(null, out string pfad));
                Assert.Null(pfad);
                Assert.Equal(Texte.Get("upd_datei_weg"), Update.Starten(Path.Combine(d.Pfad, "fehlt.exe")));
                string fremd = Path.Combine(d.Pfad, "setup.exe");
                File.WriteAllText(fremd, "nicht geprueft");
                // A file that fails the check is refused with upd_veraendert and deleted.
                Assert.Equal(Texte.Get("upd_veraendert"), Update.Starten(fremd));
                Assert.False(File.Exists(fremd));
            }
        }
    }
}
