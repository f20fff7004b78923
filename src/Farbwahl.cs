using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal static class Farbwahl
    {
        public static string Zeigen(IWin32Window besitzer, Thema t, float skala, string titel, string vorher) { throw new NotImplementedException("Settings window parts: LanvedorHaken, LanvedorAuswahl, LanvedorUmschalter, LanvedorMenue, DesignKacheln, Farbwahl, Autostart, Hilfe"); }

        private sealed class Fenster : Form
        {
            public Fenster(Thema t, float skala, string titel, string vorher) { throw new NotImplementedException("Settings window parts: LanvedorHaken, LanvedorAuswahl, LanvedorUmschalter, LanvedorMenue, DesignKacheln, Farbwahl, Autostart, Hilfe"); }
        }
    }
}
