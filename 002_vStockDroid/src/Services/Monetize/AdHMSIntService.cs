/*
 * Wraps a Huawei HMS interstitial ad behind IMonetizeService. LoadVideo builds a fresh
 * InterstitialAd with a nested listener, and the listener's SDK callbacks are forwarded as this
 * service's events, always with null EventArgs. LoadVideo must run before ShowVideo, because the
 * listener that ShowVideo queries only exists after a load. Two flags record progress:
 * videoIsLoaded turns true on the loaded callback and videoIsCompleted on the opened callback, and
 * neither is reset afterwards. A click also stores the current time in app settings under
 * "dataultimoclick".
 */
using System;
using Com.Huawei.Hms.Ads;
using vStock.Common;
using vStock.Common.Services;
using Xamarin.Forms;

namespace vStock.Droid.Services.Monetize
{
    public class AdHMSIntService : Java.Lang.Object, IMonetizeService
    {
        MainActivity androidContext;
        Com.Huawei.Hms.Ads.InterstitialAd _ad;
        /// <summary>
        /// Recreated on every LoadVideo and null before the first one; ShowVideo dereferences it,
        /// so calling ShowVideo first throws NullReferenceException.
        /// </summary>
        private InterstitialAdListener intlistener;

        /// <summary>
        /// Set when the SDK reports a load and never cleared in this class, so after one successful
        /// load VideoIsLoaded stays true even after the ad is shown or a later load fails.
        /// </summary>
        private bool videoIsLoaded;

        private bool videoIsCompleted;

        public AdHMSIntService()
        {
            // Explicit cast: it throws InvalidCastException when Forms.Context is some other kind
            // of Context. Init repeats the same lookup to refresh the reference.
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


            // Each call replaces the previous ad and listener; the old listener keeps its handlers
            // but is no longer attached to _ad, so its callbacks stop mattering.
            _ad = new Com.Huawei.Hms.Ads.InterstitialAd(androidContext);
            _ad.AdId = UnitId;

            intlistener = new InterstitialAdListener(_ad);
            intlistener.AdVideoLoaded += AdHMSListener_AdVideoLoaded;
            intlistener.OnAdFailedToReceive += AdHMSListener_AdVideoFailedReceived;
            // The opened callback is routed to the completion handler, so for this interstitial
            // "completed" means the ad was opened on screen, not watched to the end.
            intlistener.AdVideoOpened += AdHMSListener_AdVideoCompleted;
            intlistener.AdVideoClicked += AdHMSListener_AdVideoClicked;
            // The listener is attached before LoadAd so the loaded or failed callback for this
            // request reaches it.
            _ad.AdListener = intlistener;


            // An AdParam with no options set is used for every request.
            var builder = new AdParam.Builder();
            var adParam = builder.Build();


            // For test users, the unit id assigned above is overwritten with a fixed id before the
            // request is sent.
            if (Global.IsTestUser())
            {
                _ad.AdId = "teste9ih9j0rc3";

            }

            _ad.LoadAd(adParam);
        }

        public void ShowVideo()
        {
            // Two checks: ShowVideo asks the listener whether the ad is loaded, and ShowAd checks
            // IsLoaded again, so a call made before loading finishes does nothing.
            if (intlistener.AdIsLoaded())
                intlistener.ShowAd();
        }

        public event EventHandler<EventArgs> AdVideoLoaded;
        /// <summary>
        /// The flag is set before the event is raised, so subscribers that read VideoIsLoaded
        /// inside their handler already see true.
        /// </summary>
        private void AdHMSListener_AdVideoLoaded(object sender, EventArgs e)
        {
            videoIsLoaded = true;
            this.AdVideoLoaded?.Invoke(this, null);
        }
        public event EventHandler<EventArgs> AdVideoFailedReceived;
        private void AdHMSListener_AdVideoFailedReceived(object sender, EventArgs e)
        {
            this.AdVideoFailedReceived?.Invoke(this, null);
        }

        public event EventHandler<EventArgs> AdVideoCompleted;
        private void AdHMSListener_AdVideoCompleted(object sender, EventArgs e)
        {
            videoIsCompleted = true;
            this.AdVideoCompleted?.Invoke(this, null);
        }

        public event EventHandler<EventArgs> AdVideoNotCompleted;
        private void AdHMSListener_AdVideoNotCompleted(object sender, EventArgs e)
        {

            this.AdVideoNotCompleted?.Invoke(this, null);
        }

        public event EventHandler<EventArgs> AdVideoClicked;
        private void AdHMSListener_AdVideoClicked(object sender, EventArgs e)
        {
            var act = androidContext;

            this.AdVideoClicked?.Invoke(this, null);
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
        /// Adapts the HMS AdListener callbacks to .NET events and holds the ad it was created for,
        /// so ShowAd and AdIsLoaded act on that specific instance.
        /// </summary>
        public class InterstitialAdListener : Com.Huawei.Hms.Ads.AdListener
        {
            private readonly Com.Huawei.Hms.Ads.InterstitialAd _ad;

            public InterstitialAdListener(Com.Huawei.Hms.Ads.InterstitialAd ad)
            {
                _ad = ad;
            }

            public event EventHandler<EventArgs> AdVideoLoaded;

            public override void OnAdLoaded()
            {
                base.OnAdLoaded();

                AdVideoLoaded?.Invoke(this, new EventArgs());

                System.Console.WriteLine("interstitial: OnAdLoaded");

            }

            public void ShowAd()
            {
                // The log line is written even when the ad is not loaded and nothing is shown.
                if (_ad.IsLoaded)
                    _ad.Show();
                System.Console.WriteLine("interstitial: ShowAd");
            }

            public bool AdIsLoaded()
            {
                return _ad.IsLoaded;
            }

            public event EventHandler<EventArgs> OnAdFailedToReceive;
            /// <summary>
            /// errorCode is only logged; subscribers receive plain EventArgs with no code.
            /// </summary>
            public override void OnAdFailed(int errorCode)
            {

                OnAdFailedToReceive?.Invoke(this, new EventArgs());
                System.Console.WriteLine("interstitial: OnAdFailed - errorcode " + errorCode);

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

                // Overwrites any earlier value with the local click time, after the AdVideoClicked
                // subscribers have run.
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("dataultimoclick", DateTime.Now);
            }
        }
    }
}
