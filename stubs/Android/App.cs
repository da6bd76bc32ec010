// Stand-in for Android.App: the application, activities, services, alarms and notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace Android.App
{
    public class Application : Context
    {
        /// <summary>The app's process context.</summary>
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        /// <summary>
        /// Runs OnCreate with no saved state and then OnResume, unlike Android, which calls OnStart
        /// between them and passes the saved Bundle when an activity is recreated.
        /// </summary>
        internal void CallCreate()
        {
            OnCreate(null);
            OnResume();
        }
        public virtual void Finish()
        {
            IsFinishing = true;
            if (Phone.CurrentActivity == this)
                Phone.CurrentActivity = null;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataScheme { get; set; }
        public string DataPath { get; set; }
        public int Priority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
        public string Value { get; set; }
    }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1, RedeliverIntent = 3 }
    [Flags]
    public enum StartCommandFlags { None = 0, Redelivery = 1, Retry = 2 }

    public abstract class Service : Context
    {
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            OnStart(intent, startId);
            return StartCommandResult.Sticky;
        }
        [Obsolete]
        public virtual void OnStart(Intent intent, int startId) { }
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }
        /// <summary>The services in the foreground and their notification: the phone is busy until they stop.</summary>
        internal static System.Collections.Concurrent.ConcurrentDictionary<Service, int> Foreground { get; } = new System.Collections.Concurrent.ConcurrentDictionary<Service, int>();
        public void StartForeground(int id, Notification notification)
        {
            NotificationManager.Instance.Notify(id, notification);
            Foreground[this] = id;
        }
        public void StopForeground(bool removeNotification)
        {
            if (Foreground.TryRemove(this, out int id) && removeNotification)
                NotificationManager.Instance.Cancel(id);
        }
        /// <summary>Each start here makes its own service, so the start is always its last: it leaves the foreground and is destroyed.</summary>
        public void StopSelf(int startId)
        {
            StopForeground(true);
            OnDestroy();
        }
    }

    public enum AlarmType { Rtc = 1, RtcWakeup = 0, ElapsedRealtime = 3, ElapsedRealtimeWakeup = 2 }

    /// <summary>
    /// Keeps the pending alarms; the device's "alarm" fires them. As the system keeps them across
    /// the app's restarts, they are kept in VSTOCK_DATA/alarms.txt too, read at the phone's start;
    /// a reboot drops them.
    /// </summary>
    public class AlarmManager
    {
        internal static AlarmManager Instance { get; } = new AlarmManager();
        public List<PendingIntent> Pending { get; } = new List<PendingIntent>();

        static string File => System.IO.Path.Combine(Environment.GetEnvironmentVariable("VSTOCK_DATA")
            ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".vstock"), "alarms.txt");

        AlarmManager()
        {
            if (System.IO.File.Exists(File))
                Pending.AddRange(System.IO.File.ReadAllLines(File).Select(PendingIntent.Parse));
        }

        void Save()
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(File));
            System.IO.File.WriteAllLines(File, Pending.Select(p => p.ToString()));
        }

        /// <summary>
        /// The type, trigger time and interval are ignored: the alarm is only stored, replacing any
        /// equal one, and fires when FireAll runs, unlike Android, which schedules it to repeat.
        /// </summary>
        public void SetInexactRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            Pending.RemoveAll(p => p.Equals(operation));
            Pending.Add(operation);
            Save();
        }
        public void Cancel(PendingIntent operation)
        {
            Pending.RemoveAll(p => p.Equals(operation));
            Save();
        }

        /// <summary>A reboot: the alarms are gone.</summary>
        public static void Reboot()
        {
            Instance.Pending.Clear();
            Instance.Save();
        }

        /// <summary>Fires every pending alarm, as when their time comes.</summary>
        public static void FireAll()
        {
            foreach (var p in Instance.Pending.ToList())
                p.Send();
        }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

    public class PendingIntent
    {
        enum Kind { Activity, Broadcast }
        readonly Kind kind;
        readonly int requestCode;
        PendingIntent(Kind kind, int requestCode, Intent intent) { this.kind = kind; this.requestCode = requestCode; Intent = intent; }

        public Intent Intent { get; }
        /// <summary>
        /// The context and flags are ignored, so each call makes a new object; on Android, flags
        /// such as NoCreate, UpdateCurrent and CancelCurrent decide whether an existing pending
        /// intent is returned, updated or replaced.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Broadcast, requestCode, intent);
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Activity, requestCode, intent);

        public void Send()
        {
            if (kind == Kind.Activity)
                Phone.StartActivity(Intent);
            else
                Phone.SendBroadcast(Intent);
        }

        /// <summary>
        /// Matches on kind, request code, component and action only, while Android's matching also
        /// compares the intent's data, type and categories.
        /// </summary>
        public override bool Equals(object obj) => obj is PendingIntent p && p.kind == kind && p.requestCode == requestCode
            && p.Intent.ComponentType == Intent.ComponentType && p.Intent.Action == Intent.Action;
        public override int GetHashCode() => requestCode;

        /// <summary>What the system keeps of an alarm's intent: kind, request code, component and action.</summary>
        public override string ToString() => kind + "|" + requestCode + "|" + Intent.ComponentType?.AssemblyQualifiedName + "|" + Intent.Action;
        /// <summary>
        /// An alarm read back carries no data or extras, unlike Android, which keeps the whole
        /// intent of a pending alarm.
        /// </summary>
        internal static PendingIntent Parse(string line)
        {
            var f = line.Split('|');
            var intent = new Intent { ComponentType = f[2] == "" ? null : Type.GetType(f[2]), Action = f[3] == "" ? null : f[3] };
            return new PendingIntent(Enum.Parse<Kind>(f[0]), int.Parse(f[1]), intent);
        }
    }

    public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
    public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }
    public enum NotificationPriority { Min = -2, Low = -1, Default = 0, High = 1, Max = 2 }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        /// <summary>
        /// These three setters store nothing here, unlike Android, where the channel keeps each
        /// setting.
        /// </summary>
        public void EnableVibration(bool value) { }
        public void EnableLights(bool value) { }
        public void SetShowBadge(bool value) { }
    }

    /// <summary>The notifications the phone shows, in posting order.</summary>
    public class NotificationManager
    {
        internal static NotificationManager Instance { get; } = new NotificationManager();
        public static List<(int Id, Notification Notification)> Posted { get; } = new List<(int, Notification)>();
        public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;
        public void Notify(int id, Notification notification)
        {
            Posted.RemoveAll(p => p.Id == id);
            Posted.Add((id, notification));
        }
        public void Cancel(int id) => Posted.RemoveAll(p => p.Id == id);
    }

    public class Notification
    {
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public string ChannelId { get; internal set; }
        public bool Ongoing { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public Style NotificationStyle { get; internal set; }

        public abstract class Style { }

        public class BigPictureStyle : Style
        {
            public Bitmap Picture { get; private set; }
            public string SummaryText { get; private set; }
            public BigPictureStyle BigPicture(Bitmap picture) { Picture = picture; return this; }
            public BigPictureStyle SetSummaryText(string text) { SummaryText = text; return this; }
        }

        public class Builder
        {
            readonly Notification n = new Notification();
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { n.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { n.ContentText = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetOnlyAlertOnce(bool value) => this;
            public Builder SetOngoing(bool ongoing) { n.Ongoing = ongoing; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetStyle(Style style) { n.NotificationStyle = style; return this; }
            public Builder SetChannelId(string channelId) { n.ChannelId = channelId; return this; }
            /// <summary>
            /// Returns the builder's one Notification, so setters called after Build still change
            /// it; Android makes a new notification on each Build.
            /// </summary>
            public Notification Build() => n;
        }
    }

    public class AlertDialog
    {
        public class Builder
        {
            public Builder(Context context) { }
        }
    }
}

namespace Android.App.Job
{
    public class JobParameters { }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);
        /// <summary>
        /// Returns null here, unlike Android, whose JobService hands the system the binder it uses
        /// to run jobs.
        /// </summary>
        public override IBinder OnBind(Intent intent) => null;
    }
}
