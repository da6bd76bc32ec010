/*
 * Turns an incoming push payload into either a direct news refresh or a status-bar notification.
 * ElaboraNotifica decides an event type from the JSON custom data. News payloads run
 * AlarmBroadcaster.OnReceive in-process and show nothing. All others go to SendNotification, which
 * posts a notification that reopens MainActivity with the event type and its parameter as extras.
 * The fields carry state from ElaboraNotifica to SendNotification, and FirebaseNotificationService
 * creates a new instance for each message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Newtonsoft.Json.Linq;

namespace vStock.Droid
{
    public class PushNotificationService
    {
        Bitmap bigImageBitmap;
        string message = "";
        string eventType = "matchtime";
        string parameterEventType = "";
        string url = "";
        string twoLetterLanguage = "it";

        public string NotificationType { get; set; }

        public async void ElaboraNotifica(Context context, string message, string customData)
        {
            twoLetterLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower() == "it" ? "it" : "en";
            this.message = message;
            string notificaNotizie = "S";

            // An empty, t or test message swaps in a fixed payload whose a section holds a news
            // value, so those messages take the news path below.
            if (message == "" || message == "t" || message == "test")
            {
                customData = "{\"a\": {\"news\": \"news:S\"}}";
            }

            if (customData != null && customData != "")
            {
                JObject data = JObject.Parse(customData);
                if (data.ContainsKey("a"))
                {
                    // Each property in the a object is checked: the first value under it is taken
                    // as text, and any that contains news sets eventType to news. With the test
                    // payload above the value is news:S, so the type becomes news.
                    foreach (JToken token in data["a"])
                    {
                        string value = ((IEnumerable<JToken>)token).Values().ElementAt(0).ToString();
                        if (value.Contains("news"))
                        {
                            eventType = "news";
                        }
                    }
                }

                // Checked after the a section, so a payload with both a news value and a u key
                // ends up as openurl, with url taken from u.
                if (data.ContainsKey("u"))
                {
                    eventType = "openurl";
                    url = data["u"].ToString();
                }
            }

            // notificaNotizie is fixed to S above, so a news event always runs
            // AlarmBroadcaster.OnReceive directly with the application context and an intent for
            // MainActivity. It then returns without posting a notification.
            if (eventType == "news")
            {
                if (notificaNotizie.ToLower() == "s")
                {
                    Context appContext = Application.Context;
                    var intent = new Intent(context, typeof(MainActivity));
                    var alarmBroadcaster = new AlarmBroadcaster();
                    alarmBroadcaster.OnReceive(appContext, intent);
                }
                return;
            }

            // Any other type, including the default matchtime, reaches the notification path.
            SendNotification(context);
        }

        async void SendNotification(Context context)
        {
            var intent = new Intent(context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("maininfo", eventType);
            // For openurl the second extra carries the URL; for any other type it carries
            // parameterEventType.
            intent.PutExtra("secondinfo", eventType == "openurl" ? url : parameterEventType);
            // Request code 0 with OneShot and UpdateCurrent: each new notification's intent
            // replaces the previous one's extras.
            var pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

            var bigPictureStyle = new Notification.BigPictureStyle();
            bigPictureStyle.BigPicture(bigImageBitmap);
            bigPictureStyle.SetSummaryText(message);

            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            string channelId = "com.personalstock.channelbase";
            Notification.Builder notificationBuilder;

            // On Android 8.0 and later the channel is created on every call before building, and
            // the builder is given its id.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                string channelName = "Personal stock passion notification";
                NotificationImportance importance = NotificationImportance.Default;
                var channel = new NotificationChannel(channelId, channelName, importance);
                channel.EnableVibration(true);
                channel.LockscreenVisibility = NotificationVisibility.Public;
                channel.SetShowBadge(true);
                channel.EnableLights(true);
                notificationManager.CreateNotificationChannel(channel);

                notificationBuilder = new Notification.Builder(context)
                    .SetSmallIcon(Resource.Drawable.NotificationIcon)
                    .SetContentTitle("Personal stock")
                    .SetContentText(message)
                    .SetAutoCancel(true)
                    .SetOnlyAlertOnce(false)
                    .SetContentIntent(pendingIntent)
                    .SetStyle(bigPictureStyle)
                    .SetChannelId(channelId);
            }
            else
            {
                notificationBuilder = new Notification.Builder(context)
                    .SetSmallIcon(Resource.Drawable.NotificationIcon)
                    .SetContentTitle("Personal stock")
                    .SetContentText(message)
                    .SetAutoCancel(true)
                    .SetOnlyAlertOnce(false)
                    .SetContentIntent(pendingIntent)
                    .SetStyle(bigPictureStyle);
            }

            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                notificationBuilder.SetSmallIcon(Resource.Drawable.NotificationIcon);
            }
            else
            {
                notificationBuilder.SetSmallIcon(Resource.Drawable.NotificationIcon);
            }

            // A fixed id means each new push notification replaces the one still shown instead of
            // adding another. A failure to post is swallowed.
            int notificationId = 1100;
            try
            {
                notificationManager.Notify(notificationId, notificationBuilder.Build());
            }
            catch (Exception)
            {
            }
        }
    }
}
