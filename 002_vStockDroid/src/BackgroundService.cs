/*
 * Runs the app's periodic background work as a foreground service, and provides two entry points
 * that launch it. BackgroundJob (from the job scheduler) and BackgroundJobService both start
 * BackgroundService with StartForegroundService. BackgroundService then refreshes three
 * home-screen widget providers and shows an ongoing notification through PrepareForeground. On a
 * worker task it hands a fixed sequence of job kinds to AlarmBroadcasterTask.EseguiBackground, and
 * two of those kinds run only when a timestamp kept in Plugin.Settings is more than an hour old.
 * The notification text is rewritten as each step begins, and when the sequence ends, even after
 * an exception, the notification is removed and the service stops itself.
 */
using System;
using System.Collections.Generic;
using Android.Util;
using Android.Content;
using Android.Gms.Common;
using Firebase.Iid;
using Android.Support.V4.App;
using Android.Graphics;
using vStock;
using Xamarin.Forms;
using System.Threading.Tasks;
using Android.App;
using AlertDialog = Android.App.AlertDialog;
using AlertDialogExtensions = Android.App.AlertDialog.Builder;
using Android.Content.Res;
using Android.Runtime;
using Android.OS;
using Com.OneSignal;
using Android.Widget;
// Widget support
using Android.App.Job;
using Android.Appwidget;
using System.Linq;
using vStock.Droid.Widget;
using Plugin.Settings;

namespace vStock.Droid
{
    [Service(Exported = true, Name = "com.dradaria.personalstock.BackgroundService", Permission = "android.permission.BIND_JOB_SERVICE")]
    public class BackgroundService : Service
    {
        /// <summary>
        /// Channel id for the ongoing status notification. It is assigned at the start of every
        /// PrepareForeground call and read later in that same call for SetChannelId, so its empty
        /// initial value never reaches a notification.
        /// </summary>
        string backgroundChannel = "";

        public override void OnCreate()
        {
            System.Console.WriteLine("Personalstock - job : OnCreate");
        }

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {

            // A caller of StartForegroundService expects StartForeground soon after. These three
            // synchronous broadcasts run first, then PrepareForeground meets that requirement
            // before OnStartCommand returns.
            LaunchBroadcast(typeof(WordWidgetIndexes));
            LaunchBroadcast(typeof(WordWidgetWatchList));
            LaunchBroadcast(typeof(WordWidgetPF));
            System.Console.WriteLine("Personalstock - job : OnStartCommand");

            // make a notification for status bar and start the service in the foreground
            PrepareForeground("Checking for news", true);
            var context = global::Android.App.Application.Context;

            Task t = new Task(async () =>
            {
                System.Console.WriteLine("Personastock - job Creo AlarmBroadcasterTask");

                AlarmBroadcasterTask alarmBroadcasterTask = new AlarmBroadcasterTask();
                try
                {
                    // Runs the news job only when the last stored run is more than an hour old.
                    // With DataUltimaNotifica at 10:00, a start at 10:30 compares 11:00 with 10:30
                    // and skips, while one at 11:05 runs it. With no stored value,
                    // DateTime.MinValue plus one hour is in the past, so the first run proceeds.
                    // The timestamp is written only after EseguiBackground completes without
                    // throwing.
                    if (Plugin.Settings.CrossSettings.Current.GetValueOrDefault("DataUltimaNotifica", DateTime.MinValue, null).AddHours(1).CompareTo(DateTime.Now) < 0)
                    {
                        await alarmBroadcasterTask.EseguiBackground(context, intent, AlarmBroadcasterTask.TipoBackugroundJob.NotificaNotizie);
                        Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("DataUltimaNotifica", DateTime.Now, null);
                    }
                    // Passing false skips channel creation. Because PrepareForeground reuses
                    // notification id 100, this only replaces the text of the existing ongoing
                    // notification.
                    PrepareForeground("Checking for alert", false);

                    // Unlike the news and portfolio steps, this check has no time gate and runs on
                    // every start.
                    await alarmBroadcasterTask.EseguiBackground(context, intent, AlarmBroadcasterTask.TipoBackugroundJob.VerificaTitoliPush);

                    DateTime dataUltimoCalcoloPortafoglio = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("DataUltimoCalcoloPortafoglio", DateTime.MinValue, null);
                    // Same one-hour gate as the news step, read from DataUltimoCalcoloPortafoglio;
                    // this method reads that key but does not write it.
                    if (dataUltimoCalcoloPortafoglio.AddHours(1).CompareTo(DateTime.Now) < 0)
                    {
                        // This result decides whether the CalcolaPortafoglio run is needed. False
                        // skips it, and the notification text changes only when the calculation
                        // will actually run.
                        bool calcoloPortafoglioNecessario = await alarmBroadcasterTask.EseguiBackground(context, intent, AlarmBroadcasterTask.TipoBackugroundJob.VerificaCalcoloPortafoglio);
                        if (calcoloPortafoglioNecessario)
                        {
                            PrepareForeground("Calculating Portfolio", false);
                            await alarmBroadcasterTask.EseguiBackground(context, intent, AlarmBroadcasterTask.TipoBackugroundJob.CalcolaPortafoglio);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from any step skips the remaining steps; it is only logged, and
                    // control falls through to the cleanup below.
                    System.Console.WriteLine("personalstock - job error: " + ex.ToString());
                }
                System.Console.WriteLine("Personastock - job StopForeground");
                // Reached after success and after any swallowed exception, so the notification is
                // always removed and the service stopped once the task ends.
                StopForeground(true);
                StopSelf(startId);
                return;
            });
            t.Start();
            // Returns immediately while the task is still running. Sticky asks the system to
            // recreate the service if its process is killed.
            return StartCommandResult.Sticky;
        }




        /// <summary>
        /// Sends ACTION_APPWIDGET_UPDATE to the given AppWidgetProvider type, with the ids of all
        /// its placed widgets looked up by the provider's Java class name. The broadcast is sent
        /// whatever the id array holds, including when no widget is placed.
        /// </summary>
        void LaunchBroadcast(Type provider)
        {
            System.Console.WriteLine("Personalstock - job : OnStartCommand - Start Updating" + provider.ToString());
            var intent = new Intent(this, provider);
            intent.SetAction(AppWidgetManager.ActionAppwidgetUpdate);

            var mgr = AppWidgetManager.GetInstance(this);
            int[] ids = mgr.GetAppWidgetIds(new ComponentName(global::Android.App.Application.Context, Java.Lang.Class.FromType(provider).Name));
            // Also marks the collection view widget_titolinotify in each of these widgets as
            // changed, so its list data is reloaded; this applies only on API level 11 and up.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 11)
            {
                mgr.NotifyAppWidgetViewDataChanged(ids, Resource.Id.widget_titolinotify);
            }
            intent.PutExtra(AppWidgetManager.ExtraAppwidgetIds, ids);
            this.SendBroadcast(intent);
            System.Console.WriteLine("Personalstock - job : OnStartCommand - End Updating" + provider.ToString());
        }





        /// <summary>
        /// Call this function to scrap a status bar item to put our app in the foreground. 
        /// Essential for keeping it alive when the request is done.
        /// </summary>
        /// 
        void PrepareForeground(string message, bool primoMessaggio)
        {
            // Posts or updates the ongoing notification with id 100 showing message, and makes the
            // service foreground with it. When primoMessaggio is true, it first creates the
            // notification channel, on Android 8.0 (API 26) and later.
            System.Console.WriteLine("personalstock - job oncreate LaunchForeground");
            backgroundChannel = "com.dradaria.personalstock.backgroundjob";
            Context context = global::Android.App.Application.Context;
            NotificationCompat.Builder mBuilder;
            NotificationManager mNotificationManager;
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O && primoMessaggio)
            {
                string name = "PersonalStock background job";
                NotificationImportance importance = Android.App.NotificationImportance.Default;
                NotificationChannel mChannel = null;
                try
                {
                    mChannel = new NotificationChannel(backgroundChannel, name, importance);
                    mChannel.EnableVibration(true);
                    mChannel.LockscreenVisibility = Android.App.NotificationVisibility.Public;
                    mChannel.SetShowBadge(true);
                    mChannel.EnableLights(false);
                    // The channel is constructed with Default importance but lowered to Min before
                    // CreateNotificationChannel, so it is registered as Min.
                    mChannel.Importance = NotificationImportance.Min;
                    NotificationManager notificationManager = (global::Android.App.NotificationManager)context.GetSystemService(Context.NotificationService);
                    notificationManager.CreateNotificationChannel(mChannel);
                }
                catch (System.Exception ex)
                {
                    // A failure to create the channel is only logged; the notification below is
                    // still built and posted.
                    System.Console.WriteLine("personalstock - job error: " + ex.ToString());
                }
            }

            mBuilder = new NotificationCompat.Builder(this);
            mBuilder.SetSmallIcon(Resource.Drawable.NotificationIcon);
            mBuilder.SetContentTitle("Personal stock");
            mBuilder.SetContentText(message);
            mBuilder.SetOngoing(true);
            mBuilder.SetPriority((int)NotificationPriority.Min);


            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                mBuilder.SetChannelId(backgroundChannel);
            }

            mNotificationManager = (NotificationManager)GetSystemService(NotificationService);
            // Notify and StartForeground use the same id 100, so there is a single notification,
            // and each later PrepareForeground call overwrites its text instead of adding another.
            mNotificationManager.Notify(100, mBuilder.Build());
            // Enlist this instance of the service as a foreground service
            StartForeground(100, mBuilder.Notification);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Returning null means clients cannot bind; the service is used only through start
        /// requests.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }


    [Service(Exported = true, Name = "com.dradaria.personalstock.BackgroundJobService", Permission = "android.permission.BIND_JOB_SERVICE")]
    public class BackgroundJobService : Service
    {
        public BackgroundJobService()
        {
            System.Console.WriteLine("PersonalStock - Job new BackgroundJobService");
        }

        /// <summary>
        /// Starts BackgroundService as a foreground service with empty title, message and
        /// description extras, then continues with the normal start of the requested service.
        /// </summary>
        public override ComponentName StartService(Intent service)
        {
            System.Console.WriteLine("PersonalStock - Job StartService BackgroundJobService");
            var intent = new Intent(global::Android.App.Application.Context, typeof(BackgroundService));
            intent.PutExtra("title", "");
            intent.PutExtra("message", "");
            intent.PutExtra("description", "");

            global::Android.App.Application.Context.StartForegroundService(intent);
            return base.StartService(service);
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }



    [Service(Exported = true, Name = "com.dradaria.personalstock.BackgroundJob", Permission = "android.permission.BIND_JOB_SERVICE")]
    public class BackgroundJob : JobService
    {
        /// <summary>
        /// The work is handed to BackgroundService, which runs in the foreground, so returning
        /// false tells the scheduler the job is done.
        /// </summary>
        public override bool OnStartJob(JobParameters jobParams)
        {
            System.Console.WriteLine("PersonalStock - job schduler OnStartJob");
            var intent = new Intent(this, typeof(BackgroundService));
            StartForegroundService(intent);
            return false;
        }

        /// <summary>
        /// Returning true asks the job scheduler to reschedule the job when the system stops it
        /// before it finishes.
        /// </summary>
        public override bool OnStopJob(Android.App.Job.JobParameters jobParams)
        {
            System.Console.WriteLine("PersonalStock - job fermato");
            return true;
        }
    }
}
