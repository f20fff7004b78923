using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal sealed class KnopfFenster : Form
    {
        public KnopfFenster(Func<Thema> thema) { throw new NotImplementedException("Title-bar probes: Waechter, Lage, TitelKnopf, KnopfFenster"); }
        public void ZeigenBei(Rectangle r, IntPtr ziel) { throw new NotImplementedException("Title-bar probes: Waechter, Lage, TitelKnopf, KnopfFenster"); }
        public void Verstecken() { throw new NotImplementedException("Title-bar probes: Waechter, Lage, TitelKnopf, KnopfFenster"); }
    }
}
