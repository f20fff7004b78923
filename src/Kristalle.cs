using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal sealed class Kristalle
    {
        public Kristalle(Size groesse, PointF start, int anzahl) { throw new NotImplementedException("The start menu: MenueSchicht, Untermenue, MenueEffekt, Kristalle, MenueVorschau, Anheften"); }
    }
}
