/*
 * Drives an AdMob rewarded video behind IMonetizeService and acts as its own
 * IRewardedVideoAdListener, so the SDK's callbacks land directly in this class. Init must run
 * first: it initializes MobileAds, fetches the rewarded-video instance, and registers this object
 * as its listener, which LoadVideo and ShowVideo then use. The loaded callback sets the loaded
 * flag, OnRewarded sets VideoIsCompleted, and the close callback checks that flag to decide which
 * outcome event to raise. The IRewardedVideoAd members implemented here are empty or return fixed
 * values, except the LoadAd overloads, which raise AdVideoLoaded at once.
 */
using System;
using Android.Gms.Ads.Reward;
using vStock.Common.Services;
using vStock.Droid.Services.Monetize;
using Xamarin.Forms;
using Res = Android.Resource;

namespace vStock.Droid.Services.Monetize
{
    public class AdMobRewardService : Java.Lang.Object, IMonetizeService, IRewardedVideoAd, IRewardedVideoAdListener
    {
        MainActivity androidContext;
        /// <summary>
        /// The SDK instance, set in Init; LoadVideo and ShowVideo throw NullReferenceException if
        /// Init has not run.
        /// </summary>
        private IRewardedVideoAd _ad;


        private bool videoIsLoaded;

        private bool videoIsCompleted;

        public AdMobRewardService()
        {
            videoIsCompleted = false;
            videoIsLoaded = false;
        }

        public String AppId { get; set; }
        public String UnitId { get; set; }
        public Boolean IsRewarded { get; set; }
        public Boolean IsTesting { get; set; }

        /// <summary>
        /// True once the video shown has earned its reward.
        /// </summary>
        public bool VideoIsCompleted { get; set; }


        public void Init()
        {
            androidContext = (MainActivity)Forms.Context;

            // MobileAds is initialized with the activity before the rewarded instance is requested
            // from it.
            Android.Gms.Ads.MobileAds.Initialize(androidContext);

            _ad = Android.Gms.Ads.MobileAds.GetRewardedVideoAdInstance(androidContext);
            // Registering this object routes the loaded, rewarded, closed and failed callbacks to
            // the methods below.
            _ad.RewardedVideoAdListener = this;

        }

        public void LoadVideo()
        {
            var adRequestBuilder = new Android.Gms.Ads.AdRequest.Builder();
            // The request carries no extras or test devices; the outcome arrives through the
            // listener callbacks, not a return value.
            _ad.LoadAd(UnitId, adRequestBuilder.Build());


        }
        public void ShowVideo()
        {

            // A show uses the loaded video up, so IsLoaded reads false until the next load.
            if (IsLoaded)
            {
                // Both flags are cleared before Show, so the callbacks reflect only this showing.
                // For example, a reward from an earlier video no longer suppresses
                // AdVideoNotCompleted when this one is closed.
                videoIsLoaded = false;
                VideoIsCompleted = false;
                _ad.Show();
            }
        }

        public event EventHandler<EventArgs> AdVideoLoaded;

        public event EventHandler<EventArgs> AdVideoFailedReceived;

        public event EventHandler<EventArgs> AdVideoCompleted;

        public event EventHandler<EventArgs> AdVideoNotCompleted;



        public void Destroy()
        {

        }

        public void LoadAd(string adUnitId, Android.Gms.Ads.AdRequest adRequest)
        {
            // Raises AdVideoLoaded immediately without any request and without setting
            // videoIsLoaded, so IsLoaded keeps its previous value.
            AdVideoLoaded?.Invoke(this, null);
        }

        public void Pause()
        {

        }

        public void Resume()
        {

        }

        public void Show()
        {

        }

        public void OnRewarded(IRewardItem reward)
        {

            // A reward raises AdVideoCompleted; a close without one raises AdVideoNotCompleted.
            VideoIsCompleted = true;
            AdVideoCompleted?.Invoke(this, null);
        }

        public void OnRewardedVideoAdClosed()
        {
            // Example: a user who closes after the reward callback finds VideoIsCompleted true, so
            // no event fires. Closing early leaves it false, as ShowVideo cleared it, and
            // AdVideoNotCompleted fires.
            if (!VideoIsCompleted)
                AdVideoNotCompleted?.Invoke(this, null);

        }

        /// <summary>
        /// errorCode is discarded and videoIsLoaded keeps its value; after a show, ShowVideo has
        /// already set it to false.
        /// </summary>
        public void OnRewardedVideoAdFailedToLoad(int errorCode)
        {

            AdVideoFailedReceived?.Invoke(this, null);


        }

        public void OnRewardedVideoAdLeftApplication()
        {

        }

        /// <summary>
        /// The flag is set before the event, so a handler that calls ShowVideo finds IsLoaded true.
        /// </summary>
        public void OnRewardedVideoAdLoaded()
        {
            videoIsLoaded = true;

            AdVideoLoaded?.Invoke(this, null);
        }

        public void OnRewardedVideoAdOpened()
        {

        }

        public void OnRewardedVideoStarted()
        {

        }

        public void Destroy(Android.Content.Context context)
        {

        }

        /// <summary>
        /// Behaves like the AdRequest overload: it raises AdVideoLoaded with no request and no flag
        /// change.
        /// </summary>
        public void LoadAd(string adUnitId, Android.Gms.Ads.DoubleClick.PublisherAdRequest adRequest)
        {
            AdVideoLoaded?.Invoke(this, null);
        }

        public void Pause(Android.Content.Context context)
        {

        }

        public void Resume(Android.Content.Context context)
        {

        }

        public void SetImmersiveMode(bool immersiveModeEnabled)
        {

        }

        public void SetAdMetadataListener(AdMetadataListener listener)
        {

        }

        public void OnRewardedVideoCompleted()
        {

        }

        public event EventHandler<EventArgs> AdVideoClicked;

        public Boolean VideoIsLoaded
        {
            get { return videoIsLoaded; }
        }

        public Android.Gms.Ads.Reward.IRewardedVideoAdListener RewardedVideoAdListener { get; set; }
        public string UserId { get; set; }
        public string MediationAdapterClassName => null;
        /// <summary>
        /// Reads the same flag as VideoIsLoaded; ShowVideo checks this property before showing.
        /// </summary>
        public bool IsLoaded
        {
            get { return videoIsLoaded; }
        }

        public Android.OS.Bundle AdMetadata => null;

        public string CustomData { get; set; }

    }

}
