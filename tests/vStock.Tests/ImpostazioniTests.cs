/*
 * Opens the settings page on a new user's phone, skipping the tour, and checks that each setting
 * takes effect at once and is still there after a restart with newUser: false. The user name and
 * the sign-in are checked against the PS_Users class in the Parse store. The background switch is
 * checked against the pending alarms of the simulated AlarmManager.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Parse;
using Plugin.Settings;
using vStock.Common;
using vStock.Droid;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The settings page through the phone: theme, user name, sign-in and the background alarm.</summary>
    public class ImpostazioniTests
    {
        static PhoneDevice.Handset Impostazioni()
        {
            var phone = TestData.Phone();
            phone.Run("tap btnSalta");
            phone.Run("menu");
            phone.Run("tap Settings");
            return phone;
        }

        [Fact]
        public void ATemaIsAppliedAtOnceAndKept()
        {
            Assert.Contains("Grey", Impostazioni().Run("tap btnTemaGrigio"));
            // The theme is applied as the single merged resource dictionary.
            Assert.IsType<Themes.GrayTheme>(App.Instance.Resources.MergedDictionaries.Single());
            TestData.Phone(newUser: false);
            Assert.IsType<Themes.GrayTheme>(App.Instance.Resources.MergedDictionaries.Single());
            Assert.True(App.ImpostazioniViewModel.TemaGrigio.IsChecked);
            Assert.False(App.ImpostazioniViewModel.TemaChiaro.IsChecked);
        }

        [Fact]
        public async Task AUserNameTakenInTheCloudIsRefusedAndAFreeOneSaved()
        {
            var phone = Impostazioni();
            var ospite = Global.ImpostazioniApp.UserName;
            // Seeds a name that is already taken; the stored form is lower case, so typing
            // "Paperino" clashes with it.
            var altro = new ParseObject("PS_Users");
            altro["username_lc"] = "paperino";
            await altro.SaveAsync();

            var refused = phone.Run("type txtUserName Paperino");
            Assert.Contains("dialog: vStock - This user name is already taken.", refused);
            // After the refusal, the field goes back to the guest name, which also stays in the
            // stored settings.
            Assert.Contains("<" + ospite + ">", refused);
            Assert.Equal(ospite, CrossSettings.Current.GetValueOrDefault("username", ""));

            phone.Run("answer ok");
            phone.Run("type txtUserName Topolino");
            Assert.Equal("Topolino", CrossSettings.Current.GetValueOrDefault("username", ""));
            // A free name is saved as typed in the local settings and in lower case in the cloud,
            // in exactly one row.
            Assert.Single(await ParseObject.GetQuery("PS_Users").WhereEqualTo("username_lc", "topolino").FindAsync());
        }

        [Fact]
        public async Task SignInGivesTheAccountsUserAndSavesTheDevice()
        {
            var phone = Impostazioni();
            phone.Run("menu");
            // Signing in replaces the guest with the account's id and mail address, and records
            // the device in PS_Users under that id.
            Assert.Contains("<mario.rossi@example.com>", phone.Run("tap User"));
            Assert.Equal(("104857361290475810362", "mario.rossi@example.com"), (Global.ImpostazioniApp.UserId, Global.ImpostazioniApp.UserName));
            var device = await ParseObject.GetQuery("PS_Users").WhereEqualTo("userid", "104857361290475810362").FindAsync();
            Assert.Equal("mario.rossi@example.com", device.Single().Get<string>("username"));
            Assert.DoesNotContain("(browser", phone.Run("tap btnAccedi"));     // signed in: not offered again

            // The user id survives a restart.
            TestData.Phone(newUser: false);
            Assert.Equal("104857361290475810362", Global.ImpostazioniApp.UserId);
        }

        [Fact]
        public void TheBackgroundCalculationSwitchStartsAndCancelsTheAlarm()
        {
            var alarms = ((AlarmManager)Application.Context.GetSystemService(Context.AlarmService)).Pending;
            // The list is cleared first so that only alarms set during this test are counted.
            alarms.Clear();
            var phone = Impostazioni();                 // the tour's end starts it
            Assert.Single(alarms, a => a.Intent.ComponentType == typeof(AlarmBroadcaster));
            // Switching off cancels the alarm and stores the switch as false; switching on again
            // schedules exactly one alarm.
            phone.Run("tap swCalcolo");
            Assert.Empty(alarms);
            Assert.False(CrossSettings.Current.GetValueOrDefault("CalcoloPtfBackground", true));
            phone.Run("tap swCalcolo");
            Assert.Single(alarms, a => a.Intent.ComponentType == typeof(AlarmBroadcaster));
        }
    }
}
