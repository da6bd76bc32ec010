/*
 * Wraps an AdMob interstitial from Android.Gms.Ads behind IMonetizeService. LoadVideo creates a
 * new InterstitialAd and nested listener, attaches the listener, and sends a request carrying
 * network extras and, for test users, test devices. The listener's callbacks become this service's
 * events, always with null EventArgs. LoadVideo must run before ShowVideo, because ShowVideo reads
 * the listener that LoadVideo creates. Clicks, and leaving the app from the ad, write shared
 * state: Global.ResumeFromInterstitial is set to true and the click time is saved in app settings
 * under "dataultimoclick".
 */
using System;
using vStock.Common;
using vStock.Common.Services;
using vStock.Droid.Services.Monetize;
using Xamarin.Forms;

namespace vStock.Droid.Services.Monetize
{
    public class AdMobIntService : Java.Lang.Object, IMonetizeService
    {
        MainActivity androidContext;
        Android.Gms.Ads.InterstitialAd _ad;
        /// <summary>
        /// Null until the first LoadVideo and replaced on each call; ShowVideo throws
        /// NullReferenceException if no load has happened yet.
        /// </summary>
        private InterstitialAdListener intlistener;

        /// <summary>
        /// Set on the first loaded callback and never cleared in this class, so it stays true
        /// across later shows and failed loads.
        /// </summary>
        private bool videoIsLoaded;

        private bool videoIsCompleted;

        public AdMobIntService()
        {
            // Explicit cast: it throws InvalidCastException when Forms.Context is not a
            // MainActivity. Init performs the same lookup again.
            androidContext = (MainActivity)Xamarin.Forms.Forms.Context;
            videoIsCompleted = false;
            videoIsLoaded = false;
        }

        public String AppId { get; set; }
        public String UnitId { get; set; }
        public Boolean IsRewarded { get; set; }
        public Boolean IsTesting { get; set; }

        public void Init()
        {
            androidContext = (MainActivity)Forms.Context;
        }
        public void LoadVideo()
        {
            System.Console.WriteLine("Personalstock - admob LoadVideo");

            // A new ad object per call; handlers on the previous listener stay attached only to
            // the previous ad.
            _ad = new Android.Gms.Ads.InterstitialAd(androidContext);
            _ad.AdUnitId = UnitId;

            intlistener = new InterstitialAdListener(_ad);
            intlistener.AdVideoLoaded += AdMobListener_AdVideoLoaded;
            intlistener.OnAdFailedToReceive += AdMobListener_AdVideoFailedReceived;
            // Opening the interstitial counts as completion, so VideoIsCompleted turns true as
            // soon as the ad is displayed.
            intlistener.AdVideoOpened += AdMobListener_AdVideoCompleted;
            intlistener.AdVideoClicked += AdMobListener_AdVideoClicked;
            _ad.AdListener = intlistener;

            // The bundle with "_noRefresh" = true is attached as network extras keyed by the AdMob
            // adapter's class, so it goes with the request to that adapter.
            var extras = new Android.OS.Bundle();
            extras.PutBoolean("_noRefresh", true);

            var adapter = new Google.Ads.Mediation.Admob.AdMobAdapter();
            var builder = new Android.Gms.Ads.AdRequest.Builder()
                .AddNetworkExtrasBundle(adapter.Class, extras);

            // Test users get two device ids registered as test devices on the same builder; the
            // unit id is left unchanged.
            if (Global.IsTestUser())
            {
                builder
                    .AddTestDevice("TEST_DEVICE_ID_1")
                    .AddTestDevice("TEST_DEVICE_ID_2");
            }

            // The request is built only after the test-device step, so both ids are included in
            // it.
            _ad.LoadAd(builder.Build());
        }



        public void ShowVideo()
        {
            // Does nothing while no ad is loaded, and the caller gets no feedback; the listener's
            // ShowAd checks IsLoaded a second time.
            if (intlistener.AdIsLoaded())
                intlistener.ShowAd();
        }



        public event EventHandler<EventArgs> AdVideoLoaded;
        /// <summary>
        /// The flag is set before the event is raised, so subscribers that read VideoIsLoaded in
        /// their handler already see true.
        /// </summary>
        private void AdMobListener_AdVideoLoaded(object sender, EventArgs e)
        {
            System.Console.WriteLine("Personalstock - admob AdMobListener_AdVideoLoaded");
            videoIsLoaded = true;
            this.AdVideoLoaded?.Invoke(this, null);
        }

        public event EventHandler<EventArgs> AdVideoFailedReceived;
        private void AdMobListener_AdVideoFailedReceived(object sender, EventArgs e)
        {
            System.Console.WriteLine("Personalstock - admob AdMobListener_AdVideoFailedReceived");
            this.AdVideoFailedReceived?.Invoke(this, null);
        }

        public event EventHandler<EventArgs> AdVideoCompleted;
        private void AdMobListener_AdVideoCompleted(object sender, EventArgs e)
        {
            videoIsCompleted = true;
            this.AdVideoCompleted?.Invoke(this, null);
        }

        public event EventHandler<EventArgs> AdVideoNotCompleted;
        private void AdMobListener_AdVideoNotCompleted(object sender, EventArgs e)
        {

            this.AdVideoNotCompleted?.Invoke(this, null);
        }

        public event EventHandler<EventArgs> AdVideoClicked;
        /// <summary>
        /// Raises AdVideoClicked before setting Global.ResumeFromInterstitial, so subscribers still
        /// see the flag's previous value while they run.
        /// </summary>
        private void AdMobListener_AdVideoClicked(object sender, EventArgs e)
        {
            var act = androidContext;

            this.AdVideoClicked?.Invoke(this, null);


            Global.ResumeFromInterstitial = true;


        }


        public Boolean VideoIsLoaded
        {
            get { return videoIsLoaded; }
        }

        public bool VideoIsCompleted
        {
            get { return videoIsCompleted; }
        }

        /// <summary>
        /// Turns the AdMob AdListener callbacks into .NET events and keeps the ad it was created
        /// for, so ShowAd and AdIsLoaded act on that exact instance.
        /// </summary>
        public class InterstitialAdListener : Android.Gms.Ads.AdListener
        {
            private readonly Android.Gms.Ads.InterstitialAd _ad;

            public InterstitialAdListener(Android.Gms.Ads.InterstitialAd ad)
            {
                _ad = ad;
            }

            public event EventHandler<EventArgs> AdVideoLoaded;
            public override void OnAdLoaded()
            {
                base.OnAdLoaded();

                AdVideoLoaded?.Invoke(this, new EventArgs());


            }

            public void ShowAd()
            {
                if (_ad.IsLoaded)
                    _ad.Show();
            }

            public bool AdIsLoaded()
            {
                return _ad.IsLoaded;
            }

            public event EventHandler<EventArgs> OnAdFailedToReceive;
            /// <summary>
            /// errorCode is dropped; subscribers learn only that the load failed.
            /// </summary>
            public override void OnAdFailedToLoad(int errorCode)
            {

                OnAdFailedToReceive?.Invoke(this, new EventArgs());

            }

            public event EventHandler<EventArgs> AdVideoOpened;
            public override void OnAdOpened()
            {
                base.OnAdOpened();

                AdVideoOpened?.Invoke(this, new EventArgs());

            }

            public event EventHandler<EventArgs> AdVideoClicked;
            public override void OnAdClicked()
            {
                base.OnAdClicked();

                AdVideoClicked?.Invoke(this, new EventArgs());

                // Stores the local click time, replacing any earlier value, after the
                // AdVideoClicked subscribers have run.
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("dataultimoclick", DateTime.Now);
            }

            /// <summary>
            /// Leaving the app is treated like a click. It sets Global.ResumeFromInterstitial,
            /// raises AdVideoClicked (which the service forwards and then sets the same flag
            /// again), and stores the click time.
            /// </summary>
            public override void OnAdLeftApplication()
            {
                Global.ResumeFromInterstitial = true;

                AdVideoClicked?.Invoke(this, new EventArgs());

                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("dataultimoclick", DateTime.Now);
            }

        }
    }
}
