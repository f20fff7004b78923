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

        public void Dispose()
        {
            Lizenz.ProbeRegistryLoeschen();
            Environment.SetEnvironmentVariable("LANVEDOR_TASKPRO_DATEN", null);
            try { Directory.Delete(Pfad, true); } catch { }
        }
    }
}
