using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal static class Hilfe
    {
        public sealed class Abschnitt
        {
            public string Titel;
            public List<string> Absaetze = new List<string>();
        }

        public static List<Abschnitt> Laden(bool englisch) { throw new NotImplementedException("Settings window parts: LanvedorHaken, LanvedorAuswahl, LanvedorUmschalter, LanvedorMenue, DesignKacheln, Farbwahl, Autostart, Hilfe"); }
        public static string NeuText(bool englisch, bool nurDieseVersion) { throw new NotImplementedException("Settings window parts: LanvedorHaken, LanvedorAuswahl, LanvedorUmschalter, LanvedorMenue, DesignKacheln, Farbwahl, Autostart, Hilfe"); }
    }
}
