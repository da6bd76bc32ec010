using System;
using System.Collections.Generic;
using System.Threading;
using Plugin.Settings;
using vStock.Common;
using vStock.Droid.Services.Monetize;
using vStock.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace vStock.Tests
{
    /// <summary>The Android head's ads, renderers and services, as the running app uses them.</summary>
    public class AndroidTests
    {
        static string ApriCambi(PhoneDevice.Handset phone)
        {
            phone.Run("tap btnSalta");
            phone.Run("menu");
            return phone.Run("tap Currencies");
        }

        [Theory]
        [InlineData(null, "AdView", "CallbackAdListener")]
        [InlineData("1", "BannerView", "CallbackAdHMSListener")]
        public void TheBannerIsGooglesWithPlayServicesAndHuaweisWithout(string noPlayServices, string adView, string listener)
        {
            Environment.SetEnvironmentVariable("VSTOCK_NO_PLAY_SERVICES", noPlayServices);
            try
            {
                var phone = TestData.Phone();
                Assert.Contains("(ad banner placeholder, " + adView + ")", ApriCambi(phone));
                Assert.Contains("(ad clicked, told to " + listener + ":", phone.Run("tap ad banner"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("VSTOCK_NO_PLAY_SERVICES", null);
            }
        }

        [Fact]
        public void AClickOnTheBannerIsRecordedAndHidesTheBannersForTheDay()
        {
            var phone = TestData.Phone();
            ApriCambi(phone);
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
                Assert.DoesNotContain("ad banner", ApriCambi(phone));
                Assert.False(((ContentPage)HeadlessPlatform.CurrentPage).FindByName<View>("relBanner").IsVisible);
            }
            finally
            {
                Global.ShowBanner = true;
            }
        }

        [Theory]
        [InlineData(null, typeof(AdMobIntService))]
        [InlineData("1", typeof(AdHMSIntService))]
        public void TheInterstitialShowsOnceLoadedAndReportsClosed(string noPlayServices, Type service)
        {
            Environment.SetEnvironmentVariable("VSTOCK_NO_PLAY_SERVICES", noPlayServices);
            try
            {
                var phone = TestData.Phone();
                var ad = Global.CreateService.AdMobIntService();
                Assert.IsType(service, ad);
                var events = new List<string>();
                ad.AdVideoLoaded += (s, e) => events.Add("loaded");
                ad.AdVideoCompleted += (s, e) => events.Add("completed");
                ad.UnitId = Global.AdMobSpace;
                ad.Init();
                ad.LoadVideo();
                Assert.True(ad.VideoIsLoaded);
                ad.ShowVideo();
                Assert.Equal(new[] { "loaded", "completed" }, events);
                Assert.True(ad.VideoIsCompleted);
                Assert.Contains("(interstitial ad shown)", phone.Run("screen"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("VSTOCK_NO_PLAY_SERVICES", null);
            }
        }

        [Fact]
        public void TheRenderersAlignTheButtonDrawTheFrameGradientAndLetTheWebPageZoom()
        {
            var phone = TestData.Phone();
            var image = new Image { Source = "icon.png" };
            Android.MainThread.Invoke(() => Application.Current.MainPage.Navigation.PushModalAsync(new ContentPage
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        new CustomButton { Text = "Ok", HorizontalContentAlignment = TextAlignment.End },
                        new ExtendedFrame { BackgroundColor = Color.Red, BorderColor = Color.Blue, CornerRadius = 5 },
                        new WebViewer { Source = "https://example.com/" },
                        image,
                    }
                }
            }));
            var screen = phone.Run("screen");
            Assert.Contains("[Ok] (gravity End)", screen);
            Assert.Contains("(gradient #FFFF0000 to #FF0000FF, radius 10)", screen);
            Assert.Contains("(web page https://example.com/) (zoomable)", screen);
            var control = ((ImageRenderer)HeadlessPlatform.GetRenderer(image)).Control;
            Assert.Equal((Android.Widget.ImageView.ScaleType.CenterCrop, true), (control.Scale, control.Bitmap != null));
        }

        [Fact]
        public void TheTimerTicksAfterTheDelayThenEveryWaitUntilStopped()
        {
            TestData.Phone();
            var timer = Global.CreateService.TimerService("aggiorna");
            int ticks = 0;
            timer.Tick += (s, e) => Interlocked.Increment(ref ticks);
            timer.Start(50, 50);
            Assert.True(SpinWait.SpinUntil(() => ticks >= 3, 5000));
            timer.Stop();
            Thread.Sleep(200);
            int fermo = ticks;
            Thread.Sleep(200);
            Assert.Equal(fermo, ticks);
        }
    }
}
