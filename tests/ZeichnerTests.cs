/*
 * Tests the layout math of LeistenZeichner and DockZeichner on settings with six entries. The math
 * covers the grow factors each entry gets from a chosen index (Ziele) or a pointer position
 * (Fisch), the lengths those factors add up to, which entry lies under a position, and where
 * Abbilden maps the pointer. Each test builds its settings through Sechs. It then feeds the
 * factors into Breite, Laenge, RuheIndex or Malen and checks that the results agree with each
 * other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

namespace DalnoNia.Tests
{
    public class ZeichnerTests
    {
        /// <summary>
        /// Always yields six entries, S0 to S5; with trenner set, index 3 becomes a separator
        /// instead, so the counts used by the tests stay six.
        /// </summary>
        private static Einstellungen Sechs(int zoom, int breite, bool trenner = false)
        {
            var e = new Einstellungen { Zoom = zoom, ZoomBreite = breite, Groesse = "gross" };
            for (int i = 0; i < 6; i++) e.Eintraege.Add(trenner && i == 3 ? new Eintrag { Typ = "trenner" } : new Eintrag { Name = "S" + i, Ziel = "x" + i });
            return e;
        }

        [Fact]
        public void ZieleVergroessernDenEintragUndStufenDieNachbarnAb()
        {
            var e = Sechs(200, 1);
            float[] f = LeistenZeichner.Ziele(6, 2, e);
            // With Zoom 200 the chosen index 2 reaches exactly 2, its two neighbours lie between 1
            // and 2 and match, and index 0, two places away, stays at 1 while ZoomBreite is 1.
            Assert.Equal(2f, f[2], 3);
            Assert.True(f[1] > 1f && f[1] < 2f && Math.Abs(f[1] - f[3]) < 0.001f);
            Assert.Equal(1f, f[0], 3);
            // A ZoomBreite of 2 lets index 0 grow too; Zoom 100 then flattens every factor to 1 in
            // both classes.
            e.ZoomBreite = 2;
            Assert.True(LeistenZeichner.Ziele(6, 2, e)[0] > 1f);
            e.Zoom = 100;
            Assert.All(LeistenZeichner.Ziele(6, 2, e), x => Assert.Equal(1f, x, 3));
            Assert.All(DockZeichner.Ziele(e.Eintraege, 2, e), x => Assert.Equal(1f, x, 3));
        }

        [Fact]
        public void LeisteFischUndAbbildenHaltenDenZeigerAufSeinemSymbol()
        {
            var e = Sechs(250, 1);
            float s = 1.5f;
            int slot = LeistenZeichner.Slot(e.SymbolPx, s);
            // Math.Round rounds halves to even, so with scale 1.5 the margin is round(4.5) = 4 and
            // mitte2 is 4 plus 2.5 slots, the middle of index 2.
            float rand = (float)Math.Round(3f * s);
            float mitte2 = rand + 2.5f * slot;
            float[] f = LeistenZeichner.Fisch(e.Eintraege, mitte2, e, s);
            // Right over a slot middle the factor is the full 2.5 from Zoom 250, while index 5
            // stays at 1.
            Assert.Equal(2.5f, f[2], 2);
            Assert.Equal(1f, f[5], 3);
            Assert.Equal(2, LeistenZeichner.RuheIndex(e.Eintraege, mitte2, e.SymbolPx, s));
            // A position before the bar belongs to no entry.
            Assert.Equal(-1, LeistenZeichner.RuheIndex(e.Eintraege, -1, e.SymbolPx, s));
            float[] eins = Enumerable.Repeat(1f, 6).ToArray();
            // With every factor at 1 the mapped position equals the pointer.
            Assert.Equal(mitte2, LeistenZeichner.Abbilden(e.Eintraege, eins, mitte2, e.SymbolPx, s), 2);
            float gesamt = LeistenZeichner.Breite(e.Eintraege, eins, e.SymbolPx, s);
            // The sweep covers the resting width in steps of 3: the mapped pointer must fall
            // inside the grown field of the entry RuheIndex finds, whose start is the margin plus
            // the grown widths before it.
            for (float u = rand; u < gesamt - rand; u += 3)
            {
                float[] g = LeistenZeichner.Fisch(e.Eintraege, u, e, s);
                int i = LeistenZeichner.RuheIndex(e.Eintraege, u, e.SymbolPx, s);
                float start = rand + Enumerable.Range(0, i).Sum(j => slot * g[j]);
                float abb = LeistenZeichner.Abbilden(e.Eintraege, g, u, e.SymbolPx, s);
                Assert.InRange(abb, start, start + slot * g[i]);
                // A small move changes the factors only a little.
                Assert.True(LeistenZeichner.Fisch(e.Eintraege, u + 2, e, s).Zip(g, (a, b) => Math.Abs(a - b)).Max() < 0.1f);
            }
        }

        [Fact]
        public void TrennerBleibtVierZehntelEinesPlatzes()
        {
            var e = Sechs(200, 1, trenner: true);
            float[] gross = Enumerable.Repeat(2f, 6).ToArray();
            // At factor 2 the separator must still add only 0.4 of a slot to the length, so it
            // ignores its factor.
            float ohne = DockZeichner.Laenge(e.Eintraege.Where(x => !x.IstTrenner).ToList(), gross.Take(5).ToArray(), 48, 1f);
            Assert.Equal(ohne + DockZeichner.Slot(48, 1f) * 0.4f, DockZeichner.Laenge(e.Eintraege, gross, 48, 1f), 2);
            // 3.2 slots past the margin is the middle of the separator's 0.4 slot after three full
            // slots, and there RuheIndex reports -1.
            Assert.Equal(-1, DockZeichner.RuheIndex(e.Eintraege, DockZeichner.Rand(1f) + 3.2f * DockZeichner.Slot(48, 1f), 48, 1f));
        }

        [Fact]
        public void DockBleibtImFensterUndDerZeigerAufSeinemSymbol()
        {
            foreach (var e in new[] { Sechs(150, 1, true), Sechs(200, 3, true) })
            {
                float s = 1.25f;
                int px = e.DockPx, slot = DockZeichner.Slot(px, s);
                // lang is the length with no factors passed, and rueck is the room Zusatz keeps on
                // each side.
                float lang = DockZeichner.Laenge(e.Eintraege, null, px, s);
                float rueck = DockZeichner.Zusatz(e.Eintraege, e, px, s);
                for (float u = 0; u < lang; u += 2)
                {
                    float[] f = DockZeichner.Fisch(e.Eintraege, u, e, px, s);
                    float breit = DockZeichner.Laenge(e.Eintraege, f, px, s);
                    // The grown dock stays centred on the resting one, so it starts half its
                    // growth further left, and it must never leave the room of lang plus rueck on
                    // both sides.
                    float anf = rueck - (breit - lang) / 2f;
                    Assert.True(anf >= 0 && anf + breit <= lang + 2 * rueck, "abgeschnitten bei " + u);
                    int rein = DockZeichner.RuheIndex(e.Eintraege, u, px, s);
                    if (rein < 0) continue;
                    // zp is where the entry under the pointer starts, with separators at 0.4 slot
                    // and other entries at slot times their factor; the pointer, moved by rueck,
                    // must lie inside that field.
                    float zp = anf + DockZeichner.Rand(s) + Enumerable.Range(0, rein).Sum(j => e.Eintraege[j].IstTrenner ? slot * 0.4f : slot * f[j]);
                    Assert.InRange(rueck + u, zp, zp + slot * f[rein]);
                }
                // The entry under the mouse in the middle of the dock gets the full zoom.
                float mitte1 = DockZeichner.Rand(s) + 1.5f * slot;
                Assert.Equal(DockZeichner.Zoom(e), DockZeichner.Fisch(e.Eintraege, mitte1, e, px, s)[1], 2);
            }
        }

        [Fact]
        public void GezeichneteFelderPassenZurTrefferpruefung()
        {
            var e = Sechs(150, 1, true);
            float s = 1f;
            float[] f = LeistenZeichner.Ziele(6, 1, e);
            using (var bm = new Bitmap(800, 200))
            using (var g = Graphics.FromImage(bm))
            {
                RectangleF[] leiste = LeistenZeichner.Malen(g, 700, 0, e.Eintraege, e, s, Thema.DunkelT, f, 1, false);
                // Malen gets 700 as the right end, so the bar starts at 700 minus its width and
                // the first field 3 pixels further in, the margin at scale 1.
                float links = 700 - LeistenZeichner.Breite(e.Eintraege, f, e.SymbolPx, s);
                Assert.Equal(6, leiste.Length);
                Assert.Equal(links + 3, leiste[0].X, 1);
                Assert.True(leiste[1].Width > leiste[0].Width);
                // Each edge value is checked against one bitmap side: 0 left, 1 top, 2 right, 3
                // bottom.
                foreach (int kante in new[] { 0, 1, 2, 3 })
                {
                    // Index 4 is the grown entry, so its field must be the longest along the edge.
                    float[] d = DockZeichner.Ziele(e.Eintraege, 4, e);
                    RectangleF[] dock = DockZeichner.Malen(g, kante, bm.Size, 10, 4, e.Eintraege, e, 48, s, Thema.HellT, d, 4, false, true, null, x => true, -1);
                    // Along the edge the fields follow each other without gaps, the grown one widest.
                    for (int i = 1; i < 6; i++)
                        Assert.Equal(DockZeichner.Waagrecht(kante) ? dock[i - 1].Right : dock[i - 1].Bottom, DockZeichner.Waagrecht(kante) ? dock[i].X : dock[i].Y, 1);
                    Assert.Equal(dock.Max(r => DockZeichner.Waagrecht(kante) ? r.Width : r.Height), DockZeichner.Waagrecht(kante) ? dock[4].Width : dock[4].Height);
                    // The fields touch the edge side of the area at the given distance.
                    float nah = kante == 0 ? dock[0].X : kante == 1 ? dock[0].Y : kante == 2 ? bm.Width - dock[0].Right : bm.Height - dock[0].Bottom;
                    Assert.Equal(4f, nah, 1);
                }
            }
        }
    }
}
