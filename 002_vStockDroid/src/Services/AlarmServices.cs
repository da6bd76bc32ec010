/*
 * Schedules a repeating Android alarm that broadcasts to AlarmBroadcaster, but only while the
 * CalcoloPtfBackground setting is on. Start, Next and Stop each build the PendingIntent and
 * AlarmManager when first needed and cache them in fields, so whichever runs first on an instance
 * creates them. Start registers the alarm and sets IsActive when that succeeds, and Stop cancels
 * by the same intent and clears the flag. EseguiBackground does not use the alarm and runs the
 * background job at once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using vStock.Common.Services;

namespace vStock.Droid.Services
{
    public class AlarmServices : IAlarmServices
    {
        AlarmManager alarmManager;
        PendingIntent pendingIntent;
        /// <summary>
        /// Delay before the first broadcast: 30 s, added as 30,000 ms to the elapsed-realtime
        /// clock.
        /// </summary>
        TimeSpan startAlertTime = new TimeSpan(0, 0, 30); // 30 secondi da adesso
        /// <summary>
        /// Repeat period of 30 minutes, passed on as 1,800,000 ms.
        /// </summary>
        TimeSpan nextAlertTime = new TimeSpan(0, 30, 0); // Tutta una mezz'ora
        private bool isActive;

        public void Start()
        {
            // With the setting off nothing is scheduled and IsActive keeps its earlier value.
            if (!vStock.Common.Global.ImpostazioniApp.CalcoloPtfBackground)
            {
                return;
            }


            var intent = new Intent(Application.Context, typeof(AlarmBroadcaster));

            if (pendingIntent == null)
                pendingIntent = PendingIntent.GetBroadcast(Application.Context, 1253, intent, PendingIntentFlags.UpdateCurrent);

            if (alarmManager == null)
                alarmManager = (AlarmManager)Application.Context.ApplicationContext.GetSystemService(Context.AlarmService);

            bool setted = false;
            long start = SystemClock.ElapsedRealtime() + (long)startAlertTime.TotalMilliseconds;

            Console.WriteLine("Personalstock - Alarmservice Initializing");

            if (!setted)
            {
                try
                {
                    // Elapsed realtime keeps counting through deep sleep, and the wakeup type
                    // wakes the device. Inexact repeating lets the system shift and batch
                    // deliveries, so 30 s and 30 min are approximate. Setting again with the same
                    // PendingIntent replaces the earlier alarm instead of adding one.
                    alarmManager.SetInexactRepeating(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + (long)startAlertTime.TotalMilliseconds, (long)nextAlertTime.TotalMilliseconds, pendingIntent);
                    setted = true;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Personalstock - Alarmservice error: " + e.ToString());
                }
            }

            if (setted)
            {
                isActive = true;
            }

        }

        public void Next()
        {
            if (!vStock.Common.Global.ImpostazioniApp.CalcoloPtfBackground)
            {
                return;
            }

            var intent = new Intent(Application.Context, typeof(AlarmBroadcaster));

            if (pendingIntent == null)
                pendingIntent = PendingIntent.GetBroadcast(Application.Context, 1253, intent, PendingIntentFlags.UpdateCurrent);

            if (alarmManager == null)
                alarmManager = (AlarmManager)Application.Context.ApplicationContext.GetSystemService(Context.AlarmService);


            long start = SystemClock.ElapsedRealtime() + (long)nextAlertTime.TotalMilliseconds;

            isActive = true;

        }

        public void Stop()
        {
            // Start's pending intent, made again, cancels the alarm another instance set.
            if (pendingIntent == null)
                pendingIntent = PendingIntent.GetBroadcast(Application.Context, 1253, new Intent(Application.Context, typeof(AlarmBroadcaster)), PendingIntentFlags.UpdateCurrent);
            if (alarmManager == null)
                alarmManager = (AlarmManager)Application.Context.ApplicationContext.GetSystemService(Context.AlarmService);
            alarmManager.Cancel(pendingIntent);

            isActive = false;
        }

        public async Task EseguiBackground()
        {
            AlarmBroadcasterTask alarmBroadcasterTask = new AlarmBroadcasterTask();
            // Runs every job type right away in the application context, passing null as the
            // second argument.
            await alarmBroadcasterTask.EseguiBackground(Application.Context.ApplicationContext, null, AlarmBroadcasterTask.TipoBackugroundJob.All);
        }

        public bool IsActive { get => isActive; }
    }
}
