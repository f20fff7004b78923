using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal static class Bibliotheken
    {
        public static string Wurzel { get { throw new NotImplementedException("Icons: the built-in icon library (Symbolbibliothek) and the user's own icon categories (Bibliotheken)"); } }
        public static Kategorie Anlegen(string name, string quelle) { throw new NotImplementedException("Icons: the built-in icon library (Symbolbibliothek) and the user's own icon categories (Bibliotheken)"); }
        public static int Nachziehen(string quelle, string ordner) { throw new NotImplementedException("Icons: the built-in icon library (Symbolbibliothek) and the user's own icon categories (Bibliotheken)"); }
        public static List<Kategorie> OhneOriginal(Einstellungen e) { throw new NotImplementedException("Icons: the built-in icon library (Symbolbibliothek) and the user's own icon categories (Bibliotheken)"); }
        public static bool Pruefen(Einstellungen e) { throw new NotImplementedException("Icons: the built-in icon library (Symbolbibliothek) and the user's own icon categories (Bibliotheken)"); }
        public static string Sichern(string pfad) { throw new NotImplementedException("Icons: the built-in icon library (Symbolbibliothek) and the user's own icon categories (Bibliotheken)"); }
        public static bool Vorhanden(string symbol) { throw new NotImplementedException("Icons: the built-in icon library (Symbolbibliothek) and the user's own icon categories (Bibliotheken)"); }
    }
}
