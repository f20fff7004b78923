/*
 * Shows two windows: a borderless "what's new" dialog and a guide window for pinning the program.
 * For the dialog, Zeigen first cuts the notes down to the newest section with NurNeueste. Zerlegen
 * then turns the lines into cards, each with an optional heading and bullet points, and Fenster
 * sizes an owner-drawn Liste to fit that content. Liste works out its content height the same way
 * in InhaltHoehe and in OnPaint, so the scroll range and the drawing agree. AnheftenFenster runs a
 * 40 ms timer that animates a small dock preview, checks the pinned state on every twelfth tick,
 * and calls its callback the first time that state is true.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal static class WasIstNeu
    {
        /// <summary>
        /// When set, Zeigen passes the built window to this action instead of showing it, and
        /// returns false. The window is still disposed when the using block ends.
        /// </summary>
        internal static Action<Form> Probe;

        /// <summary>
        /// Returns true only when the dialog closes with OK, which only the main button sets. The
        /// later button, the X, Escape and a click on the X all close with Cancel.
        /// </summary>
        public static bool Zeigen(Thema t, float s, string titel, string unter,
                                  string text, string jaKnopf)
        {
            using (var fenster=new Fenster(t,s,titel,unter,NurNeueste(text),jaKnopf))
            {
                if (Probe!=null) { Probe(fenster); return false; }
                return fenster.ShowDialog()==DialogResult.OK;
            }
        }

        // Die Hinweise zeigen nur das neueste Paket: der Text reicht bis zur
        // ersten Versionszeile einer älteren Version.
        internal static string NurNeueste(string text)
        {
            text=(text??"").Replace("\r\n","\n").Trim();
            // The search starts at index 1, so a marker at the very start of the text never cuts
            // the result down to nothing. Null input becomes empty and is returned as it is, and
            // line breaks are normalised to "\n" first so the marker can match.
            if (text=="") return text;
            // The first marker takes precedence even when a "Version:" line comes earlier. Example
            // for the fallback: "A\nB\nVersion: 2" has "\nVersion:" at index 3, so the result is
            // "A\nB".
            int ab=text.IndexOf("\nLANVEDOR Task Pro ",1,StringComparison.Ordinal);
            if (ab<0) ab=text.IndexOf("\nVersion:",1,StringComparison.Ordinal);
            // Because both searches start at index 1, ab is either -1 or at least 1, so the test
            // ab>0 only skips the not-found case.
            return ab>0 ? text.Substring(0,ab).Trim() : text;
        }

        /// <summary>
        /// One card of the notes. Kopf stays null for a card that collects lines seen before any
        /// heading.
        /// </summary>
        sealed class Karte
        {
            public string Kopf;
            public readonly System.Collections.Generic.List<string> Punkte
                =new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Works through the lines in a single pass, keeping the card currently being filled in
        /// aktuell. Blank lines and lines starting with "Version:" (in any case) are dropped before
        /// anything else is checked.
        /// </summary>
        static System.Collections.Generic.List<Karte> Zerlegen(string text,out string version)
        {
            version="";
            var karten=new System.Collections.Generic.List<Karte>();
            Karte aktuell=null;
            foreach (string zeile in text.Split('\n'))
            {
                string z=zeile.Trim();
                if (z=="" || z.StartsWith("Version:",StringComparison.OrdinalIgnoreCase)) continue;
                // Die erste Zeile „DalnoNia x.y.z" ist die Versions-Fußzeile, kein Inhalt
                if (z.StartsWith("DalnoNia ",StringComparison.Ordinal) && version=="")
                {
                    // Only the first "DalnoNia " line is taken as the version. Any later such line
                    // falls through and is treated as content.
                    version=z;
                    continue;
                }
                // Each bullet prefix is exactly two characters, a symbol and a space, which is why
                // Substring(2) below removes just the prefix.
                bool strich=z.StartsWith("- ") || z.StartsWith("• ") || z.StartsWith("* ");
                // A heading is a line that is not a bullet, has at least three characters, is
                // unchanged by upper-casing and contains a letter. "NEU IN 2.0" becomes a heading,
                // while "2.0.1" (no letter) and "OK" (too short) become points.
                if (strich==false && z.Length>=3 && z==z.ToUpperInvariant()
                    && System.Linq.Enumerable.Any(z,char.IsLetter))
                {
                    aktuell=new Karte { Kopf=z };
                    karten.Add(aktuell);
                }
                else
                {
                    // Lines that come before any heading go into an untitled card, so no text is
                    // lost.
                    if (aktuell==null)
                    {
                        aktuell=new Karte();
                        karten.Add(aktuell);
                    }
                    // Non-bullet lines that are not headings are kept whole as a point.
                    aktuell.Punkte.Add(strich ? z.Substring(2).Trim() : z);
                }
            }
            return karten;
        }

        // "Was ist neu": ganzer Kasten verschiebbar, mit X-Schalter.
        sealed class Fenster : Form
        {
            readonly Thema t; readonly float s; readonly string titel,unter;
            readonly Liste liste;
            /// <summary>
            /// B is the dialog width in unscaled units. KOPF is the height of the top band that can
            /// be grabbed to drag the window.
            /// </summary>
            const int B=600;
            const int KOPF=76;

            /// <summary>
            /// zug is the press point in client coordinates, and Point.Empty means no drag. zuR is
            /// the X button area. zuUeber is true while the pointer is over it.
            /// </summary>
            Point zug; Rectangle zuR; bool zuUeber;

            /// <summary>
            /// Scales an unscaled length by s and rounds it. For example, with s=1.5, P(18)=27.
            /// </summary>
            int P(float v) { return (int)Math.Round(v*s); }

            public Fenster(Thema t,float s,string titel,string unter,
                           string text,string jaKnopf)
            {
                this.t=t; this.s=s; this.titel=titel; this.unter=unter;
                Text="DalnoNia";
                FormBorderStyle=FormBorderStyle.None;
                StartPosition=FormStartPosition.CenterScreen;
                ShowInTaskbar=true; TopMost=true;
                AutoScaleMode=AutoScaleMode.None;
                KeyPreview=true;
                BackColor=t.Bg;
                ForeColor=t.Text;
                Icon=Programmsymbol.Holen(32);
                Font=new Font("Segoe UI",13.5f*s,GraphicsUnit.Pixel);
                SetStyle(ControlStyles.OptimizedDoubleBuffer
                         |ControlStyles.AllPaintingInWmPaint
                         |ControlStyles.ResizeRedraw,true);

                string version;
                var karten=Zerlegen(text,out version);
                // With no parsed content, a single untitled card holds a fallback text, so the
                // list is never empty.
                if (karten.Count==0)
                {
                    karten.Add(new Karte());
                    karten[0].Punkte.Add(Texte.Get("wn_kein_text"));
                }
                liste=new Liste(t,s,karten);
                liste.Left=P(18);
                liste.Top=P(84);
                // B-36 leaves an 18-unit margin on each side, matching Left=P(18).
                liste.Width=P(B-36);
                // The font has to be set before InhaltHoehe is called, because that method
                // measures text with the list's own Font.
                liste.Font=Font;
                Controls.Add(liste);
                // Höhe aus dem Inhalt
                int inhalt=liste.InhaltHoehe(P(B-36));
                // Clamps the height between 80 and 430 scaled. At s=1, content of 900 gives 430
                // and the rest scrolls; content of 50 gives 80.
                liste.Height=Math.Max(P(80),Math.Min(inhalt,P(430)));

                int ky=liste.Bottom+P(16);
                // The client height is the list bottom, plus a 16 gap, the 38 button and an 18
                // bottom margin.
                ClientSize=new Size(P(B),ky+P(38)+P(18));
                var jaB=new LanvedorKnopf { Text=jaKnopf, Haupt=true, T=t,
                                       Top=ky, Height=P(38), Font=Font, Grund=t.Bg };
                jaB.Click+=(a,b)=> { DialogResult=DialogResult.OK; Close(); };
                Controls.Add(jaB);
                // The layout depends on the button label. If it equals the close label, there is
                // one narrow button; otherwise there is a wide main button plus a later button on
                // the left. In both cases the main button's right edge is at B-18.
                if (jaKnopf==Texte.Get("mn_schliessen"))
                {
                    jaB.Width=P(150); jaB.Left=P(B-18)-jaB.Width;
                }
                else
                {
                    jaB.Width=P(300); jaB.Left=P(B-18)-jaB.Width;
                    var spaeterB=new LanvedorKnopf { Text=Texte.Get("wn_spaeter"), T=t,
                                                Left=P(18), Top=ky, Width=P(170),
                                                Height=P(38), Font=Font, Grund=t.Bg };
                    spaeterB.Click+=(a,b)=> { DialogResult=DialogResult.Cancel; Close(); };
                    Controls.Add(spaeterB);
                }

                // X-Schalter oben rechts
                zuR=new Rectangle(P(B-46),P(10),P(34),P(30));
                // KeyPreview is set, so Escape reaches the form even while the list has focus.
                KeyDown+=(a,e)=> { if (e.KeyCode==Keys.Escape) { DialogResult=DialogResult.Cancel; Close(); } };
                MouseDown+=(a,e)=> {
                    // A drag only starts in the band above KOPF and outside the X; any other press
                    // clears zug.
                    zug = (e.Y<P(KOPF) && !zuR.Contains(e.Location)) ? e.Location : Point.Empty;
                };
                MouseMove+=(a,e)=> {
                    if (e.Button==MouseButtons.Left && zug!=Point.Empty)
                    {
                        // Adds the pointer's offset from the grab point to the window position,
                        // which keeps the grab point under the cursor as the window moves.
                        Location=new Point(Left+e.X-zug.X,Top+e.Y-zug.Y); return;
                    }
                    bool u=zuR.Contains(e.Location);
                    // Changes the cursor and repaints only the X area, and only when the hover
                    // state flips.
                    if (u!=zuUeber) { zuUeber=u; Cursor=u ? Cursors.Hand : Cursors.Default; Invalidate(zuR); }
                };
                MouseLeave+=(a,e)=> { if (zuUeber) { zuUeber=false; Invalidate(zuR); } };
                MouseClick+=(a,e)=> {
                    if (zuR.Contains(e.Location)) { DialogResult=DialogResult.Cancel; Close(); }
                };

                HandleCreated+=(a,e)=> {
                    // Errors from this native window attribute call are ignored, so window
                    // creation goes on without it.
                    try { int d=2; Native.DwmSetWindowAttribute(Handle,33,ref d,4); }
                    catch { }
                };
                // Moves focus to the list, so the arrow and page keys scroll right away.
                Shown+=(a,e)=> liste.Focus();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g=e.Graphics;
                g.SmoothingMode=SmoothingMode.AntiAlias;
                g.TextRenderingHint=System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                // Kopfkarte mit Programmsymbol
                Rectangle kr=new Rectangle(P(12),P(10),Width-P(24),P(62));
                // The header card fades from partly transparent accent on the left to fully
                // transparent on the right (angle 0). The starting alpha is higher for dark
                // themes.
                using (var hb=new LinearGradientBrush(kr,
                    Color.FromArgb(t.Dunkel?60:36,t.Accent),
                    Color.FromArgb(0,t.Accent),0f))
                using (GraphicsPath gp=LeistenZeichner.Rund(kr,P(12)))
                    g.FillPath(hb,gp);
                // If the logo cannot be loaded or drawn, the exception is swallowed and the title
                // and subtitle are still drawn.
                try
                {
                    using (var logo=Programmsymbol.Bild(P(40)))
                    g.DrawImage(logo,new Rectangle(P(24),P(20),P(40),P(40)));
                }
                catch { }
                // The title and subtitle start after the logo at 76. Their width leaves room for
                // the X, and long text ends with an ellipsis.
                using (var tf=new Font("Segoe UI Semibold",18f*s,GraphicsUnit.Pixel))
                    TextRenderer.DrawText(g,titel,tf,new Rectangle(P(76),P(14),Width-P(140),P(28)),t.Text,
                        TextFormatFlags.EndEllipsis|TextFormatFlags.VerticalCenter|TextFormatFlags.NoPadding);
                TextRenderer.DrawText(g,unter,Font,new Rectangle(P(76),P(42),Width-P(140),P(22)),t.Text2,
                    TextFormatFlags.EndEllipsis|TextFormatFlags.VerticalCenter|TextFormatFlags.NoPadding);

                // X-Schalter oben rechts
                if (zuUeber)
                using (var rb=new SolidBrush(Color.FromArgb(200,232,17,35)))
                using (GraphicsPath gp=LeistenZeichner.Rund(zuR,P(8)))
                    g.FillPath(rb,gp);
                // The pen width never drops below 1.4, so the X stays visible at small scales.
                using (var stift=new Pen(zuUeber ? Color.White : t.Text2,Math.Max(1.4f,1.6f*s)))
                {
                    // The X is two diagonals of half-length h crossing at the centre of zuR.
                    float cx=zuR.Left+zuR.Width/2f, cy=zuR.Top+zuR.Height/2f, h=6f*s;
                    g.DrawLine(stift,cx-h,cy-h,cx+h,cy+h);
                    g.DrawLine(stift,cx-h,cy+h,cx+h,cy-h);
                }

                // A one-pixel accent frame around the whole borderless window.
                using (var rp=new Pen(t.Accent,1))
                g.DrawRectangle(rp,0,0,Width-1,Height-1);
            }
        }

        // Die Inhaltsliste: Rollbalken rechts, Mausrad, Klick in den Balken
        sealed class Liste : System.Windows.Forms.Control
        {
            readonly Thema t; readonly float s;
            readonly System.Collections.Generic.List<Karte> karten;
            /// <summary>
            /// versatz is the scroll offset in pixels. inhalt is the total content height, which
            /// OnPaint works out again each time.
            /// </summary>
            int versatz, inhalt;
            /// <summary>
            /// ziehY and ziehV hold the pointer Y and the scroll offset from the moment a thumb
            /// drag started.
            /// </summary>
            bool balkenUeber, ziehen; int ziehY,ziehV;

            int P(float v) { return (int)Math.Round(v*s); }

            public Liste(Thema t,float s,System.Collections.Generic.List<Karte> karten)
            {
                this.t=t; this.s=s; this.karten=karten;
                SetStyle(ControlStyles.OptimizedDoubleBuffer
                         |ControlStyles.AllPaintingInWmPaint
                         |ControlStyles.ResizeRedraw
                         |ControlStyles.Selectable
                         |ControlStyles.UserPaint,true);
                TabStop=true;
            }

            /// <summary>
            /// The text column is the width minus 74 scaled units, which covers the 44 left indent
            /// for the bullet plus a right margin.
            /// </summary>
            int TextBreite(int breite) { return breite-P(74); }

            /// <summary>
            /// Follows the same layout as OnPaint: 14 at the top, 30 for a heading, each point at
            /// least 22 plus 8, and 8 at the bottom plus a 10 gap. The last gap is taken off. At
            /// s=1, a card with a heading and two points measuring 18 each gives
            /// 14+30+60+8+10-10=112.
            /// </summary>
            public int InhaltHoehe(int breite)
            {
                int h=0;
                foreach (var k in karten)
                {
                    h+=P(14);
                    if (!string.IsNullOrEmpty(k.Kopf)) h+=P(30);
                    foreach (var p in k.Punkte)
                        h+=Math.Max(P(22),TextRenderer.MeasureText(p,Font,
                            new Size(TextBreite(breite),9999),
                            TextFormatFlags.WordBreak|TextFormatFlags.NoPadding).Height)+P(8);
                    h+=P(8)+P(10);
                }
                return Math.Max(0,h-P(10));
            }

            /// <summary>
            /// The largest allowed offset. It is 0 when the content fits, which hides the
            /// scrollbar.
            /// </summary>
            int Max { get { return Math.Max(0,inhalt-Height); } }

            /// <summary>
            /// The thumb length is Height²/inhalt, at least 36, and its position is proportional to
            /// the offset. With Height 430 and inhalt 860, f is 215, and at versatz=Max=430 the
            /// thumb sits at y=215.
            /// </summary>
            Rectangle Balken()
            {
                if (Max==0) return Rectangle.Empty;
                int w=P(6), r=P(8);
                int f=Math.Max(P(36),Height*Height/Math.Max(1,inhalt));
                int y=(Height-f)*versatz/Max;
                return new Rectangle(Width-r,y,w,f);
            }

            void Setzen(int v)
            {
                // Clamps the value to 0..Max and repaints only when the offset actually changes.
                v=Math.Max(0,Math.Min(Max,v));
                if (v!=versatz) { versatz=v; Invalidate(); }
            }

            /// <summary>
            /// One wheel notch (delta 120) scrolls 48 scaled pixels. A positive delta scrolls up.
            /// </summary>
            protected override void OnMouseWheel(MouseEventArgs e) { Setzen(versatz-e.Delta*P(48)/120); }

            protected override bool IsInputKey(Keys k)
            {
                // Up and Down are marked as input keys, so they reach OnKeyDown instead of moving
                // focus.
                switch (k) { case Keys.Up: case Keys.Down: return true; }
                return base.IsInputKey(k);
            }
            protected override void OnKeyDown(KeyEventArgs e)
            {
                if (e.KeyCode==Keys.Down) Setzen(versatz+P(40));
                else if (e.KeyCode==Keys.Up) Setzen(versatz-P(40));
                else if (e.KeyCode==Keys.Next) Setzen(versatz+Height-P(40));
                else if (e.KeyCode==Keys.Prior) Setzen(versatz-Height+P(40));
                else if (e.KeyCode==Keys.Home) Setzen(0);
                else if (e.KeyCode==Keys.End) Setzen(Max);
                base.OnKeyDown(e);
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                // A click takes focus so the keys work afterwards. Only the right 14 scaled pixels
                // count as the scrollbar strip.
                Focus();
                Rectangle b=Balken();
                if (!b.IsEmpty && e.X>=Width-P(14))
                {
                    // Testing at b.X checks only the vertical position, so any press in the strip
                    // at the thumb's height starts a drag. A press above or below the thumb jumps
                    // one view height toward the press.
                    if (b.Contains(new Point(b.X,e.Y))) { ziehen=true; ziehY=e.Y; ziehV=versatz; }
                    else Setzen(versatz+(e.Y<b.Top ? -Height : Height));
                }
            }
            protected override void OnMouseUp(MouseEventArgs e) { ziehen=false; Invalidate(); }
            protected override void OnMouseMove(MouseEventArgs e)
            {
                Rectangle b=Balken();
                if (ziehen && !b.IsEmpty)
                    Setzen(ziehV+(e.Y-ziehY)*Max/Math.Max(1,Height-b.Height));
                else
                {
                    bool u=!b.IsEmpty && e.X>=Width-P(14);
                    if (u!=balkenUeber) { balkenUeber=u; Invalidate(); }
                }
            }
            protected override void OnMouseLeave(EventArgs e) { if (balkenUeber) { balkenUeber=false; Invalidate(); } }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g=e.Graphics;
                g.SmoothingMode=SmoothingMode.AntiAlias;
                g.TextRenderingHint=System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                g.Clear(t.Bg);
                // Recomputing inhalt here keeps Max and the thumb right after a width change. The
                // offset is pulled back if the content got shorter.
                inhalt=InhaltHoehe(Width);
                if (versatz>Max) versatz=Max;
                // While a scrollbar is shown, the cards get 16 scaled pixels narrower to leave
                // space for it.
                int inneren=Width-(Max>0 ? P(16) : 0);

                int y=-versatz;
                using (var fett=new Font("Segoe UI Semibold",12f*s,GraphicsUnit.Pixel))
                foreach (var kar in karten)
                {
                    int h=P(14)+(string.IsNullOrEmpty(kar.Kopf) ? 0 : P(30));
                    // Point heights are measured once per card and reused both for the card height
                    // and for the text rectangles below.
                    int[] ph=System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(kar.Punkte,z =>
                        Math.Max(P(22),TextRenderer.MeasureText(z,Font,
                            new Size(TextBreite(Width),9999),
                            TextFormatFlags.WordBreak|TextFormatFlags.NoPadding).Height)));
                    h+=System.Linq.Enumerable.Sum(ph,x => x+P(8))+P(8);
                    var kr=new Rectangle(0,y,inneren-1,h);
                    // Cards fully outside the view are not drawn, but y still moves past them so
                    // the later cards stay in place.
                    if (kr.Bottom>=0 && kr.Top<=Height)
                    {
                        using(GraphicsPath gp=LeistenZeichner.Rund(kr,P(12)))
                        using(SolidBrush fb=new SolidBrush(t.Panel)) g.FillPath(fb,gp);
                        using(Pen rp=new Pen(t.Line,1))
                        using(GraphicsPath gp=LeistenZeichner.Rund(kr,P(12))) g.DrawPath(rp,gp);

                        // Akzentspur links
                        using(SolidBrush ab=new SolidBrush(t.Accent))
                        using(GraphicsPath sp=LeistenZeichner.Rund(
                            new Rectangle(kr.Left+P(6),kr.Top+P(12),P(4),kr.Height-P(24)),P(2)))
                            g.FillPath(ab,sp);

                        int cy=kr.Top+P(14);
                        if (!string.IsNullOrEmpty(kar.Kopf))
                        {
                            TextRenderer.DrawText(g,kar.Kopf,fett,
                                new Rectangle(kr.Left+P(22),cy,kr.Width-P(30),P(22)),
                                t.Accent,TextFormatFlags.VerticalCenter|TextFormatFlags.NoPadding);
                            cy+=P(30);
                        }
                        for (int i=0;i<kar.Punkte.Count;i++)
                        {
                            // The bullet dot is centred 11 below the top of the point, which is
                            // the middle of the 22 minimum line height.
                            float dy=cy+P(11);
                            using (var ab=new SolidBrush(t.Accent))
                                g.FillEllipse(ab,kr.Left+P(26),dy-3.5f*s,7f*s,7f*s);
                            TextRenderer.DrawText(g,kar.Punkte[i],Font,
                                new Rectangle(kr.Left+P(44),cy+P(1),TextBreite(Width),ph[i]),
                                t.Text,TextFormatFlags.WordBreak|TextFormatFlags.NoPadding);
                            cy+=ph[i]+P(8);
                        }
                    }
                    // The 10 gap between cards, the same one InhaltHoehe adds and then takes off
                    // after the last card.
                    y+=h+P(10);
                }

                // Rollbalken
                Rectangle r=Balken();
                if (!r.IsEmpty)
                {
                    int w=P(6);
                    // The track runs the full control height at the thumb's x position, drawn
                    // faintly underneath the thumb.
                    using (GraphicsPath gp=LeistenZeichner.Rund(new Rectangle(r.X,0,w,Height),P(3)))
                    using (SolidBrush b0=new SolidBrush(Color.FromArgb(40,t.Text3)))
                        g.FillPath(b0,gp);
                    using (GraphicsPath gp=LeistenZeichner.Rund(r,P(3)))
                    using (SolidBrush b0=new SolidBrush(balkenUeber||ziehen ? t.AccentH : Color.FromArgb(190,t.Accent)))
                        g.FillPath(b0,gp);
                }
            }
        }
    }

    internal sealed class AnheftenFenster : Form
    {
        /// <summary>
        /// fertig is called at most once, on the first successful pin check. runde counts timer
        /// ticks.
        /// </summary>
        readonly Thema t; readonly float s; readonly Action fertig;
        readonly Label status;
        readonly Bilddeck deck;
        bool angeheftet; int runde;
        /// <summary>
        /// 40 ms works out to 25 ticks per second, so the pin check on every twelfth tick runs
        /// about every 480 ms.
        /// </summary>
        readonly Timer takt=new Timer { Interval=40 };
        /// <summary>
        /// The stopwatch drives the animation phase, so the speed does not depend on how many ticks
        /// actually arrive.
        /// </summary>
        readonly System.Diagnostics.Stopwatch uhr=System.Diagnostics.Stopwatch.StartNew();

        public AnheftenFenster(Thema t,float s,Action fertig)
        {
            this.t=t; this.s=s; this.fertig=fertig;
            this.Text=Texte.Get("mn_anheften_titel");
            FormBorderStyle=FormBorderStyle.FixedDialog;
            MaximizeBox=false; MinimizeBox=false;
            StartPosition=FormStartPosition.CenterScreen;
            BackColor=t.Bg; ForeColor=t.Text;
            ShowInTaskbar=true; TopMost=true;
            AutoScaleMode=AutoScaleMode.None;
            Icon=Programmsymbol.Holen(32);
            Font=new Font("Segoe UI",13*s,GraphicsUnit.Pixel);
            ClientSize=new Size(P(560),P(430));
            HandleCreated+=(a,b)=> Native.DunkleTitelleiste(Handle,t.Dunkel);

            deck=new Bilddeck { T=t, S=s, Left=P(20), Top=P(16), Width=P(520), Height=P(110) };
            Controls.Add(deck);

            // y is in unscaled units and is scaled at each use. The three steps sit at 142, 196
            // and 250, the status at 306 and the buttons at 344.
            int y=142;
            for (int i=1;i<=3;i++)
            {
                var nr=new Nummer { Text=i.ToString(), T=t, Left=P(20), Top=P(y),
                                    Width=P(30), Height=P(30),
                                    Font=new Font("Segoe UI",14*s,FontStyle.Bold,GraphicsUnit.Pixel) };
                // The step texts come from the keys mn_schritt1 through mn_schritt3.
                var zeile=new Label { Text=Texte.Get("mn_schritt"+i),
                                    Left=P(62), Top=P(y-4), Width=P(478), Height=P(46),
                                    ForeColor=t.Text, BackColor=Color.Transparent };
                Controls.Add(nr); Controls.Add(zeile);
                y+=54;
            }
            status=new Label { Left=P(20), Top=P(y+2), Width=P(520), Height=P(26),
                               ForeColor=t.Text2, BackColor=Color.Transparent,
                               Text=Texte.Get("mn_wartet") };
            Controls.Add(status);
            y+=40;

            var zeig=new LanvedorKnopf { Text=Texte.Get("mn_ordner_zeigen"), Glyphe="\uE8B7", Haupt=true,
                                    T=t, Left=P(20), Top=P(y), Width=P(260),
                                    Height=P(38), Font=Font };
            zeig.Click+=(a,b)=> Anheften.OrdnerZeigen();
            var zu=new LanvedorKnopf { Text=Texte.Get("mn_schliessen"), T=t, Left=P(400), Top=P(y),
                                  Width=P(140), Height=P(38), Font=Font };
            zu.Click+=(a,b)=> Close();
            Controls.Add(zeig); Controls.Add(zu);

            takt.Tick+=(a,b)=> Schritt();
            // The timer starts in the constructor and keeps running until the window closes.
            takt.Start();
        }

        int P(float v) { return (int)Math.Round(v*s); }

        // Animation bei jedem Takt; jeden zwölften Takt wird die Anheftung geprüft
        void Schritt()
        {
            // The phase runs from 0 up to 1 over each 1600 ms cycle.
            deck.Phase=(float)((uhr.Elapsed.TotalMilliseconds%1600.0)/1600.0);
            deck.Invalidate();
            // runde goes up on every tick. The pin state is only read on every twelfth tick, and
            // only until the first success, which is why the code below runs once.
            if (++runde%12!=0 || angeheftet || !Anheften.Angeheftet) return;
            angeheftet=true;
            deck.Fertig=true;
            status.Text=Texte.Get("mn_angeheftet_ok");
            status.ForeColor=Color.FromArgb(63,174,98);
            if (fertig!=null) fertig();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Disposing the timer stops further ticks from touching the closed window's controls.
            takt.Dispose();
            base.OnFormClosed(e);
        }

        // Kreis mit Zahl
        sealed class Nummer : Control
        {
            public Thema T;
            public Nummer()
            {
                SetStyle(ControlStyles.OptimizedDoubleBuffer
                         |ControlStyles.AllPaintingInWmPaint
                         |ControlStyles.UserPaint,true);
            }
            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g=e.Graphics;
                g.SmoothingMode=SmoothingMode.AntiAlias;
                g.Clear(T.Bg);
                // The half-pixel inset keeps the antialiased edge of the circle inside the
                // control. The fill shades from AccentH at the top to Accent at the bottom.
                var kr=new RectangleF(0.5f,0.5f,Width-1.5f,Height-1.5f);
                using (var b=new LinearGradientBrush(new RectangleF(0,0,Width,Height),
                    T.AccentH,T.Accent,90f))
                    g.FillEllipse(b,kr);
                TextRenderer.DrawText(g,Text,Font,ClientRectangle,T.OnAccent,
                    TextFormatFlags.HorizontalCenter|TextFormatFlags.VerticalCenter|TextFormatFlags.NoPadding);
            }
        }

        // Kleine Taskleiste, in die das Programmsymbol einrastet
        sealed class Bilddeck : Control
        {
            public Thema T; public float S;
            public float Phase; public bool Fertig;
            public Bilddeck()
            {
                SetStyle(ControlStyles.OptimizedDoubleBuffer
                         |ControlStyles.AllPaintingInWmPaint
                         |ControlStyles.UserPaint,true);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g=e.Graphics;
                g.SmoothingMode=SmoothingMode.AntiAlias;
                g.Clear(T.Inset);
                // The dock strip is the bottom 52 scaled pixels. The area above it is left for the
                // icon to drop in from.
                float dockH=52*S, oY=Height-dockH;
                using (var b=new SolidBrush(T.Dunkel ? Color.FromArgb(32,34,38) : Color.FromArgb(232,234,238)))
                    g.FillRectangle(b,0,oY,Width,dockH);

                // Startknopf wie in der Menüzeile
                float dg=34*S, dy=oY+(dockH-dg)/2;
                float dx=14*S;
                MenueZeile.StartKnopf(g,new RectangleF(dx,dy,dg,dg));
                dx+=dg+14*S;
                // atem goes between 0 and 1 once per phase cycle and sets how strongly the icon
                // slot's fill pulses.
                float atem=(float)(Math.Sin(Phase*Math.PI*2)*0.5+0.5);
                using (GraphicsPath gp=LeistenZeichner.Rund(new RectangleF(dx-5*S,dy-5*S,dg+10*S,dg+10*S),9*S))
                using (var b=new SolidBrush(Color.FromArgb((int)(40+70*atem),T.Accent)))
                using (var rp=new Pen(T.Accent,1.5f*S))
                {
                    g.FillPath(b,gp); g.DrawPath(rp,gp);
                }
                // The drop finishes after two thirds of each cycle (Phase*1.5 capped at 1). Fertig
                // holds the icon in place.
                float reicht=Fertig ? 1 : Math.Min(1,Phase*1.5f);
                // The expression reduces to (1-reicht)²·44·S, so the icon eases down into the
                // slot. At reicht 0.5 and S=1, it is still 11 pixels above.
                float hoch=(float)(1-(1-(1-reicht)*(1-reicht)))*44*S;
                using (var logo=Programmsymbol.Bild((int)dg))
                g.DrawImage(logo,new RectangleF(dx,dy-hoch,dg,dg));
                dx+=dg+18*S;
                // Five plain placeholder tiles follow the icon, spaced 12 scaled pixels apart.
                using (var b=new SolidBrush(Color.FromArgb(70,T.Text2)))
                for (int i=0;i<5;i++)
                {
                    using (GraphicsPath gp=LeistenZeichner.Rund(new RectangleF(dx,dy,dg,dg),6*S))
                        g.FillPath(b,gp);
                    dx+=dg+12*S;
                }
            }
        }
    }
}
