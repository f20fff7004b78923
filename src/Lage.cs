using System.Drawing;

namespace DalnoNia
{
    /// <summary>Was Waechter.Vermessen an einem fremden Fenster gemessen hat.</summary>
    internal sealed class Lage
    {
        public string Klasse = "", Prozess = "";
        /// <summary>Warum die Leiste hier nicht stehen darf; "" wenn sie darf.</summary>
        public string Grund = "";
        /// <summary>Der sichtbare Rahmen des Fensters.</summary>
        public Native.RECT Rahmen;
        public float Skala = 1f;
        /// <summary>Das Fenster ist minimiert, unsichtbar oder verhüllt.</summary>
        public bool Weg;
        public bool Vollbild;
        /// <summary>Wo die Leiste in Ruhegröße stünde, auf dem Bildschirm.</summary>
        public Rectangle Leiste;
    }
}
