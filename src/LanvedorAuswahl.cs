using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal sealed class LanvedorAuswahl : Control
    {
        public Thema T;
        public Color Grund;
        public string[] Werte, Texte_;
        public int Index { get { throw new NotImplementedException("Settings window parts: LanvedorHaken, LanvedorAuswahl, LanvedorUmschalter, LanvedorMenue, DesignKacheln, Farbwahl, Autostart, Hilfe"); } set { throw new NotImplementedException("Settings window parts: LanvedorHaken, LanvedorAuswahl, LanvedorUmschalter, LanvedorMenue, DesignKacheln, Farbwahl, Autostart, Hilfe"); } }
        public event Action<string> Gewaehlt;
    }
}
