using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal static class DockZeichner
    {
        public static bool Waagrecht(int kante) { throw new NotImplementedException("Drawing of the dock and of the title-bar strip: DockZeichner and LeistenZeichner"); }
        public static float[] Eins(int anzahl) { throw new NotImplementedException("Drawing of the dock and of the title-bar strip: DockZeichner and LeistenZeichner"); }
        public static int Slot(int px, float skala) { throw new NotImplementedException("Drawing of the dock and of the title-bar strip: DockZeichner and LeistenZeichner"); }
        public static float Rand(float skala) { throw new NotImplementedException("Drawing of the dock and of the title-bar strip: DockZeichner and LeistenZeichner"); }
        public static float Zoom(Einstellungen e) { throw new NotImplementedException("Drawing of the dock and of the title-bar strip: DockZeichner and LeistenZeichner"); }
        public static float Laenge(List<Eintrag> liste, float[] faktoren, int px, float skala) { throw new NotImplementedException("Drawing of the dock and of the title-bar strip: DockZeichner and LeistenZeichner"); }
        public static int Zusatz(List<Eintrag> liste, Einstellungen e, int px, float skala) { throw new NotImplementedException("Drawing of the dock and of the title-bar strip: DockZeichner and LeistenZeichner"); }
        public static int Dicke(int px, float skala) { throw new NotImplementedException("Drawing of the dock and of the title-bar strip: DockZeichner and LeistenZeichner"); }
        public static int NamenPlatz(List<Eintrag> liste, Einstellungen e, bool waagrecht, float skala) { throw new NotImplementedException("Drawing of the dock and of the title-bar strip: DockZeichner and LeistenZeichner"); }
        public static float[] Ziele(List<Eintrag> liste, int index, Einstellungen e) { throw new NotImplementedException("Drawing of the dock and of the title-bar strip: DockZeichner and LeistenZeichner"); }
        public static float[] Fisch(List<Eintrag> liste, float maus, Einstellungen e, int px, float skala) { throw new NotImplementedException("Drawing of the dock and of the title-bar strip: DockZeichner and LeistenZeichner"); }
        public static int RuheIndex(List<Eintrag> liste, float maus, int px, float skala) { throw new NotImplementedException("Drawing of the dock and of the title-bar strip: DockZeichner and LeistenZeichner"); }
        public static RectangleF[] Malen(Graphics g, int kante, Size flaeche, float anfang, float abstand, List<Eintrag> liste, Einstellungen e, int px, float skala, Thema t,
            float[] faktoren, int hover, bool gedrueckt, bool namen, float[] hub, Func<Eintrag, bool> laeuft, int zieht) { throw new NotImplementedException("Drawing of the dock and of the title-bar strip: DockZeichner and LeistenZeichner"); }
    }
}
