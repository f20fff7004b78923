using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal static class Papierkorb
    {
        public static bool Ist(Eintrag e) { throw new NotImplementedException("The dock window: DockFenster, Stapelraster, Papierkorb, Kurztaste, and the program's start"); }
        public static bool Verschieben(string[] dateien, IntPtr fenster, bool still) { throw new NotImplementedException("The dock window: DockFenster, Stapelraster, Papierkorb, Kurztaste, and the program's start"); }
    }
}
