// Stand-in for Android.OS, Android.Net, Android.Util, Android.Provider, Android.Runtime and the
// framework's Manifest and Resource constants.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal void Put(string key, object value) => values[key] = value;
        internal IEnumerable<string> Keys => values.Keys;

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v?.ToString() : null;
        public string GetString(string key, string defaultValue) => values.TryGetValue(key, out var v) && v != null ? v.ToString() : defaultValue;
        public int[] GetIntArray(string key) => values.TryGetValue(key, out var v) ? v as int[] : null;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutString(string key, string value) => values[key] = value;
    }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29 }

    public static class Build
    {
        public static string Serial => "unknown";
        public static class VERSION
        {
            /// <summary>
            /// Always Q (29) in this stub; on a device it is the API level of the installed
            /// Android.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class SystemClock
    {
        public static long ElapsedRealtime() => Environment.TickCount64;
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;
        /// <summary>Ends the app: the phone marks it closed instead of ending the device program.</summary>
        public static void KillProcess(int pid)
        {
            // The pid is ignored and nothing ends, unlike Android, which kills the process with
            // that id.
            Phone.AppClosed = true;
            Phone.Print("(the app is closed)");
        }
    }

    public interface IBinder { }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3 }

    public static class Log
    {
        /// <summary>
        /// Writes to standard error and returns 0, where Android's Log returns the number of bytes
        /// written; Info, Warn and Error drop their level and come here.
        /// </summary>
        public static int Debug(string tag, string msg) { Console.Error.WriteLine(tag + ": " + msg); return 0; }
        public static int Info(string tag, string msg) => Debug(tag, msg);
        public static int Warn(string tag, string msg) => Debug(tag, msg);
        public static int Error(string tag, string msg) => Debug(tag, msg);
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        /// <summary>
        /// GetString gives AndroidId here as 8 hex digits, where Android's is a 64-bit value in
        /// hex.
        /// </summary>
        public static class Secure
        {
            public const string AndroidId = "android_id";
            /// <summary>The phone's id: stable for this machine.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) =>
                name == AndroidId ? BitConverter.ToString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName)), 0, 4).Replace("-", "").ToLowerInvariant() : null;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BindRemoteviews = "android.permission.BIND_REMOTEVIEWS";
            public const string BindJobService = "android.permission.BIND_JOB_SERVICE";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Message = 16908299;
        }
    }
}

namespace Android.Media
{
    public class AudioManager { }
}

namespace Java.Security
{
    public class KeyStore { }
}

namespace Java.Lang
{
    public class Object
    {
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { }
    }

    public class Class
    {
        Class(Type type) { Name = type.FullName; }
        public static Class FromType(Type type) => new Class(type);
        public string Name { get; }
    }

    public sealed class String : Object
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }
}

namespace Java.Util
{
    public class Locale
    {
        public static Locale Default => new Locale();
        public string Language => System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        public override string ToString() => System.Globalization.CultureInfo.CurrentCulture.Name.Replace('-', '_');
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
