using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DalnoNia
{
    /// <summary>
    /// Die Verknüpfung, mit der das Menü neben den Start-Knopf kommt: sie startet das Programm mit
    /// --menue und trägt eine eigene AppUserModelID, damit Windows sie als eigenes Programm an die
    /// Taskleiste heftet. Im Testbetrieb (LANVEDOR_TASKPRO_DATEN) liegt sie im Datenordner, und
    /// eine Kopie in dessen Unterordner „angeheftet“ gilt als angeheftet.
    /// </summary>
    internal static class Anheften
    {
        public const string AUMID = "LANVEDORTools.DalnoNia.Menue";
        private const string NAME = "DalnoNia Menü.lnk";

        // Eine Verknüpfung ist eine Datei im Format [MS-SHLLINK]: Kopf, Texte, Zusatzblöcke. Sie
        // wird hier direkt geschrieben und gelesen, samt der AppUserModelID im Eigenschaftenblock.
        private static readonly Guid LinkKlasse = new Guid("00021401-0000-0000-C000-000000000046");
        private static readonly Guid AumidFormat = new Guid("9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3");   // PKEY_AppUserModel_ID, Nummer 5
        private const uint HasName = 0x4, HasWorkingDir = 0x10, HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80, HasExpString = 0x200;

        private static bool Test => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN"));

        /// <summary>Wo die Verknüpfung liegt: im Startmenü, im Testbetrieb im Datenordner.</summary>
        public static string Datei => Path.Combine(Test ? Einstellungen.Ordner
            : Environment.GetFolderPath(Environment.SpecialFolder.Programs), NAME);

        public static bool Vorhanden => File.Exists(Datei);

        /// <summary>Liegt eine Kopie der Verknüpfung unter den angehefteten Programmen der Taskleiste?</summary>
        public static bool Angeheftet
        {
            get
            {
                string ordner = Test ? Path.Combine(Einstellungen.Ordner, "angeheftet")
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Internet Explorer\Quick Launch\User Pinned\TaskBar");
                return File.Exists(Path.Combine(ordner, NAME));
            }
        }

        /// <summary>Legt die Verknüpfung an; false, wenn sie sich nicht schreiben ließ.</summary>
        public static bool Anlegen()
        {
            try
            {
                string ziel = Application.ExecutablePath;
                var m = new MemoryStream();
                var w = new BinaryWriter(m, Encoding.Unicode);
                // ShellLinkHeader, 76 Bytes
                w.Write(0x4C); w.Write(LinkKlasse.ToByteArray());
                w.Write(HasName | HasWorkingDir | HasArguments | HasIconLocation | IsUnicode | HasExpString);
                w.Write(0x20);                                    // FILE_ATTRIBUTE_ARCHIVE
                long jetzt = DateTime.UtcNow.ToFileTimeUtc();
                w.Write(jetzt); w.Write(jetzt); w.Write(jetzt);
                w.Write((int)(File.Exists(ziel) ? new FileInfo(ziel).Length : 0));
                w.Write(0); w.Write(1);                           // IconIndex, SW_SHOWNORMAL
                w.Write((short)0); w.Write((short)0); w.Write(0); w.Write(0);
                // StringData: Beschreibung, Arbeitsordner, Argumente, Symbol
                foreach (string text in new[] { Texte.Get("mn_beschreibung"), Path.GetDirectoryName(ziel), "--menue", ziel })
                {
                    w.Write((short)text.Length);
                    w.Write(Encoding.Unicode.GetBytes(text));
                }
                // EnvironmentVariableDataBlock: das Ziel, ANSI und Unicode
                w.Write(0x314); w.Write(unchecked((int)0xA0000001));
                w.Write(Fest(Encoding.Default.GetBytes(ziel), 260));
                w.Write(Fest(Encoding.Unicode.GetBytes(ziel), 520));
                // PropertyStoreDataBlock mit der AppUserModelID
                byte[] wert = Encoding.Unicode.GetBytes(AUMID + "\0");
                int gepolstert = (wert.Length + 3) / 4 * 4;
                int wertGroesse = 4 + 4 + 1 + 4 + 4 + gepolstert;  // Size, Id, Reserved, Typ+Polster, Länge, Zeichen
                int speicher = 4 + 4 + 16 + wertGroesse + 4;         // Size, Version, FormatID, Wert, Ende
                w.Write(4 + 4 + speicher + 4); w.Write(unchecked((int)0xA0000009));
                w.Write(speicher); w.Write(0x53505331); w.Write(AumidFormat.ToByteArray());
                w.Write(wertGroesse); w.Write(5); w.Write((byte)0);
                w.Write((short)31); w.Write((short)0);              // VT_LPWSTR
                w.Write(wert.Length / 2); w.Write(Fest(wert, gepolstert));
                w.Write(0);                                          // Ende der Werte
                w.Write(0);                                          // Ende der Speicher
                w.Write(0);                                          // TerminalBlock
                w.Flush();
                Directory.CreateDirectory(Path.GetDirectoryName(Datei));
                File.WriteAllBytes(Datei, m.ToArray());
                return Vorhanden;
            }
            catch { return false; }
        }

        private static byte[] Fest(byte[] b, int laenge)
        {
            var f = new byte[laenge];
            Array.Copy(b, f, Math.Min(b.Length, laenge - 2));
            return f;
        }

        /// <summary>Die AppUserModelID, die in der Verknüpfung steht, oder "".</summary>
        public static string GeleseneAumid()
        {
            try
            {
                using (var r = new BinaryReader(File.OpenRead(Datei), Encoding.Unicode))
                {
                    if (r.ReadInt32() != 0x4C || new Guid(r.ReadBytes(16)) != LinkKlasse) return "";
                    uint flags = r.ReadUInt32();
                    r.BaseStream.Position = 0x4C;
                    if ((flags & 0x1) != 0) { int n = r.ReadUInt16(); r.BaseStream.Position += n; }   // LinkTargetIDList
                    if ((flags & 0x2) != 0) { long p = r.BaseStream.Position; r.BaseStream.Position = p + r.ReadUInt32(); }   // LinkInfo
                    foreach (uint f in new[] { HasName, 0x8u, HasWorkingDir, HasArguments, HasIconLocation })
                        if ((flags & f) != 0) { int n = r.ReadUInt16(); r.BaseStream.Position += n * ((flags & IsUnicode) != 0 ? 2 : 1); }
                    // Zusatzblöcke bis zum TerminalBlock
                    while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
                    {
                        long anfang = r.BaseStream.Position;
                        uint groesse = r.ReadUInt32();
                        if (groesse < 8) break;
                        if (r.ReadUInt32() == 0xA0000009)
                            while (r.BaseStream.Position < anfang + groesse)
                            {
                                long sp = r.BaseStream.Position;
                                uint sg = r.ReadUInt32();
                                if (sg == 0) break;
                                r.ReadUInt32();
                                bool unser = new Guid(r.ReadBytes(16)) == AumidFormat;
                                while (unser && r.BaseStream.Position < sp + sg)
                                {
                                    long wp = r.BaseStream.Position;
                                    uint wg = r.ReadUInt32();
                                    if (wg == 0) break;
                                    int id = r.ReadInt32(); r.ReadByte();
                                    if (id == 5 && r.ReadUInt16() == 31)
                                    {
                                        r.ReadUInt16();
                                        int zeichen = r.ReadInt32();
                                        return Encoding.Unicode.GetString(r.ReadBytes(zeichen * 2)).TrimEnd('\0');
                                    }
                                    r.BaseStream.Position = wp + wg;
                                }
                                r.BaseStream.Position = sp + sg;
                            }
                        r.BaseStream.Position = anfang + groesse;
                    }
                }
            }
            catch { }
            return "";
        }

        public static void Entfernen()
        {
            try { if (Vorhanden) File.Delete(Datei); } catch { }
        }

        /// <summary>Öffnet den Explorer mit der Verknüpfung ausgewählt.</summary>
        public static void OrdnerZeigen()
        {
            try { Process.Start("explorer.exe", "/select,\"" + Datei + "\""); } catch { }
        }
    }
}
