/*
 * Declares the notification service as a GCM listener service that also implements the shared
 * notification interface, and holds a field for the main activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Gms.Gcm;
using vStock.Common.Services;
using static Android.Support.V4.App.NotificationCompat;

namespace vStock.Droid.Services
{
    using Android.Util;
    using Java.Security;

    public class NotificationService : GcmListenerService, INotificationService
    {
        MainActivity androidContext;

        public void CreateNotification(string header, string message)
        {
        }
    }
}
