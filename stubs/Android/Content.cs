// Stand-in for Android.Content (Context, Intent, BroadcastReceiver and the package manager).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public class Context
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";

        public virtual Context ApplicationContext => Application.Context;
        public virtual string PackageName => (string)PackageManager.Manifest.Attribute("package");
        public PackageManager PackageManager => PackageManager.Instance;
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public AssetManager Assets { get; } = new AssetManager();
        public Resources Resources { get; } = new Resources();

        /// <summary>
        /// Only the alarm and notification services are known; any other name gives null, where
        /// Android returns the matching system service.
        /// </summary>
        public virtual object GetSystemService(string name) => name switch
        {
            AlarmService => AlarmManager.Instance,
            NotificationService => NotificationManager.Instance,
            _ => null,
        };

        public virtual void StartActivity(Intent intent) => Phone.StartActivity(intent);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        /// <summary>
        /// Starts the service just as StartService does, unlike Android, which also expects the
        /// service to call StartForeground soon after the start.
        /// </summary>
        public virtual ComponentName StartForegroundService(Intent service) => StartService(service);
        public virtual ComponentName StartService(Intent service)
        {
            Phone.StartService(service);
            return new ComponentName(this, service.ComponentType.FullName);
        }
        public virtual void SendBroadcast(Intent intent) => Phone.SendBroadcast(intent);
    }

    public class ContentResolver { }

    /// <summary>The app's assets, read from the Assets folder beside the app.</summary>
    public class AssetManager
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }

    public class ComponentName
    {
        /// <summary>
        /// The context is ignored and only the class name is kept, unlike Android, which also
        /// records the context's package name.
        /// </summary>
        public ComponentName(Context context, string className) { ClassName = className; }
        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000, SingleTop = 0x20000000 }
    public enum IntentUriType { None = 0, Scheme = 1, AndroidAppScheme = 2 }
    public enum IntentFilterPriority { LowPriority = -1000, HighPriority = 1000 }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionMyPackageReplaced = "android.intent.action.MY_PACKAGE_REPLACED";

        Bundle extras;

        public Intent() { }
        public Intent(Context context, Type type) { ComponentType = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        /// <summary>The class the intent names explicitly, if any.</summary>
        public Type ComponentType { get; set; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; private set; }
        public string Package { get; private set; }
        public Bundle Extras => extras;

        Bundle Put(string key, object value)
        {
            extras = extras ?? new Bundle();
            extras.Put(key, value);
            return extras;
        }
        public Intent PutExtra(string name, string value) { Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { Put(name, value); return this; }
        public Intent PutExtra(string name, int[] value) { Put(name, value); return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetPackage(string package) { Package = package; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        /// <summary>
        /// The type argument is ignored and every extra is written with the S. prefix; Android
        /// marks extras of other types with their own prefixes, such as i. for int.
        /// </summary>
        public string ToUri(IntentUriType type) =>
            "intent:" + Data + "#Intent;action=" + Action + ";component=" + ComponentType?.FullName
            + string.Concat((extras?.Keys ?? Enumerable.Empty<string>()).Select(k => ";S." + k + "=" + extras.GetString(k))) + ";end";
        public override string ToString() => "Intent { act=" + Action + " cmp=" + ComponentType?.Name + " }";
    }

    public abstract class BroadcastReceiver : Context
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400, UiMode = 0x200 }

    public class PackageInfo
    {
        public int VersionCode { get; set; }
        public string VersionName { get; set; }
    }

    /// <summary>Answers from the app's manifest, Properties/AndroidManifest.xml, copied beside the app.</summary>
    public class PackageManager
    {
        internal static PackageManager Instance { get; } = new PackageManager();
        /// <summary>Read once: the manifest does not change while the app runs.</summary>
        internal static XElement Manifest => manifest.Value;
        static readonly Lazy<XElement> manifest = new Lazy<XElement>(() => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root);

        /// <summary>
        /// The package name and flags are ignored: every call answers from this app's manifest,
        /// whereas Android looks up the named package.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var manifest = Manifest;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            return new PackageInfo
            {
                VersionCode = int.Parse((string)manifest.Attribute(android + "versionCode")),
                VersionName = (string)manifest.Attribute(android + "versionName"),
            };
        }
    }
}

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode { TypeNormal = 1, NightNo = 0x10, NightYes = 0x20, NightMask = 0x30 }

    public class Configuration
    {
        public UiMode UiMode { get; set; } = UiMode.TypeNormal | UiMode.NightNo;
    }

    public class Resources
    {
        public Configuration Configuration { get; } = new Configuration();
    }
}
