using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Every test process works on a store of its own, shared with the programs it starts.
    /// </summary>
    static class Store
    {
        public static readonly string Name = "eghg_test_" + System.Diagnostics.Process.GetCurrentProcess().Id;

        static Store()
        {
            Environment.SetEnvironmentVariable("EGHG_RTCD", Name);
            string path = Path.Combine(Path.GetTempPath(), Name);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static RTedge.edge_API Api()
        {
            return new RTedge.edge_API();
        }
    }
}
