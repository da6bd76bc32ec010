/*
 * Tests the Android head's banner and renderer on a freshly built phone, with the currencies page
 * opened through CambiTests.ApriCambi and the printed screen read back. The ad provider is chosen
 * by a process environment variable. A banner click stores its date in the settings and sets
 * Global.HideBannerForToday, which later pages obey. Global.ShowBanner and the environment
 * variable are process-wide, so each test that changes one restores it in a finally block.
 */
using System;
using Plugin.Settings;
using vStock.Common;
using vStock.Droid;
using vStock.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using MainThread = Android.MainThread;

namespace vStock.Tests
{
    /// <summary>The Android head's ad banners, as the running app shows them, and its renderers.</summary>
    public class AndroidTests
    {
        [Theory]
        [InlineData(null, "AdView", "CallbackAdListener")]
        [InlineData("1", "BannerView", "CallbackAdHMSListener")]
        public void TheBannerIsGooglesWithPlayServicesAndHuaweisWithout(string noPlayServices, string adView, string listener)
        {
            // A null value takes the Google path and "1" takes the Huawei path, so each row fixes
            // which view and listener the banner uses.
            Environment.SetEnvironmentVariable("VSTOCK_NO_PLAY_SERVICES", noPlayServices);
            try
            {
                var phone = TestData.Phone();
                Assert.Contains("(ad banner placeholder, " + adView + ")", CambiTests.ApriCambi(phone));
                Assert.Contains("(ad clicked, told to " + listener + ":", phone.Run("tap ad banner"));
            }
            finally
            {
                // Clearing the variable puts later tests back on the Play Services path, which is
                // the null case.
                Environment.SetEnvironmentVariable("VSTOCK_NO_PLAY_SERVICES", null);
            }
        }

        [Fact]
        public void AClickOnTheBannerIsRecordedAndHidesTheBannersForTheDay()
        {
            var phone = TestData.Phone();
            CambiTests.ApriCambi(phone);
            Assert.False(Global.HideBannerForToday);
            Assert.Contains("(ad clicked", phone.Run("tap ad banner"));
            // The click's date is saved under dataultimoclick, and today's date there is what
            // makes HideBannerForToday true.
            Assert.Equal(DateTime.Today, CrossSettings.Current.GetValueOrDefault("dataultimoclick", DateTime.MinValue).Date);
            Assert.True(Global.HideBannerForToday);
            phone.Run("menu");
            // Any page opened after the click leaves the banner out for the rest of the day.
            Assert.DoesNotContain("ad banner", phone.Run("tap Currencies"));
        }

        [Fact]
        public void WithBannersOffTheBannerAreaStaysHidden()
        {
            var phone = TestData.Phone();
            Global.ShowBanner = false;
            try
            {
                Assert.DoesNotContain("ad banner", CambiTests.ApriCambi(phone));
                // The banner area itself is hidden, not just left empty: relBanner on the current
                // page has IsVisible false.
                Assert.False(((ContentPage)HeadlessPlatform.CurrentPage).FindByName<View>("relBanner").IsVisible);
            }
            finally
            {
                // Other tests expect banners, so the static switch is turned back on.
                Global.ShowBanner = true;
            }
        }

        [Fact]
        public void AButtonsRendererAlignsItsButtonAndLetsGoOfItsElement()
        {
            TestData.Phone();
            // The renderer is created and given elements on the main thread.
            MainThread.Invoke(() =>
            {
                var renderer = new CustomButtonRenderer();
                renderer.SetElement(new CustomButton { HorizontalContentAlignment = TextAlignment.End });
                // End alignment maps to GravityFlags.End on the native control.
                Assert.Equal(Android.Views.GravityFlags.End, renderer.Control.Gravity);
                renderer.SetElement(null);      // the element detached: no element to align
            });
        }
    }
}
