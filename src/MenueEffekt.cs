using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace DalnoNia
{
    /// <summary>
    /// Die Effekte beim Öffnen des Menüs: aufrollen (von der Kante her enthüllt), pixel (in
    /// Blöcken), kristall (Teilchen, darunter blendet das Menü auf), gleiten (aus der Kante
    /// herein) und aus. Bei t = 1 steht genau das fertige Bild.
    /// </summary>
    internal static class MenueEffekt
    {
        private static readonly string[] Alle = { "aufrollen", "pixel", "kristall", "gleiten" };
        private static readonly Random Zufall = new Random();

        /// <summary>Der Effekt zur Einstellung; „zufall“ wählt einen, Unbekanntes rollt auf.</summary>
        public static string Waehlen(string effekt)
        {
            if (effekt == "zufall") return Alle[Zufall.Next(Alle.Length)];
            return effekt == "aus" || Array.IndexOf(Alle, effekt) >= 0 ? effekt : "aufrollen";
        }

        /// <summary>Die Dauer in Millisekunden.</summary>
        public static int Dauer(string tempo) => tempo == "schnell" ? 200 : tempo == "langsam" ? 650 : 380;

        public static void Malen(Graphics g, Bitmap fertig, string effekt, float t, Thema thema, Kristalle kristalle)
        {
            int w = fertig.Width, h = fertig.Height;
            if (t >= 1 || effekt == "aus") { g.DrawImageUnscaled(fertig, 0, 0); return; }
            t = Math.Max(0f, t);
            float e = 1f - (1f - t) * (1f - t) * (1f - t);     // schnell los, sanft am Ende
            switch (effekt)
            {
                case "aufrollen":
                    {
                        int sicht = (int)Math.Round(h * e);
                        if (sicht > 0) g.DrawImage(fertig, new Rectangle(0, h - sicht, w, sicht), new Rectangle(0, h - sicht, w, sicht), GraphicsUnit.Pixel);
                        break;
                    }
                case "gleiten":
                    {
                        int weg = (int)Math.Round(h * 0.35f * (1f - e));
                        Durchsichtig(g, fertig, new Rectangle(0, weg, w, h - weg), new Rectangle(0, 0, w, h - weg), e);
                        break;
                    }
                case "pixel":
                    {
                        // Blöcke in fester, gemischter Reihenfolge; jeder erscheint, wenn t seine Schwelle erreicht.
                        int block = Math.Max(6, Math.Min(w, h) / 14);
                        for (int y = 0; y < h; y += block)
                            for (int x = 0; x < w; x += block)
                            {
                                int n = (x / block * 73 + y / block * 151) % 97;
                                if (n / 97f < e) g.DrawImage(fertig, new Rectangle(x, y, Math.Min(block, w - x), Math.Min(block, h - y)),
                                    new Rectangle(x, y, Math.Min(block, w - x), Math.Min(block, h - y)), GraphicsUnit.Pixel);
                            }
                        break;
                    }
                default:
                    Durchsichtig(g, fertig, new Rectangle(0, 0, w, h), new Rectangle(0, 0, w, h), t * t);
                    kristalle?.Malen(g, t, thema);
                    break;
            }
        }

        private static void Durchsichtig(Graphics g, Bitmap bild, Rectangle ziel, Rectangle quelle, float deck)
        {
            if (ziel.Height <= 0) return;
            using (var a = new ImageAttributes())
            {
                a.SetColorMatrix(new ColorMatrix { Matrix33 = Math.Max(0f, Math.Min(1f, deck)) });
                g.DrawImage(bild, ziel, quelle.X, quelle.Y, quelle.Width, quelle.Height, GraphicsUnit.Pixel, a);
            }
        }
    }
}
