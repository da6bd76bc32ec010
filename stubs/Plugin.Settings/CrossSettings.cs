// Stand-in for Xam.Plugins.Settings (Plugin.Settings): only the members the project calls.
// Values are kept as invariant text in a JSON file per settings file name under the folder
// named by VSTOCK_DATA (default ~/.vstock), read on each call so a restart sees them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null);
        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, decimal value, string fileName = null);
        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);
        void Remove(string key, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        /// <summary>The folder that holds the app's data on this machine.</summary>
        public static string DataFolder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("VSTOCK_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".vstock");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    class FileSettings : ISettings
    {
        static readonly object gate = new object();

        static string FilePath(string fileName) =>
            Path.Combine(CrossSettings.DataFolder, (string.IsNullOrEmpty(fileName) ? "settings" : fileName) + ".json");

        static Dictionary<string, string> Load(string fileName)
        {
            var path = FilePath(fileName);
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        T Get<T>(string key, T defaultValue, string fileName, Func<string, T> parse)
        {
            lock (gate)
            {
                if (!Load(fileName).TryGetValue(key, out var text) || text == null)
                    return defaultValue;
                try { return parse(text); } catch (FormatException) { return defaultValue; }
            }
        }

        bool Set(string key, string text, string fileName)
        {
            lock (gate)
            {
                var values = Load(fileName);
                if (text == null) values.Remove(key); else values[key] = text;
                File.WriteAllText(FilePath(fileName), JsonConvert.SerializeObject(values, Formatting.Indented));
                return true;
            }
        }

        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue, fileName, t => t);
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue, fileName, bool.Parse);
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue, fileName, t => int.Parse(t, inv));
        public decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null) => Get(key, defaultValue, fileName, t => decimal.Parse(t, inv));
        public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null) =>
            Get(key, defaultValue, fileName, t => DateTime.Parse(t, inv, DateTimeStyles.RoundtripKind));

        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value.ToString(), fileName);
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value.ToString(inv), fileName);
        public bool AddOrUpdateValue(string key, decimal value, string fileName = null) => Set(key, value.ToString(inv), fileName);
        /// <summary>
        /// Stored as round-trip text, so a local time comes back as local. The plugin stores the
        /// time as UTC ticks and gives it back as UTC.
        /// </summary>
        public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) => Set(key, value.ToString("o", inv), fileName);
        public void Remove(string key, string fileName = null) => Set(key, null, fileName);
    }
}
