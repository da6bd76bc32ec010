using System;

using Android.App;
using Android.Content;
using Android.OS;

namespace vStock.Droid
{
    [BroadcastReceiver]
    [IntentFilter(new[] { Intent.ActionBootCompleted, Intent.ActionMyPackageReplaced }, Priority = (int)IntentFilterPriority.LowPriority)]
    public class DeviceBootReceiver : BroadcastReceiver
    {
        // First check 20 seconds after boot, then about every 30 minutes.
        TimeSpan startAlertTime = new TimeSpan(0, 0, 20);
        TimeSpan nextAlertTime = new TimeSpan(0, 30, 0);

        public override void OnReceive(Context context, Intent intent)
        {
            // As AlarmServices.Start: no alarm while the background calculation is off.
            if (!Plugin.Settings.CrossSettings.Current.GetValueOrDefault("CalcoloPtfBackground", true))
                return;
            // Case-insensitive substring match covers both actions in the intent filter.
            if ((intent.Action.ToUpper().Contains("BOOT_COMPLETED")) || (intent.Action.ToUpper().Contains("PACKAGE_REPLACED")))
            {
                try
                {
                    //Create the intent that will call our alarm broadcaster
                    Intent intentAlarm = new Intent(context, typeof(AlarmBroadcaster));

                    //Create a PendingIntent that will fire the broadcast intent: AlarmServices' own (1253), so its Stop cancels it
                    PendingIntent alarmIntent = PendingIntent.GetBroadcast(context, 1253, intentAlarm, 0);

                    //Get an instance of the Alarm Manager and set it up
                    AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
                    // Elapsed-realtime wakeup wakes the device; inexact repeating lets the system
                    // batch deliveries.
                    alarmManager.SetInexactRepeating(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + (long)startAlertTime.TotalMilliseconds, (long)nextAlertTime.TotalMilliseconds, alarmIntent);
                }
                catch
                {

                }

            }
        }
    }
}
