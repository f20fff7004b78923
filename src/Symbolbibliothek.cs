using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace DalnoNia
{
    /// <summary>
    /// Die mitgelieferten Symbole, als "bib:STIL/NAME" angesprochen. Sie werden im Code gezeichnet:
    /// "modern" weich und mit Verlauf in 64 px, "retro" als grobes 16-px-Pixelbild, das die
    /// Aufrufer mit nächstem Nachbarn vergrößern. Jeder Stil hat jeden Namen.
    /// </summary>
    internal static class Symbolbibliothek
    {
        public static readonly string[] Stile = { "retro", "modern" };

        private static readonly string[] Einzeln =
            { "haus", "zahnrad", "herz", "stern", "computer", "dokument", "bild", "musik", "video", "download",
              "suche", "wolke", "konsole", "globus", "brief", "papierkorb" };

        private static readonly (string name, Color farbe)[] Ordnerfarben =
        {
            ("blau", Color.FromArgb(58, 134, 232)), ("gelb", Color.FromArgb(244, 196, 48)),
            ("gruen", Color.FromArgb(70, 180, 90)), ("rot", Color.FromArgb(220, 64, 60)),
            ("lila", Color.FromArgb(150, 90, 210)), ("orange", Color.FromArgb(246, 140, 40)),
            ("grau", Color.FromArgb(128, 142, 168)), ("tuerkis", Color.FromArgb(30, 190, 190)),
        };

        private static readonly Dictionary<string, Bitmap> Speicher = new Dictionary<string, Bitmap>();

        public static bool IstKennung(string k)
        {
            if (k == null || !k.StartsWith("bib:", StringComparison.Ordinal)) return false;
            int s = k.IndexOf('/');
            return s > 4 && Stile.Contains(k.Substring(4, s - 4)) && Namen().Contains(k.Substring(s + 1));
        }

        public static IEnumerable<string> Namen()
        {
            foreach (string n in Einzeln) yield return n;
            foreach (var f in Ordnerfarben) { yield return "ordner-" + f.name + "-zu"; yield return "ordner-" + f.name + "-offen"; }
        }

        /// <summary>Der Anzeigename, z. B. "Ordner blau offen" aus "ordner-blau-offen".</summary>
        public static string Anzeige(string name)
        {
            string[] teile = (name ?? "").Split('-');
            if (teile.Length == 3 && teile[0] == "ordner")
                return Texte.Get("sym_ordner") + " " + Texte.Get("sym_" + teile[1]) + (teile[2] == "offen" ? " " + Texte.Get("sym_offen") : "");
            return Texte.Get("sym_" + name);
        }

        /// <summary>Das Bild zur Kennung; null nur für eine unbekannte Kennung. Gleiche Kennung, gleiches Bild.</summary>
        public static Bitmap Bild(string kennung)
        {
            if (!IstKennung(kennung)) return null;
            lock (Speicher)
            {
                if (Speicher.TryGetValue(kennung, out Bitmap b)) return b;
                string stil = kennung.Substring(4, kennung.IndexOf('/') - 4);
                bool modern = stil == "modern";
                int groesse = modern ? 64 : 16;
                b = new Bitmap(groesse, groesse);
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.SmoothingMode = modern ? SmoothingMode.AntiAlias : SmoothingMode.None;
                    g.PixelOffsetMode = modern ? PixelOffsetMode.HighQuality : PixelOffsetMode.None;
                    Zeichnen(g, kennung.Substring(kennung.IndexOf('/') + 1), groesse / 16f, modern);
                }
                Speicher[kennung] = b;
                return b;
            }
        }

        // Alle Formen stehen auf einem Raster von 16 × 16 Einheiten; u ist die Größe einer Einheit.
        private static void Zeichnen(Graphics g, string name, float u, bool modern)
        {
            Func<float, float, float, float, RectangleF> R = (x, y, w, h) => new RectangleF(x * u, y * u, w * u, h * u);
            Func<float[], GraphicsPath> Vieleck = pkt =>
            {
                var p = new GraphicsPath();
                p.AddPolygon(Enumerable.Range(0, pkt.Length / 2).Select(i => new PointF(pkt[2 * i] * u, pkt[2 * i + 1] * u)).ToArray());
                return p;
            };
            Action<Color, GraphicsPath> F = (c, p) => Flaeche(g, c, p, u, modern);
            Action<Color, RectangleF> Kasten = (c, r) => { using (var p = LeistenZeichner.Rund(r, modern ? u * 1.5f : 0)) F(c, p); };
            Action<Color, RectangleF> Kreis = (c, r) => { using (var p = new GraphicsPath()) { p.AddEllipse(r); F(c, p); } };
            Action<Color, float, float, float, float, float> Linie = (c, x1, y1, x2, y2, w) =>
            {
                using (var pen = new Pen(c, Math.Max(1f, w * u)) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                    g.DrawLine(pen, x1 * u, y1 * u, x2 * u, y2 * u);
            };

            if (name.StartsWith("ordner-", StringComparison.Ordinal))
            {
                string[] t = name.Split('-');
                Color c = Ordnerfarben.First(f => f.name == t[1]).farbe;
                using (var rueck = Vieleck(new float[] { 1, 3, 6, 3, 7.5f, 4.5f, 15, 4.5f, 15, 14, 1, 14 })) F(Dunkler(c, 0.78f), rueck);
                Kasten(Color.FromArgb(250, 250, 246), R(2.5f, 5.5f, 11, 6));
                if (t[2] == "offen")
                    using (var vorn = Vieleck(new float[] { 3, 7.5f, 16, 7.5f, 14, 14, 1, 14 })) F(c, vorn);
                else
                    Kasten(c, R(1, 6.5f, 14, 7.5f));
                return;
            }
            switch (name)
            {
                case "haus":
                    Kasten(Color.FromArgb(240, 226, 196), R(3, 7, 10, 8));
                    using (var dach = Vieleck(new float[] { 8, 1, 15.5f, 8, 0.5f, 8 })) F(Color.FromArgb(214, 64, 52), dach);
                    Kasten(Color.FromArgb(140, 86, 50), R(6.5f, 10, 3, 5));
                    Kasten(Color.FromArgb(90, 170, 230), R(10, 9, 2, 2));
                    break;
                case "zahnrad":
                    using (var rad = new GraphicsPath())
                    {
                        // Acht Zähne um einen Kreis, in der Mitte ein Loch.
                        var pkt = new List<PointF>();
                        for (int i = 0; i < 32; i++)
                        {
                            double w = (i - 1.5) * Math.PI / 16;
                            float r = (i % 4 < 2 ? 7.5f : 5.5f) * u;
                            pkt.Add(new PointF(8 * u + r * (float)Math.Cos(w), 8 * u + r * (float)Math.Sin(w)));
                        }
                        rad.AddPolygon(pkt.ToArray());
                        rad.AddEllipse(R(5.5f, 5.5f, 5, 5));
                        F(Color.FromArgb(70, 110, 200), rad);
                    }
                    Kreis(Color.FromArgb(255, 196, 40), R(6.5f, 6.5f, 3, 3));
                    break;
                case "herz":
                    using (var h = new GraphicsPath())
                    {
                        h.AddBezier(8 * u, 4 * u, 5 * u, -0.5f * u, -1 * u, 4 * u, 3 * u, 10 * u);
                        h.AddLine(3 * u, 10 * u, 8 * u, 15 * u);
                        h.AddLine(8 * u, 15 * u, 13 * u, 10 * u);
                        h.AddBezier(13 * u, 10 * u, 17 * u, 4 * u, 11 * u, -0.5f * u, 8 * u, 4 * u);
                        F(Color.FromArgb(226, 40, 70), h);
                    }
                    break;
                case "stern":
                    {
                        var pkt = new List<float>();
                        for (int i = 0; i < 10; i++)
                        {
                            double w = -Math.PI / 2 + i * Math.PI / 5;
                            float r = i % 2 == 0 ? 7.5f : 3.2f;
                            pkt.Add(8 + r * (float)Math.Cos(w)); pkt.Add(8.6f + r * (float)Math.Sin(w));
                        }
                        using (var s = Vieleck(pkt.ToArray())) F(Color.FromArgb(250, 190, 30), s);
                    }
                    break;
                case "computer":
                    Kasten(Color.FromArgb(60, 64, 72), R(1, 2, 14, 10));
                    Kasten(Color.FromArgb(40, 140, 235), R(2, 3, 12, 8));
                    Kasten(Color.FromArgb(150, 156, 166), R(6, 12, 4, 2));
                    Kasten(Color.FromArgb(120, 126, 136), R(3, 14, 10, 1.5f));
                    break;
                case "dokument":
                    using (var blatt = Vieleck(new float[] { 3, 1, 10, 1, 13, 4, 13, 15, 3, 15 })) F(Color.FromArgb(248, 248, 252), blatt);
                    using (var ecke = Vieleck(new float[] { 10, 1, 13, 4, 10, 4 })) F(Color.FromArgb(190, 200, 220), ecke);
                    for (int i = 0; i < 4; i++) Kasten(Color.FromArgb(50, 110, 210), R(5, 6 + i * 2, i == 3 ? 4 : 6, 1));
                    break;
                case "bild":
                    Kasten(Color.FromArgb(120, 190, 245), R(1, 3, 14, 11));
                    Kreis(Color.FromArgb(255, 210, 50), R(10, 4.5f, 3, 3));
                    using (var berg = Vieleck(new float[] { 1, 14, 6, 7, 10, 12, 12, 10, 15, 14 })) F(Color.FromArgb(60, 170, 80), berg);
                    break;
                case "musik":
                    Kreis(Color.FromArgb(150, 70, 210), R(2, 10.5f, 5, 4));
                    Kreis(Color.FromArgb(150, 70, 210), R(9, 9, 5, 4));
                    Kasten(Color.FromArgb(150, 70, 210), R(5.5f, 2, 1.5f, 10.5f));
                    Kasten(Color.FromArgb(150, 70, 210), R(12.5f, 1, 1.5f, 10));
                    using (var balken = Vieleck(new float[] { 5.5f, 2, 14, 0.5f, 14, 3.5f, 5.5f, 5 })) F(Color.FromArgb(150, 70, 210), balken);
                    break;
                case "video":
                    Kasten(Color.FromArgb(222, 50, 50), R(1, 3, 14, 10));
                    using (var play = Vieleck(new float[] { 6.5f, 5.5f, 11, 8, 6.5f, 10.5f })) F(Color.White, play);
                    break;
                case "download":
                    Kasten(Color.FromArgb(90, 100, 115), R(2, 12, 12, 2.5f));
                    using (var pfeil = Vieleck(new float[] { 6, 1, 10, 1, 10, 6, 13, 6, 8, 11, 3, 6, 6, 6 })) F(Color.FromArgb(40, 175, 90), pfeil);
                    break;
                case "suche":
                    Linie(Color.FromArgb(150, 95, 45), 10, 10, 14.5f, 14.5f, 2.5f);
                    Kreis(Color.FromArgb(70, 120, 200), R(1, 1, 11, 11));
                    Kreis(Color.FromArgb(190, 225, 250), R(3, 3, 7, 7));
                    break;
                case "wolke":
                    using (var w = new GraphicsPath())
                    {
                        w.AddEllipse(R(1, 6, 7, 7)); w.AddEllipse(R(4, 3, 8, 8)); w.AddEllipse(R(9, 6, 6, 7)); w.AddRectangle(R(4, 9, 8, 4));
                        w.FillMode = FillMode.Winding;
                        using (var reg = new Region(w)) using (var b = new SolidBrush(Color.FromArgb(90, 170, 240))) g.FillRegion(b, reg);
                    }
                    break;
                case "konsole":
                    Kasten(Color.FromArgb(30, 34, 40), R(1, 2, 14, 12));
                    Kasten(Color.FromArgb(60, 120, 210), R(1, 2, 14, 2.5f));
                    Linie(Color.FromArgb(80, 230, 110), 3.5f, 7, 5.5f, 9, 1.2f);
                    Linie(Color.FromArgb(80, 230, 110), 5.5f, 9, 3.5f, 11, 1.2f);
                    Kasten(Color.FromArgb(80, 230, 110), R(7, 10.5f, 4, 1.2f));
                    break;
                case "globus":
                    Kreis(Color.FromArgb(40, 120, 220), R(1, 1, 14, 14));
                    using (var land = new GraphicsPath())
                    {
                        land.AddEllipse(R(3, 3, 5, 4)); land.AddEllipse(R(8, 8, 5, 5)); land.AddEllipse(R(4, 9, 3, 3));
                        F(Color.FromArgb(70, 190, 90), land);
                    }
                    break;
                case "brief":
                    Kasten(Color.FromArgb(250, 236, 190), R(1, 3, 14, 10));
                    using (var klappe = Vieleck(new float[] { 1, 3, 15, 3, 8, 9 })) F(Color.FromArgb(236, 206, 130), klappe);
                    Kasten(Color.FromArgb(220, 60, 60), R(11, 4, 3, 3));
                    break;
                case "papierkorb":
                    using (var korb = Vieleck(new float[] { 3, 4, 13, 4, 12, 15, 4, 15 })) F(Color.FromArgb(60, 160, 110), korb);
                    Kasten(Color.FromArgb(40, 120, 80), R(2, 2.5f, 12, 2));
                    Kasten(Color.FromArgb(40, 120, 80), R(6, 1, 4, 2));
                    for (int i = 0; i < 3; i++) Kasten(Color.FromArgb(180, 230, 200), R(5.2f + i * 2.2f, 6, 1, 7));
                    break;
            }
        }

        // Modern: Verlauf von hell nach dunkel mit weicher Kante; retro: flache Farbe.
        private static void Flaeche(Graphics g, Color c, GraphicsPath p, float u, bool modern)
        {
            RectangleF box = p.GetBounds();
            if (modern && box.Width > 0 && box.Height > 0)
            {
                using (var b = new LinearGradientBrush(RectangleF.Inflate(box, 0, 1), Heller(c, 0.25f), Dunkler(c, 0.85f), 90f))
                    g.FillPath(b, p);
                using (var pen = new Pen(Color.FromArgb(120, Dunkler(c, 0.6f)), u * 0.35f))
                    g.DrawPath(pen, p);
            }
            else
            {
                using (var b = new SolidBrush(c)) g.FillPath(b, p);
            }
        }

        private static Color Dunkler(Color c, float f) => Color.FromArgb(c.A, (int)(c.R * f), (int)(c.G * f), (int)(c.B * f));
        private static Color Heller(Color c, float f) => Color.FromArgb(c.A, c.R + (int)((255 - c.R) * f), c.G + (int)((255 - c.G) * f), c.B + (int)((255 - c.B) * f));
    }
}
