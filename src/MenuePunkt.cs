using System.Drawing;

namespace DalnoNia
{
    /// <summary>Ein klickbarer Punkt der Leiste.</summary>
    internal sealed class MenuePunkt
    {
        public Eintrag E;
        public RectangleF Feld;
        /// <summary>
        /// The Ist flags are separate fields; nothing here keeps them mutually exclusive.
        /// </summary>
        public bool IstOrdner;    // Untermenü-Kopf
        public bool IstKachel;
        public bool IstZahnrad;
        public int Px;            // Symbolgröße
        public float TextPx;      // Schriftgröße des Eintrags selbst
    }
}
