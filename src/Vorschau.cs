/*
 * Draws a scaled preview of a dock inside a control and animates how much each entry is magnified
 * as the mouse moves over it. OnPaint fits and centres the strip, hands the drawing to
 * DockZeichner.Malen and keeps the returned entry rectangles in felder. OnMouseMove hit-tests
 * those rectangles to pick the hovered entry, and the timer then calls Schritt to ease the factors
 * in f toward DockZeichner.Ziele. The hovered index is also reported to OrdnerAufklapper so folder
 * entries can open. Hit testing depends on an earlier paint, because felder starts empty.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace DalnoNia
{
    /// Die Galerie auf der Karte – eine stille Nachbildung der Leiste: ein Hauch von Lupe über dem Feld, die Ordner klappen wie im Start auf.
    internal sealed class Vorschau : Control
    {
        public Einstellungen E;
        public Thema T = Thema.DunkelT;
        public float Skala = 1f;
        public bool Ausschnitt;
        /// <summary>
        /// Preferred height for settings e: the dock size is first clamped to 24–96 px, then side
        /// edges give 160–300 px and top or bottom edges give 120–230 px.
        /// </summary>
        public static int Hoehe(Einstellungen e)
        {
            int g = Math.Max(24, Math.Min(96, e.DockPx));
            if (e.DockKante == "links" || e.DockKante == "rechts")
                return Math.Max(160, Math.Min(300, (int)DockZeichner.Laenge(e.Eintraege, null, g, 1f) + DockZeichner.Zusatz(e.Eintraege, e, g, 1f) + 24));
            return Math.Max(120, Math.Min(230, DockZeichner.Dicke(g, 1f) + (int)(g * (DockZeichner.Zoom(e) - 1f)) + (int)(g * 0.45f) + DockZeichner.NamenPlatz(e.Eintraege, e, true, 1f) + 34));
        }

        /// <summary>
        /// Current magnification per entry, eased by Schritt and reset whenever its length differs
        /// from the entry count.
        /// </summary>
        private float[] f = new float[0];
        /// <summary>
        /// Entry rectangles from the last paint, indexed like E.Eintraege.
        /// </summary>
        private RectangleF[] felder = new RectangleF[0];
        private int hover = -1;
        private readonly Timer takt = new Timer { Interval = 15 };
        private readonly OrdnerAufklapper klapper;
        /// <summary>
        /// Time since the hovered index last changed, passed to LeistenFenster.Halten.
        /// </summary>
        private readonly Stopwatch wechselUhr = Stopwatch.StartNew();

        public Vorschau()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            takt.Tick += (a, b) => Schritt();
            klapper = new OrdnerAufklapper(this, () => T);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { takt.Dispose(); klapper.Dispose(); }
            base.Dispose(disposing);
        }

        private Eintrag OrdnerBei(int i)
        {
            if (i < 0 || i >= E.Eintraege.Count || !MenueInhalt.IstOrdner(E.Eintraege[i])) return null;
            return E.Eintraege[i];
        }

        private Rectangle FeldVon(int i)
        {
            if (i < 0 || i >= felder.Length) return Rectangle.Empty;
            return Rectangle.Round(felder[i]);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            int dr = -1;
            // An einem Trenner hängt bewusst kein Ordner.
            for (int i = 0; i < felder.Length; i++) if (felder[i].Contains(e.Location) && !E.Eintraege[i].IstTrenner) { dr = i; break; }
            // True while the pointer stays inside the previous entry grown by 2 px sideways and 3
            // px vertically, which gives Halten a margin against flicker at the edges.
            bool imDelta = hover >= 0 && hover < felder.Length && RectangleF.Inflate(felder[hover], 2f, 3f).Contains(e.Location);
            dr = LeistenFenster.Halten(hover, dr, imDelta, wechselUhr.ElapsedMilliseconds);
            // A new index restarts the change clock and the animation timer.
            if (dr != hover) { hover = dr; wechselUhr.Restart(); takt.Start(); }
            klapper.Melden(OrdnerBei(hover), FeldVon(hover), E.StapelVerzoegerung);
        }
        protected override void OnMouseLeave(EventArgs e) { hover = -1; takt.Start(); klapper.Melden(null, Rectangle.Empty, -1); }

        /// <summary>
        /// Moves each factor by a fraction t of its remaining gap on every 15 ms tick; e.g. a gap
        /// of 1.0 at the middle speed (0.25) leaves 0.75 and then 0.5625. Gaps below 0.01 snap to
        /// the target, and the timer stops once no factor moved.
        /// </summary>
        private void Schritt()
        {
            float[] ziel = DockZeichner.Ziele(E.Eintraege, hover, E);
            if (f.Length != ziel.Length) f = DockZeichner.Eins(ziel.Length);
            float t = E.ZoomTempo == "schnell" ? 0.45f : (E.ZoomTempo == "langsam" ? 0.12f : 0.25f);
            bool fertig = true;
            for (int i = 0; i < ziel.Length; i++)
            {
                float d = ziel[i] - f[i];
                if (Math.Abs(d) < 0.01f) { f[i] = ziel[i]; continue; }
                f[i] += d * t;
                fertig = false;
            }
            Invalidate();
            if (fertig) takt.Stop();
        }

        /// <summary>
        /// Sets hover and jumps straight to the target factors, skipping the easing.
        /// </summary>
        public void ProbeHover(int i) { hover = i; f = DockZeichner.Ziele(E.Eintraege, i, E); Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            // Mixes three parts Inset with one part Accent in each channel, e.g. R values 40 and
            // 200 give (120+200)/4 = 80.
            Color teal = Color.FromArgb((T.Inset.R * 3 + T.Accent.R) / 4, (T.Inset.G * 3 + T.Accent.G) / 4, (T.Inset.B * 3 + T.Accent.B) / 4);
            using (var bg = new LinearGradientBrush(new Rectangle(0, 0, Math.Max(1, Width), Math.Max(1, Height)), T.Inset, teal, 60f)) g.FillRectangle(bg, ClientRectangle);
            using (GraphicsPath p = LeistenZeichner.Rund(new RectangleF(0.5f, 0.5f, Width - 1, Height - 1), 8f * Skala))
            using (Pen pe = new Pen(T.Line)) g.DrawPath(pe, p);
            if (f.Length != E.Eintraege.Count) f = DockZeichner.Eins(E.Eintraege.Count);
            if (E.Eintraege.Count == 0) { felder = new RectangleF[0]; return; }
            string kante = E.DockKante ?? "oben";
            // Edge index: links 0, oben 1, rechts 2, any other value 3.
            int k = kante == "links" ? 0 : kante == "rechts" ? 2 : kante == "oben" ? 1 : 3;
            bool waag = DockZeichner.Waagrecht(k);
            int real = Math.Max(24, Math.Min(96, E.DockPx));
            float s = Skala;
            float lang = DockZeichner.Laenge(E.Eintraege, null, real, s) + DockZeichner.Zusatz(E.Eintraege, E, real, s);
            float dick = DockZeichner.Dicke(real, s) + real * s * (DockZeichner.Zoom(E) - 1f) + DockZeichner.NamenPlatz(E.Eintraege, E, waag, s) + 12f * s;
            float nadel = (waag ? Width : Height) - 16f * s;
            float kreuz = (waag ? Height : Width) - 8f * s;
            // Shrink factor so the unzoomed length fits along the dock and the thickness fits
            // across it; e.g. 300 px available over 400 px needed gives 0.75. It never enlarges
            // and is floored at 0.3.
            float pass = Math.Min(1f, Math.Min(nadel / lang, kreuz / dick));
            if (pass < 1f) s *= Math.Max(0.3f, pass);
            float vo = DockZeichner.Laenge(E.Eintraege, null, real, s), wo = DockZeichner.Laenge(E.Eintraege, f, real, s);
            // The offset centres the resting length vo, then moves back by half the extra length
            // from magnification so the strip grows evenly to both sides.
            float or = ((waag ? Width : Height) - vo) / 2f - (wo - vo) / 2f;
            // The returned rectangles drive hit testing in OnMouseMove.
            felder = DockZeichner.Malen(g, k, Size, or, 4f * s, E.Eintraege, E, real, s, T, f, hover, false, false, null, null, -1);
        }
    }
}
