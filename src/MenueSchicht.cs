using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal class MenueSchicht : Form
    {
        protected virtual bool NieAktivieren => false;
        protected void Bild(Bitmap bild, Point ort) { throw new NotImplementedException("The start menu: MenueSchicht, Untermenue, MenueEffekt, Kristalle, MenueVorschau, Anheften"); }
    }
}
