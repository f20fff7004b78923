using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal static class Waechter
    {
        public static readonly HashSet<string> RemoteProzesse = new HashSet<string>();
        public static Lage Vermessen(IntPtr h, Einstellungen e) { throw new NotImplementedException("Title-bar probes: Waechter, Lage, TitelKnopf, KnopfFenster"); }
        public static bool KnoepfeMessen(IntPtr h, Native.RECT rahmen, float skala, out Native.RECT knoepfe) { throw new NotImplementedException("Title-bar probes: Waechter, Lage, TitelKnopf, KnopfFenster"); }
        public static Point LeisteAmKnopf(Rectangle knopf, Size leiste, float skala, Native.RECT monitor) { throw new NotImplementedException("Title-bar probes: Waechter, Lage, TitelKnopf, KnopfFenster"); }
        public static bool SelbstGezeichnet(string klasse) { throw new NotImplementedException("Title-bar probes: Waechter, Lage, TitelKnopf, KnopfFenster"); }
        public static bool ExplorerFenster(Lage l) { throw new NotImplementedException("Title-bar probes: Waechter, Lage, TitelKnopf, KnopfFenster"); }
    }
}
