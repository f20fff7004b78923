using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DalnoNia
{
    /// <summary>
    /// Die Teilchen des Effekts „Kristall“: sie fliegen vom Startpunkt in die Fläche, funkeln und
    /// vergehen, während das Menü darunter erscheint. Gleiche Größe, gleicher Start, gleiches Bild.
    /// </summary>
    internal sealed class Kristalle
    {
        private readonly List<(PointF ziel, float groesse, float verzug, float drehung)> teile = new List<(PointF, float, float, float)>();
        private readonly PointF start;

        public Kristalle(Size groesse, PointF start, int anzahl)
        {
            this.start = start;
            var zufall = new Random(groesse.Width * 31 + groesse.Height + anzahl);
            // Je Strahl mehrere Kristalle, die sich über die ganze Fläche verteilen.
            for (int i = 0; i < anzahl * 6; i++)
            {
                var ziel = new PointF((float)zufall.NextDouble() * groesse.Width, (float)zufall.NextDouble() * groesse.Height);
                teile.Add((ziel, 3f + (float)zufall.NextDouble() * Math.Max(4f, groesse.Width / 40f), (float)zufall.NextDouble() * 0.35f, (float)zufall.NextDouble() * 90f));
            }
        }

        /// <summary>Zeichnet die Teilchen zur Zeit t (0 bis 1); bei 1 ist keines mehr zu sehen.</summary>
        internal void Malen(Graphics g, float t, Thema thema)
        {
            if (t >= 1) return;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (var k in teile)
            {
                float u = Math.Max(0f, Math.Min(1f, (t - k.verzug) / (1f - k.verzug)));
                if (u <= 0) continue;
                float weg = 1f - (1f - u) * (1f - u);
                float x = start.X + (k.ziel.X - start.X) * weg, y = start.Y + (k.ziel.Y - start.Y) * weg;
                float r = k.groesse * (1f - u * 0.6f);
                int alpha = (int)(230 * (1f - u));
                var pkt = new PointF[4];
                for (int i = 0; i < 4; i++)
                {
                    double w = (k.drehung + 90 * i + 360 * u) * Math.PI / 180;
                    float l = i % 2 == 0 ? r : r * 0.55f;
                    pkt[i] = new PointF(x + l * (float)Math.Cos(w), y + l * (float)Math.Sin(w));
                }
                using (var b = new SolidBrush(Color.FromArgb(alpha, Aufhellen(thema.Accent))))
                    g.FillPolygon(b, pkt);
                using (var p = new Pen(Color.FromArgb(alpha, Color.White), 1f))
                    g.DrawPolygon(p, pkt);
            }
        }

        private static Color Aufhellen(Color c) => Color.FromArgb(Math.Min(255, c.R + 40), Math.Min(255, c.G + 40), Math.Min(255, c.B + 40));
    }
}
