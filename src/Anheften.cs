using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal static class Anheften
    {
        public static string Datei { get { throw new NotImplementedException("The start menu: MenueSchicht, Untermenue, MenueEffekt, Kristalle, MenueVorschau, Anheften"); } }
        public static bool Vorhanden { get { throw new NotImplementedException("The start menu: MenueSchicht, Untermenue, MenueEffekt, Kristalle, MenueVorschau, Anheften"); } }
        public static bool Angeheftet { get { throw new NotImplementedException("The start menu: MenueSchicht, Untermenue, MenueEffekt, Kristalle, MenueVorschau, Anheften"); } }
        public static bool Anlegen() { throw new NotImplementedException("The start menu: MenueSchicht, Untermenue, MenueEffekt, Kristalle, MenueVorschau, Anheften"); }
        public static string GeleseneAumid() { throw new NotImplementedException("The start menu: MenueSchicht, Untermenue, MenueEffekt, Kristalle, MenueVorschau, Anheften"); }
        public static void Entfernen() { throw new NotImplementedException("The start menu: MenueSchicht, Untermenue, MenueEffekt, Kristalle, MenueVorschau, Anheften"); }
        public static void OrdnerZeigen() { throw new NotImplementedException("The start menu: MenueSchicht, Untermenue, MenueEffekt, Kristalle, MenueVorschau, Anheften"); }
    }
}
