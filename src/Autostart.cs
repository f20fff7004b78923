/*
 * Turns starting at Windows sign-in on or off and reports whether it is on. Normally this is a
 * value under the current user's Run key holding the quoted executable path plus the background
 * switch. With the test-data environment variable set, getter and setter touch only a text file in
 * the settings folder. Every failure is swallowed, so reading then gives false and writing leaves
 * things as they were.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DalnoNia
{
    /// <summary>
    /// Start mit Windows: ein Eintrag unter HKCU\...\CurrentVersion\Run, der das Programm still
    /// (--hintergrund) startet. Im Testbetrieb (LANVEDOR_TASKPRO_DATEN) steht der Eintrag
    /// stattdessen als Datei im Datenordner, damit nichts außerhalb davon geschrieben wird.
    /// </summary>
    internal static class Autostart
    {
        private const string Schluessel = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string Name = "DalnoNia";

        /// <summary>
        /// Any non-empty value selects file mode; an empty variable counts as unset.
        /// </summary>
        private static bool Test => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN"));
        private static string TestDatei => Path.Combine(Einstellungen.Ordner, "autostart.txt");
        private static string Befehl => "\"" + Application.ExecutablePath + "\" --hintergrund";

        public static bool An
        {
            get
            {
                try
                {
                    if (Test) return File.Exists(TestDatei);
                    // A missing key gives null, so k?. makes the result false; a present but empty
                    // value also counts as off.
                    using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Schluessel))
                        return k?.GetValue(Name) is string s && s != "";
                }
                catch { return false; }
            }
            set
            {
                try
                {
                    if (Test)
                    {
                        if (value) { Directory.CreateDirectory(Einstellungen.Ordner); File.WriteAllText(TestDatei, Befehl); }
                        else if (File.Exists(TestDatei)) File.Delete(TestDatei);
                        return;
                    }
                    using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Schluessel))
                    {
                        // DeleteValue with false does not throw when the value is already absent.
                        if (value) k.SetValue(Name, Befehl);
                        else k.DeleteValue(Name, false);
                    }
                }
                catch { }
            }
        }
    }
}
