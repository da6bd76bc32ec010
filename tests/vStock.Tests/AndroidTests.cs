using System;
using Android.Gms.Common;
using Plugin.Settings;
using vStock.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The Android head's ad banners, as the running app shows them.</summary>
    public class AndroidTests
    {
        [Theory]
        [InlineData(true, "AdView")]
        [InlineData(false, "BannerView")]
        public void TheBannerIsGooglesWithPlayServicesAndHuaweisWithout(bool playServices, string adView)
        {
            GoogleApiAvailability.PlayServicesInstalled = playServices;
            try
            {
                Assert.Contains("(ad banner placeholder, " + adView + ")", CambiTests.ApriCambi(TestData.Phone()));
            }
            finally
            {
                GoogleApiAvailability.PlayServicesInstalled = true;
            }
        }

        [Fact]
        public void AClickOnTheBannerIsRecordedAndHidesTheBannersForTheDay()
        {
            var phone = TestData.Phone();
            CambiTests.ApriCambi(phone);
            Assert.False(Global.HideBannerForToday);
            Assert.Contains("(ad clicked", phone.Run("tap ad banner"));
            Assert.Equal(DateTime.Today, CrossSettings.Current.GetValueOrDefault("dataultimoclick", DateTime.MinValue).Date);
            Assert.True(Global.HideBannerForToday);
            phone.Run("menu");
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
                Assert.False(((ContentPage)HeadlessPlatform.CurrentPage).FindByName<View>("relBanner").IsVisible);
            }
            finally
            {
                Global.ShowBanner = true;
            }
        }
    }
}
