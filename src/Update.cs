using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal static class Update
    {
        public static string NeueVersion { get { throw new NotImplementedException("Updates: the class Update"); } }
        public static string Hinweis { get { throw new NotImplementedException("Updates: the class Update"); } }
        public static string ServerVersion { get { throw new NotImplementedException("Updates: the class Update"); } }
        public static bool IstNeuer(string a, string b) { throw new NotImplementedException("Updates: the class Update"); }
        public static void Pruefen() { throw new NotImplementedException("Updates: the class Update"); }
        public static (string version, string hinweis)? VersionsDatei() { throw new NotImplementedException("Updates: the class Update"); }
        public static void ProbeNeu(string version, string hinweis) { throw new NotImplementedException("Updates: the class Update"); }
        public static string Holen(Action<int> fortschritt, out string pfad) { throw new NotImplementedException("Updates: the class Update"); }
        public static string Starten(string pfad) { throw new NotImplementedException("Updates: the class Update"); }
    }
}
