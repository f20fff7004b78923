using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal static class MenueEffekt
    {
        public static string Waehlen(string effekt) { throw new NotImplementedException("The start menu: MenueSchicht, Untermenue, MenueEffekt, Kristalle, MenueVorschau, Anheften"); }
        public static int Dauer(string tempo) { throw new NotImplementedException("The start menu: MenueSchicht, Untermenue, MenueEffekt, Kristalle, MenueVorschau, Anheften"); }
        public static void Malen(Graphics g, Bitmap fertig, string effekt, float t, Thema thema, Kristalle kristalle) { throw new NotImplementedException("The start menu: MenueSchicht, Untermenue, MenueEffekt, Kristalle, MenueVorschau, Anheften"); }
    }
}
