using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace DalnoNia
{
    /// <summary>
    /// Misst ein fremdes Fenster für die Leiste in der Titelleiste: wer es ist, wo seine
    /// Fensterknöpfe sitzen, wo die Leiste stünde und ob sie dort stehen darf (Nur, Ausnahmen,
    /// Erlaubt, Vollbild).
    /// </summary>
    internal static class Waechter
    {
        /// <summary>Fenster von Remotedesktop, Citrix und ähnlichen: nie eine Leiste darin.</summary>
        public static readonly HashSet<string> RemoteProzesse = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "mstsc.exe", "msrdc.exe", "wfica32.exe", "CDViewer.exe", "vmconnect.exe", "vncviewer.exe", "TeamViewer.exe", "AnyDesk.exe",
        };

        // Fensterklassen, deren Programme ihre Titelleiste selbst zeichnen (Browser, Office, Electron).
        private static readonly string[] Selbst = { "Chrome_WidgetWin_", "MozillaWindowClass", "OpusApp", "XLMAIN", "PPTFrameClass", "rctrl_renwnd32", "ApplicationFrameWindow" };

        /// <summary>Zeichnet das Programm dieser Fensterklasse seine Titelleiste selbst?</summary>
        public static bool SelbstGezeichnet(string klasse)
        {
            return !string.IsNullOrEmpty(klasse) && Selbst.Any(s => klasse.StartsWith(s, StringComparison.Ordinal));
        }

        /// <summary>Ein Fenster des Datei-Explorers (nicht die Taskleiste oder der Desktop)?</summary>
        public static bool ExplorerFenster(Lage l)
        {
            return string.Equals(l.Prozess, "explorer.exe", StringComparison.OrdinalIgnoreCase)
                && (l.Klasse == "CabinetWClass" || l.Klasse == "ExploreWClass");
        }

        /// <summary>Misst das Fenster und sagt, ob und wo die Leiste stehen darf.</summary>
        public static Lage Vermessen(IntPtr h, Einstellungen e)
        {
            var l = new Lage
            {
                Klasse = Native.Klasse(h), Prozess = Symbole.Prozessname(h),
                Rahmen = Native.Rahmen(h), Skala = Native.Dpi(h) / 96f
            };
            l.Weg = !Native.IsWindowVisible(h) || Native.IsIconic(h) || Native.Verhuellt(h) || l.Rahmen.Leer;
            Native.RECT m = Native.Monitor(h).rcMonitor;
            l.Vollbild = !l.Rahmen.Leer && l.Rahmen.L <= m.L && l.Rahmen.T <= m.T && l.Rahmen.R >= m.R && l.Rahmen.B >= m.B;
            Func<List<string>, bool> steht = liste => (liste ?? new List<string>()).Any(p => string.Equals(p.Trim(), l.Prozess, StringComparison.OrdinalIgnoreCase));
            bool erlaubt = steht(e.Erlaubt);
            if (l.Weg) l.Grund = "weg";
            else if (l.Vollbild && !e.Vollbild) l.Grund = "vollbild";
            else if (steht(e.Ausnahmen)) l.Grund = "ausnahme";
            else if (RemoteProzesse.Contains(l.Prozess)) l.Grund = "remote";
            else if (!erlaubt && e.Nur == "explorer" && !ExplorerFenster(l)) l.Grund = "nur explorer";
            else if (!erlaubt && e.Nur == "windows" && SelbstGezeichnet(l.Klasse)) l.Grund = "selbst gezeichnet";
            Size groesse = LeistenZeichner.Groesse(e.Eintraege, e.SymbolPx, l.Skala);
            Rectangle knopf;
            if (KnoepfeMessen(h, l.Rahmen, l.Skala, out Native.RECT k))
                knopf = new Rectangle(k.L, k.T, Math.Max(1, k.W / 3), k.H);
            else
            {
                // Ohne Messung: drei Knöpfe von 46 × 32 px (bei 100 %) rechts oben.
                int b = (int)(46 * l.Skala);
                knopf = new Rectangle(l.Rahmen.R - 3 * b, l.Rahmen.T, b, (int)(32 * l.Skala));
            }
            // Mit dem Task-Pro-Knopf steht die Leiste links von ihm.
            if (e.TitelKnopf) knopf.Offset(-knopf.Width, 0);
            l.Leiste = new Rectangle(LeisteAmKnopf(knopf, groesse, l.Skala, m), groesse);
            return l;
        }

        /// <summary>Das Feld der Fensterknöpfe (Minimieren bis Schließen) auf dem Bildschirm.</summary>
        public static bool KnoepfeMessen(IntPtr h, Native.RECT rahmen, float skala, out Native.RECT knoepfe)
        {
            knoepfe = new Native.RECT();
            try
            {
                // DWMWA_CAPTION_BUTTON_BOUNDS liegt relativ zum Fensterrechteck.
                if (Native.DwmGetWindowAttribute(h, 5, out Native.RECT r, Marshal.SizeOf(typeof(Native.RECT))) != 0 || r.Leer) return false;
                Native.GetWindowRect(h, out Native.RECT w);
                knoepfe = new Native.RECT { L = w.L + r.L, T = w.T + r.T, R = w.L + r.R, B = w.T + r.B };
                // Der unsichtbare Größenrand oben zählt nicht zum Knopf.
                if (knoepfe.T < rahmen.T) knoepfe.T = rahmen.T;
                return !knoepfe.Leer;
            }
            catch { return false; }
        }

        /// <summary>Die linke obere Ecke der Leiste: links neben dem Knopf, senkrecht auf seiner Mitte, ganz auf dem Monitor.</summary>
        public static Point LeisteAmKnopf(Rectangle knopf, Size leiste, float skala, Native.RECT monitor)
        {
            int x = knopf.Left - (int)(4 * skala) - leiste.Width;
            int y = knopf.Top + knopf.Height / 2 - leiste.Height / 2;
            x = Math.Max(monitor.L, Math.Min(monitor.R - leiste.Width, x));
            y = Math.Max(monitor.T, Math.Min(monitor.B - leiste.Height, y));
            return new Point(x, y);
        }
    }
}
