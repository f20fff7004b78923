using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal sealed class DockFenster : Form
    {
        public event Action OeffnenGewuenscht, BeendenGewuenscht, Geaendert;
        public event Action<string, Eintrag> Bearbeiten;
        public Func<bool> Frei;
        public DockFenster(Func<Einstellungen> einst, Func<Thema> thema) { throw new NotImplementedException("The dock window: DockFenster, Stapelraster, Papierkorb, Kurztaste, and the program's start"); }
        public void Starten() { throw new NotImplementedException("The dock window: DockFenster, Stapelraster, Papierkorb, Kurztaste, and the program's start"); }
        public void Aktualisieren() { throw new NotImplementedException("The dock window: DockFenster, Stapelraster, Papierkorb, Kurztaste, and the program's start"); }
        public static (string wert, string text)[] DockKanten() { throw new NotImplementedException("The dock window: DockFenster, Stapelraster, Papierkorb, Kurztaste, and the program's start"); }
        public ContextMenuStrip KontextmenueProbe(Eintrag eintrag) { throw new NotImplementedException("The dock window: DockFenster, Stapelraster, Papierkorb, Kurztaste, and the program's start"); }
    }
}
