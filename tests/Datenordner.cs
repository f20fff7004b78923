/*
 * Gives one test an empty data folder of its own by pointing LANVEDOR_TASKPRO_DATEN at it. Dispose
 * clears the licence's probe registry state, unsets the variable and deletes the folder. The
 * assembly-wide switch runs tests one at a time, because this variable and that registry state
 * belong to the whole process.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalnoNia.Tests
{
    /// <summary>Points LANVEDOR_TASKPRO_DATEN at a fresh folder of its own for one test.</summary>
    internal sealed class Datenordner : IDisposable
    {
        public readonly string Pfad = Path.Combine(Path.GetTempPath(), "dalnonia-test-" + Guid.NewGuid().ToString("N"));

        public Datenordner()
        {
            Directory.CreateDirectory(Pfad);
            Environment.SetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN", Pfad);
        }

        /// <summary>A folder in it with files d00.txt, d01.txt, ...</summary>
        public string OrdnerMit(int dateien)
        {
            string ordner = Path.Combine(Pfad, "Viele");
            Directory.CreateDirectory(ordner);
            // Two-digit numbers keep d00, d01 … d49 in numeric order when the names are sorted as
            // text.
            for (int i = 0; i < dateien; i++) File.WriteAllText(Path.Combine(ordner, "d" + i.ToString("00") + ".txt"), "x");
            return ordner;
        }

        public void Dispose()
        {
            Lizenz.ProbeRegistryLoeschen();
            Environment.SetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN", null);
            try { Directory.Delete(Pfad, true); } catch { }
        }
    }
}
