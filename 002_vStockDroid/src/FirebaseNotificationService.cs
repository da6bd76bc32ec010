/*
 * Receives FCM data messages and passes their alert and custom values to PushNotificationService,
 * tagged with notification type fcm.
 */
using System;
using Android.App;
using Firebase.Messaging;

namespace vStock.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        const string TAG = "FirebaseNotificationService";

        public override void OnMessageReceived(RemoteMessage message)
        {
            Console.WriteLine("PassioneCalcio - OnMessageReceived");
            string alert = "";
            string custom = "";
            try
            {
                // A lookup that throws is swallowed, leaving the empty default, and the blank
                // check below then drops the message; both values must be present and non-blank.
                alert = message.Data["alert"];
                custom = message.Data["custom"];
            }
            catch
            {
            }

            if (string.IsNullOrWhiteSpace(alert) || string.IsNullOrWhiteSpace(custom))
            {
                return;
            }

            var pushNotificationService = new PushNotificationService();
            pushNotificationService.NotificationType = "fcm";
            pushNotificationService.ElaboraNotifica(this, alert, custom);
        }
    }
}
