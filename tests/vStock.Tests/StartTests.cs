/*
 * Starts the app on the phone and checks the first-run tour, the menu entries, the theme kept in
 * the settings, the run count in the Parse PS_Users table and the double-back exit.
 * TestData.Phone() gives a new user's empty data folder, so the tour shows; Phone(newUser: false)
 * relaunches on the same folder, where it does not.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Parse;
using Plugin.Settings;
using vStock.Common;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The start through the phone: the welcome tour, the menu, the theme and the back key.</summary>
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsTheTourAndTheMenuReachesEveryFunction()
        {
            var phone = TestData.Phone();
            Assert.Contains("Welcome to vStock", phone.Run("screen"));
            // btnAvanti moves on to the theme page.
            Assert.Contains("Choose the theme.", phone.Run("tap btnAvanti"));
            var menu = phone.Run("menu");
            foreach (var entry in new[] { "Indices", "Watch list", "Portfolio", "Virtual portfolios", "Performance", "Best and worst",
                "Currencies", "BTP-Bund spread", "News", "Settings", "User", "Backup and restore", "About" })
                Assert.Contains("menu: [" + entry + "]", menu);
            // A relaunch on the same data skips the tour.
            Assert.DoesNotContain("Welcome to vStock", TestData.Phone(newUser: false).Run("screen"));
        }

        [Fact]
        public void TheTourMovesOnAPageAtATimeAndSkipEndsItKeepingTheChoices()
        {
            var phone = TestData.Phone();
            phone.Run("tap btnAvanti");
            phone.Run("tap btnTemaScuro");
            // The dark theme replaces the single merged resource dictionary.
            Assert.IsType<Themes.DarkTheme>(App.Instance.Resources.MergedDictionaries.Single());
            var page3 = phone.Run("tap btnAvanti");
            Assert.Contains("Choose the notifications", page3);
            // The last page has no Skip; its btnAvanti ends the tour.
            Assert.DoesNotContain("[Skip]", page3);
            // The switch's shown state is read from the screen and compared with the saved
            // setting, whose default here is its opposite, so a setting left unsaved fails.
            var notifiche = page3.Contains("Notify new news\n[on]");
            Assert.Contains("== Indices", phone.Run("tap btnAvanti"));
            Assert.Equal("temascuro", CrossSettings.Current.GetValueOrDefault("tema", ""));
            Assert.Equal(notifiche, CrossSettings.Current.GetValueOrDefault("NotificaNuoveNotizie", !notifiche));   // saved as shown

            phone = TestData.Phone();
            Assert.Contains("== Indices", phone.Run("tap btnSalta"));
            // Skip keeps the light theme, saved as temachiaro, and a relaunch applies it.
            Assert.Equal("temachiaro", CrossSettings.Current.GetValueOrDefault("tema", ""));
            TestData.Phone(newUser: false);
            Assert.IsType<Themes.LightTheme>(App.Instance.Resources.MergedDictionaries.Single());
        }

        [Fact]
        public async Task EachStartCountsOnFromTheDevicesStoredRecord()
        {
            TestData.Phone();
            TestData.Phone(newUser: false);
            // Each start adds one to the device's numesecuzioni, so two starts give 2.
            var device = await ParseObject.GetQuery("PS_Users").WhereEqualTo("deviceid", Global.InfoDevice.DeviceId).FindAsync();
            Assert.Equal((2, "droid"), (device.Single().Get<int>("numesecuzioni"), device.Single().Get<string>("os")));
        }

        [Fact]
        public void BackTwiceWithinFiveSecondsClosesTheApp()
        {
            var phone = TestData.Phone();
            Assert.Contains("toast: Press back again to exit", phone.Run("back"));
            // Past five seconds the first press no longer counts, so the toast shows again and
            // only the press after it closes the app.
            Thread.Sleep(5100);
            Assert.Contains("toast: Press back again to exit", phone.Run("back"));
            Assert.Contains("(the app is closed)", phone.Run("back"));
            Assert.True(Android.Phone.AppClosed);
        }
    }
}
