/*
 * Feeds push messages to the phone and checks what the app does with them, and checks what the
 * start sends to OneSignal. Each message has an alert and a custom field holding JSON escaped as a
 * string; a "news" key in it runs the news check, a "u" key makes a notification whose intent
 * carries the link. Posted notifications are read from NotificationManager.Posted and opened by
 * their number.
 */
using Android.App;
using Com.OneSignal;
using Plugin.Settings;
using vStock.Common;
using vStock.Droid;
using Xunit;

namespace vStock.Tests
{
    /// <summary>Firebase messages through the phone (a news push runs the news check, any other posts a notification) and OneSignal's set-up at start.</summary>
    public class PushTests
    {
        [Fact]
        public void ANewsPushRunsTheNewsCheckAtOnceAndItsNotificationOpensTheNewsPage()
        {
            var phone = BackgroundTests.Avvia();
            // The news check posts a notification only while new-news notifications are on.
            Global.ImpostazioniApp.NotificaNuoveNotizie = true;
            phone.Run("push {\"alert\":\"News\",\"custom\":\"{\\\"a\\\":{\\\"news\\\":\\\"news:S\\\"}}\"}");
            // One notification, starting with the count of new news.
            Assert.Matches(@"^1\. \d+ news - ", phone.Run("notifications"));
            Assert.Contains("== News", phone.Run("open-notification 1"));
        }

        [Fact]
        public void AnotherPushPostsANotificationWhoseIntentCarriesItsData()
        {
            var phone = BackgroundTests.Avvia();
            // Without its custom data a message is ignored.
            phone.Run("push {\"alert\":\"Read this\"}");
            Assert.Empty(NotificationManager.Posted);

            phone.Run("push {\"alert\":\"Read this\",\"custom\":\"{\\\"u\\\":\\\"https://finance.yahoo.com/news/borse\\\"}\"}");
            var (id, notifica) = Assert.Single(NotificationManager.Posted);
            var intent = notifica.ContentIntent.Intent;
            // Id 1100 on the base channel with the alert as its text; the intent opens
            // MainActivity with "openurl" in maininfo and the link in secondinfo.
            Assert.Equal((1100, "com.personalstock.channelbase", "Read this", typeof(MainActivity), "openurl", "https://finance.yahoo.com/news/borse"),
                (id, notifica.ChannelId, notifica.ContentText, intent.ComponentType, intent.Extras.GetString("maininfo"), intent.Extras.GetString("secondinfo")));
            // The start has no case for "openurl": the app opens as on a plain start.
            phone.Run("open-notification 1");
            // Opening it stores the first extra as the start parameter in the settings.
            Assert.Equal("openurl", CrossSettings.Current.GetValueOrDefault("StartFirstParameter", ""));
            Assert.StartsWith("== Indices", phone.Run("screen"));
        }

        [Fact]
        public void TheStartSendsTheIdsToOneSignalOnlyWhenTheSettingsNameIt()
        {
            // Cleared so only the tags sent by this start are seen.
            OneSignal.Current.Tags.Clear();
            TestData.Phone();
            Assert.Equal(("YOUR_ONESIGNAL_APP_ID", Global.InfoDevice.InstallationId, Global.InfoDevice.DeviceId),
                (OneSignal.Current.AppId, OneSignal.Current.Tags["installationid"], OneSignal.Current.Tags["deviceid"]));

            OneSignal.Current.Tags.Clear();
            // With the push service named fcm, InizializzaPush sends no tags to OneSignal.
            Global.GlobalSettings.PushNotificationSettingsList.Service = "fcm";
            Global.CloudService.InizializzaPush();
            Assert.Empty(OneSignal.Current.Tags);
        }
    }
}
