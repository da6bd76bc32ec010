using System;
using System.IO;
using PhoneDevice;

// The app keeps its state in statics and process-wide settings, as on the phone: tests run one
// at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace vStock.Tests
{
    /// <summary>
    /// The data folder of the tests: the storage stand-ins read VSTOCK_DATA on each call and the
    /// variable is process-wide, so every test class calls Init (the shared folder) or Fresh (a new
    /// user's empty one) before using them.
    /// </summary>
    public static class TestData
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "vstock-tests-" + Guid.NewGuid().ToString("N"));

        public static void Init()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("VSTOCK_DATA", Folder);
        }

        public static string Fresh()
        {
            var folder = Path.Combine(Folder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("VSTOCK_DATA", folder);
            return folder;
        }

        static Handset handset;

        /// <summary>The phone with the app started: for a new user (an empty data folder) or again on the same data.</summary>
        public static Handset Phone(bool newUser = true)
        {
            if (newUser)
                Fresh();
            if (handset == null)
            {
                handset = new Handset();
                handset.Start();
            }
            else
                handset.Launch();
            return handset;
        }
    }
}
