/*
 * Checks that the settings controls report only choices made through simulated input, not values
 * set in code. It also checks that the colour dialog returns a colour code, an empty string for
 * the design colour, or a cancel. Help and what's-new texts must load in German and English, and
 * the autostart flag must read back as written inside a scratch Datenordner. Input goes through
 * Bedienung.Ausloesen, which is given the name of an On… handler and its event args.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DalnoNia.Tests
{
    public class EinstellungsTeileTests
    {
        [Fact]
        public void FelderMeldenNurDieWahlDesNutzers()
        {
            var gemeldet = new System.Collections.Generic.List<string>();
            // Setting An to false in code raises no Geaendert, so the click is the only report,
            // and it flips the value back to True.
            var haken = new LanvedorHaken { An = true };
            haken.Geaendert += v => gemeldet.Add("haken " + v);
            haken.An = false;
            Bedienung.Ausloesen(haken, "OnClick", EventArgs.Empty);
            var auswahl = new LanvedorAuswahl { Werte = new[] { "a", "b", "c" }, Texte_ = new[] { "A", "B", "C" } };
            auswahl.Gewaehlt += v => gemeldet.Add("auswahl " + v);
            // Index 1 is set in code without a report; the Down key then moves to index 2 and
            // reports Werte[2], "c".
            auswahl.Index = 1;
            Bedienung.Ausloesen(auswahl, "OnKeyDown", new KeyEventArgs(Keys.Down));
            var schalter = new LanvedorUmschalter { Width = 300, Height = 36, Werte = new[] { "x", "y", "z" }, Texte_ = new[] { "X", "Y", "Z" } };
            schalter.Gewaehlt += v => gemeldet.Add("schalter " + v);
            schalter.Index = 0;
            // With width 300 and three options, x 250 lies in the third segment. The first click
            // picks "z". The second click on the chosen segment adds no report, so the list holds
            // exactly one schalter entry.
            Bedienung.Ausloesen(schalter, "OnMouseClick", Bedienung.Maus(250, 10));
            Bedienung.Ausloesen(schalter, "OnMouseClick", Bedienung.Maus(250, 10));
            Assert.Equal(new[] { "haken True", "auswahl c", "schalter z" }, gemeldet);
            Assert.True(haken.An);
            Assert.Equal(2, auswahl.Index);
        }

        [Fact]
        public void FarbwahlGibtFarbeDesignOderAbbruch()
        {
            // Fenster is a non-public nested form of Farbwahl, so it is reached by reflection. It
            // is built from theme, scale, title and the starting colour code.
            Type typ = typeof(Farbwahl).GetNestedType("Fenster", BindingFlags.NonPublic);
            Func<string, string, (DialogResult, string)> wahl = (knopf, vorher) =>
            {
                using (var f = (Form)Activator.CreateInstance(typ, new object[] { Thema.DunkelT, 1f, "Farbe", vorher }))
                {
                    Texte.Setzen("de");
                    // The button is found by its German caption for the given text key.
                    Control k = f.Controls.OfType<LanvedorKnopf>().First(c => c.Text == Texte.Get(knopf));
                    Bedienung.Ausloesen(k, "OnClick", EventArgs.Empty);
                    return (f.DialogResult, (string)typ.GetField("Ergebnis").GetValue(f));
                }
            };
            // OK returns the code in lower case, so "#18C8FF" comes back as "#18c8ff". The
            // design-colour button returns an empty string.
            Assert.Equal((DialogResult.OK, "#18c8ff"), wahl("ok", "#18C8FF"));
            Assert.Equal((DialogResult.OK, ""), wahl("farbe_design", "#18c8ff"));
            Assert.Equal(DialogResult.Cancel, wahl("abbrechen", "#18c8ff").Item1);
            // An invalid colour code keeps the dialog open.
            Assert.Equal(DialogResult.None, wahl("ok", "kein code").Item1);
        }

        [Fact]
        public void HilfeInBeidenSprachen()
        {
            // false loads the German texts, true the English ones.
            foreach (bool en in new[] { false, true })
            {
                var themen = Hilfe.Laden(en);
                Assert.True(themen.Count >= 8);
                Assert.Contains(themen, t => t.Titel.StartsWith("Update"));
                Assert.All(themen, t => Assert.NotEmpty(t.Absaetze));
                // NeuText with true gives only the current version's notes and with false the
                // whole history, which is therefore longer.
                string jetzt = Hilfe.NeuText(en, true), alles = Hilfe.NeuText(en, false);
                Assert.StartsWith("DalnoNia " + Program.Version, jetzt);
                Assert.True(alles.Length > jetzt.Length);
                // The what's-new window shows only the newest part of the full text.
                Assert.Equal(jetzt, WasIstNeu.NurNeueste(alles));
            }
            Assert.Contains(Hilfe.Laden(false), t => t.Titel == "Was ist neu");
            // Without any notes the window still opens.
            bool gezeigt = false;
            // Probe takes the place of showing the form. It is cleared in finally so later calls
            // show the window normally even if Zeigen throws.
            WasIstNeu.Probe = f => gezeigt = true;
            try { WasIstNeu.Zeigen(Thema.DunkelT, 1f, "t", "u", null, "ok"); }
            finally { WasIstNeu.Probe = null; }
            Assert.True(gezeigt);
        }

        [Fact]
        public void AutostartAnUndAus()
        {
            using (new Datenordner())
            {
                // Inside the Datenordner scope autostart starts off, and each assignment is read
                // back.
                Assert.False(Autostart.An);
                Autostart.An = true;
                Assert.True(Autostart.An);
                Autostart.An = false;
                Assert.False(Autostart.An);
            }
        }
    }
}
