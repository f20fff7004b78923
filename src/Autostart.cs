using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal static class Autostart
    {
        public static bool An { get { throw new NotImplementedException("Settings window parts: LanvedorHaken, LanvedorAuswahl, LanvedorUmschalter, LanvedorMenue, DesignKacheln, Farbwahl, Autostart, Hilfe"); } set { throw new NotImplementedException("Settings window parts: LanvedorHaken, LanvedorAuswahl, LanvedorUmschalter, LanvedorMenue, DesignKacheln, Farbwahl, Autostart, Hilfe"); } }
    }
}
