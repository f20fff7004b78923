using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal sealed class Kurztaste : IDisposable
    {
        public Kurztaste(Action ausloesen) { throw new NotImplementedException("The dock window: DockFenster, Stapelraster, Papierkorb, Kurztaste, and the program's start"); }
        public bool Aktiv { get { throw new NotImplementedException("The dock window: DockFenster, Stapelraster, Papierkorb, Kurztaste, and the program's start"); } }
        public void Setzen(bool an) { throw new NotImplementedException("The dock window: DockFenster, Stapelraster, Papierkorb, Kurztaste, and the program's start"); }
        public void Dispose() { throw new NotImplementedException("The dock window: DockFenster, Stapelraster, Papierkorb, Kurztaste, and the program's start"); }
    }
}
