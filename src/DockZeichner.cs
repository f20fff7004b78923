using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace DalnoNia
{
    /// <summary>
    /// Maße und Zeichnung des Docks an einer der vier Kanten (0 links, 1 oben, 2 rechts, 3 unten).
    /// Entlang der Kante liegen Rand, Einträge und Rand; quer dazu steht die Platte an der Kante,
    /// die Symbole wachsen von ihr weg, die Namen stehen auf der von der Kante abgewandten Seite.
    /// Das vergrößerte Dock bleibt um seine Mitte zentriert.
    /// </summary>
    internal static class DockZeichner
    {
        public static bool Waagrecht(int kante) => kante == 1 || kante == 3;

        public static float[] Eins(int anzahl) => Enumerable.Repeat(1f, anzahl).ToArray();

        public static int Slot(int px, float skala) => (int)Math.Round((px + 12) * skala);

        /// <summary>Der Rand vor dem ersten und nach dem letzten Eintrag.</summary>
        public static float Rand(float skala) => (float)Math.Round(8f * skala);

        /// <summary>Der größte Faktor, 1,5 bei Zoom 150.</summary>
        public static float Zoom(Einstellungen e) => 1f + LeistenZeichner.Wachstum(e);

        /// <summary>Die Länge entlang der Kante; faktoren null heißt Ruhe.</summary>
        public static float Laenge(List<Eintrag> liste, float[] faktoren, int px, float skala)
        {
            return 2 * Rand(skala) + LeistenZeichner.Weiten(liste, faktoren, Slot(px, skala)).Sum();
        }

        /// <summary>Platz zu jeder Seite, in den das zentriert wachsende Dock hineinwächst.</summary>
        public static int Zusatz(List<Eintrag> liste, Einstellungen e, int px, float skala)
        {
            return (int)Math.Ceiling(Slot(px, skala) * LeistenZeichner.Wachstum(e) * (Math.Max(1, e.ZoomBreite) + 1.5f) / 2f);
        }

        /// <summary>Die Dicke der Platte quer zur Kante.</summary>
        public static int Dicke(int px, float skala) => Slot(px, skala) + (int)(6 * skala);

        /// <summary>Platz für die Namen: quer zur Kante eine Zeile hoch oder so breit wie der längste Name.</summary>
        public static int NamenPlatz(List<Eintrag> liste, Einstellungen e, bool waagrecht, float skala)
        {
            if (!e.Beschriftung) return 0;
            using (var bm = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bm))
            using (Font f = LeistenZeichner.NamenSchrift(e, skala))
            {
                if (waagrecht) return (int)Math.Ceiling(g.MeasureString("Äg", f).Height + 10 * skala);
                float breit = liste.Where(x => !x.IstTrenner).Select(x => g.MeasureString(x.Name ?? "", f).Width).DefaultIfEmpty(0).Max();
                return (int)Math.Ceiling(Math.Min(breit, 220 * skala) + 16 * skala);
            }
        }

        public static float[] Ziele(List<Eintrag> liste, int index, Einstellungen e) => LeistenZeichner.Ziele(liste.Count, index, e);

        public static int RuheIndex(List<Eintrag> liste, float maus, int px, float skala)
            => LeistenZeichner.RuheIndexBei(liste, maus, Slot(px, skala), Rand(skala));

        /// <summary>
        /// Die Faktoren nach der Stelle des Zeigers im ruhenden Dock (-1: außerhalb). Wie bei der
        /// Leiste nach dem Abstand in Plätzen; weil das Dock aber um seine Mitte wächst, wird das
        /// Wachstum auf der einen Seite des Zeigers gekürzt, sobald es das auf der anderen so weit
        /// übertrifft, dass der Zeiger sein Symbol verlöre (an den Enden des Docks).
        /// </summary>
        public static float[] Fisch(List<Eintrag> liste, float maus, Einstellungen e, int px, float skala)
        {
            int slot = Slot(px, skala);
            float rand = Rand(skala);
            float[] w = LeistenZeichner.Weiten(liste, null, slot);
            // Der Eintrag unter dem Zeiger und der Anteil a, an dem der Zeiger in ihm steht.
            int k = -1;
            float a = 0, x = rand;
            for (int i = 0; i < w.Length && maus >= 0; i++)
            {
                if (maus >= x && maus < x + w[i]) { k = i; a = (maus - x) / w[i]; break; }
                x += w[i];
            }
            // Die Mitte der Vergrößerung folgt dem Zeiger in der Mitte eines Symbols rasch und an
            // seinen Grenzen kaum: so holt das nachziehende Dock den Zeiger dort sicher ein.
            float mitte = k < 0 ? maus : x + w[k] * a * a * (3f - 2f * a);
            float[] f = LeistenZeichner.FischBei(liste, mitte, e, slot, rand);
            if (k < 0) return f;
            Func<int, float> Zuwachs = i => liste[i].IstTrenner ? 0f : w[i] * (f[i] - 1f);
            float links = 0, rechts = 0;
            for (int i = 0; i < f.Length; i++) { if (i < k) links += Zuwachs(i); else if (i > k) rechts += Zuwachs(i); }
            // Zentriertes Wachsen verschiebt den Zeiger um (links - rechts) / 2 gegen sein Symbol.
            // Das Übergewicht einer Seite folgt darum einer Bahn, die an den Grenzen des Symbols
            // genau die des Nachbarn trifft und es dazwischen hält; was darüber hinausgeht (an den
            // Enden des Docks, neben Trennern), wird auf der schwereren Seite gekürzt.
            float fk = liste[k].IstTrenner ? 1f : f[k];
            float h = a * a * (3f - 2f * a);
            float bahn = (1f - 2f * h) * (fk - 1f) * w[k], spiel = 4f * w[k] * a * a * (1 - a) * (1 - a);
            float d = links - rechts;
            if (d > bahn + spiel && links > 0) Kuerzen(f, liste, 0, k, Math.Max(0f, (rechts + bahn + spiel) / links));
            else if (d < bahn - spiel && rechts > 0) Kuerzen(f, liste, k + 1, f.Length, Math.Max(0f, (links - bahn + spiel) / rechts));
            return f;
        }

        private static void Kuerzen(float[] f, List<Eintrag> liste, int von, int bis, float anteil)
        {
            for (int i = von; i < bis; i++) if (!liste[i].IstTrenner) f[i] = 1f + (f[i] - 1f) * Math.Min(1f, anteil);
        }

        /// <summary>
        /// Zeichnet das Dock in eine Fläche der Größe flaeche an der Kante kante: entlang der Kante
        /// ab anfang, quer dazu abstand von der Kante. alleNamen: jeder Eintrag beschriftet, sonst
        /// nur der unter dem Zeiger. Gibt die Felder der Einträge zurück.
        /// </summary>
        public static RectangleF[] Malen(Graphics g, int kante, Size flaeche, float anfang, float abstand, List<Eintrag> liste, Einstellungen e, int px, float skala, Thema t,
            float[] faktoren, int hover, bool gedrueckt, bool alleNamen, float[] hub, Func<Eintrag, bool> laeuft, int zieht)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            int slot = Slot(px, skala);
            float[] w = LeistenZeichner.Weiten(liste, faktoren, slot);
            float lang = 2 * Rand(skala) + w.Sum();
            int dicke = Dicke(px, skala);
            // Entlang u, quer v (0 an der Bildschirmkante) in Bildpunkte der Fläche.
            Func<float, float, float, float, RectangleF> R = (u, v, du, dv) =>
                kante == 3 ? new RectangleF(u, flaeche.Height - v - dv, du, dv)
                : kante == 1 ? new RectangleF(u, v, du, dv)
                : kante == 0 ? new RectangleF(v, u, dv, du)
                : new RectangleF(flaeche.Width - v - dv, u, dv, du);
            LeistenZeichner.Platte(g, R(anfang, abstand, lang, dicke), 10 * skala, e, t, skala);
            var felder = new RectangleF[liste.Count];
            float gross = px * skala, sockel = abstand + (dicke - gross) / 2f;
            float pos = anfang + Rand(skala);
            var namen = new List<(int i, RectangleF bild)>();
            for (int i = 0; i < liste.Count; i++)
            {
                float f = faktoren != null && i < faktoren.Length ? Math.Max(1f, faktoren[i]) : 1f;
                felder[i] = R(pos, abstand, w[i], Math.Max(dicke, sockel - abstand + gross * f));
                if (liste[i].IstTrenner)
                {
                    RectangleF r = R(pos + w[i] / 2f, abstand + dicke * 0.2f, 0, dicke * 0.6f);
                    LeistenZeichner.Trenner(g, r.Location, new PointF(r.Right, r.Bottom), t, skala);
                }
                else
                {
                    float hy = hub != null && i < hub.Length ? hub[i] : 0f;
                    RectangleF bild = R(pos + (w[i] - gross * f) / 2f, sockel + hy, gross * f, gross * f);
                    RectangleF punkt = R(pos + w[i] / 2f, abstand + 2.5f * skala, 0, 0);
                    LeistenZeichner.Eintragen(g, liste[i], bild, e, t, skala, f, i == hover, i == hover && gedrueckt, i == zieht,
                        laeuft != null && e.LaufendPunkt && laeuft(liste[i]), punkt.Location);
                    if (e.Beschriftung && i != zieht && (alleNamen || i == hover)) namen.Add((i, bild));
                }
                pos += w[i];
            }
            // Die Namen zuletzt, damit kein Nachbarsymbol sie verdeckt.
            foreach (var (i, b) in namen)
            {
                float l = 4 * skala;
                // Stehen alle Namen nebeneinander, bleibt jeder in der Breite seines Feldes.
                float breit = alleNamen ? (kante == 1 || kante == 3 ? felder[i].Width : 0) - 10 * skala : 0;
                if (kante == 3) LeistenZeichner.Name(g, liste[i].Name, new PointF(b.X + b.Width / 2f, b.Y - l), 3, e, t, skala, breit);
                else if (kante == 1) LeistenZeichner.Name(g, liste[i].Name, new PointF(b.X + b.Width / 2f, b.Bottom + l), 0, e, t, skala, breit);
                else if (kante == 0) LeistenZeichner.Name(g, liste[i].Name, new PointF(b.Right + l + 4 * skala, b.Y + b.Height / 2f), 1, e, t, skala);
                else LeistenZeichner.Name(g, liste[i].Name, new PointF(b.X - l - 4 * skala, b.Y + b.Height / 2f), 2, e, t, skala);
            }
            return felder;
        }
    }
}
