using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal sealed class DesignKacheln : Control
    {
        public Thema T;
        public string Aktuell;
        public float Skala;
        public Color Grund;
        public event Action<string> Gewaehlt;
        public static int Hoehe(int anzahl) { throw new NotImplementedException("Settings window parts: LanvedorHaken, LanvedorAuswahl, LanvedorUmschalter, LanvedorMenue, DesignKacheln, Farbwahl, Autostart, Hilfe"); }
    }
}
