using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalnoNia
{
    internal sealed class Lage
    {
        public string Klasse = "", Prozess = "", Grund = "";
        public Native.RECT Rahmen;
        public float Skala = 1f;
        public bool Weg, Vollbild;
        public Rectangle Leiste;
    }
}
