using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal static class Symbolbibliothek
    {
        public static readonly string[] Stile = { "retro", "modern" };
        public static bool IstKennung(string k) { throw new NotImplementedException("Icons: the built-in icon library (Symbolbibliothek) and the user's own icon categories (Bibliotheken)"); }
        public static Bitmap Bild(string kennung) { throw new NotImplementedException("Icons: the built-in icon library (Symbolbibliothek) and the user's own icon categories (Bibliotheken)"); }
        public static IEnumerable<string> Namen() { throw new NotImplementedException("Icons: the built-in icon library (Symbolbibliothek) and the user's own icon categories (Bibliotheken)"); }
        public static string Anzeige(string name) { throw new NotImplementedException("Icons: the built-in icon library (Symbolbibliothek) and the user's own icon categories (Bibliotheken)"); }
    }
}
