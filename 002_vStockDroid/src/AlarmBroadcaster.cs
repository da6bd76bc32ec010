/*
 * On each alarm broadcast, saves the current local time as a setting and then starts
 * BackgroundService in the foreground; a failed start is written to the console rather than
 * thrown.
 */
using Android.Content;
using Android.Support.V4.Content;
using Java.Lang;

using System;
using Plugin.Settings;

namespace vStock.Droid
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class AlarmBroadcaster : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            CrossSettings.Current.AddOrUpdateValue("lastbackugroundrun", DateTime.Now);

            System.Console.WriteLine("Personalstock job OnReceive");
            Class jobType = Class.FromType(typeof(BackgroundService));
            Intent service = new Intent(context, typeof(BackgroundService));
            try
            {
                // ContextCompat uses startForegroundService on Android 8.0 and later and
                // startService on older versions.
                ContextCompat.StartForegroundService(context, service);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Personalstock job error: " + ex.ToString());
            }
        }
    }

}
