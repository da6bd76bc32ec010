using System;
using System.IO;

namespace vStock.Tests
{
    /// <summary>
    /// One temp data folder for the whole test run: the storage stand-ins read VSTOCK_DATA on each
    /// call and the variable is process-wide, so every test class calls Init before using them.
    /// </summary>
    public static class TestData
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "vstock-tests-" + Guid.NewGuid().ToString("N"));

        static TestData()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("VSTOCK_DATA", Folder);
        }

        public static void Init() { }
    }
}
