// Stand-in for Google Play services (ads, availability, GCM), Huawei ads and Firebase.
// Ads are not rebuilt: an ad view shows a blank placeholder; loading reports "loaded" to the
// app's listener, and the device's tap on the placeholder reports a click the same way. Firebase
// hands a message (the device's push) and the first start's token to the app's filtered services.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.Gms.Ads
{
    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdClicked() { }
        public virtual void OnAdClosed() { }
        public virtual void OnAdFailedToLoad(int errorCode) { }
        public virtual void OnAdImpression() { }
        public virtual void OnAdLeftApplication() { }
        public virtual void OnAdLoaded() { }
        public virtual void OnAdOpened() { }
    }

    public sealed class AdSize
    {
        AdSize(string name) { Name = name; }
        public string Name { get; }
        public static AdSize SmartBanner { get; } = new AdSize("smart banner");
        public static AdSize LargeBanner { get; } = new AdSize("large banner");
        public static AdSize MediumRectangle { get; } = new AdSize("medium rectangle");
        public override string ToString() => Name;
    }

    public class AdRequest
    {
        public List<string> TestDevices { get; } = new List<string>();

        public class Builder
        {
            readonly AdRequest request = new AdRequest();
            public Builder AddTestDevice(string deviceId) { request.TestDevices.Add(deviceId); return this; }
            /// <summary>
            /// This stub drops the extras, whereas the real builder attaches them to the request
            /// for the named adapter.
            /// </summary>
            public Builder AddNetworkExtrasBundle(Java.Lang.Class adapterClass, Bundle extras) => this;
            public AdRequest Build() => request;
        }
    }

    /// <summary>A banner: a blank placeholder that "loads" at once.</summary>
    public class AdView : Android.Views.ViewGroup
    {
        public AdView(Context context) : base(context) { }
        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoaded { get; private set; }
        /// <summary>
        /// Here loading ignores the request, sets IsLoaded and calls OnAdLoaded at once, and never
        /// calls OnAdFailedToLoad; the Google Mobile Ads SDK loads over the network and reports
        /// success or failure later.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            IsLoaded = true;
            AdListener?.OnAdLoaded();
        }
        /// <summary>The user taps the banner.</summary>
        public void PerformClick()
        {
            Android.Phone.Print("(ad clicked, told to " + AdListener?.GetType().Name + ": the advertiser's page opens)");
            AdListener?.OnAdClicked();
            AdListener?.OnAdOpened();
            AdListener?.OnAdLeftApplication();
        }
    }

    /// <summary>A full-screen ad: loads at once; showing it opens and then closes it.</summary>
    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context) { }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoaded { get; private set; }
        public void LoadAd(AdRequest request)
        {
            IsLoaded = true;
            AdListener?.OnAdLoaded();
        }
        /// <summary>
        /// Here opened and closed fire back to back; in the real SDK, closed comes only when the
        /// user dismisses the ad.
        /// </summary>
        public void Show()
        {
            IsLoaded = false;
            Phone.Print("(interstitial ad shown)");
            AdListener?.OnAdOpened();
            AdListener?.OnAdClosed();
        }
    }

    public static class MobileAds
    {
        public static void Initialize(Context context) { }
        public static Reward.IRewardedVideoAd GetRewardedVideoAdInstance(Context context) => new Reward.RewardedVideoAd();
    }
}

namespace Android.Gms.Ads.DoubleClick
{
    public class PublisherAdRequest { }
}

namespace Android.Gms.Ads.Reward
{
    public interface IRewardItem
    {
        int Amount { get; }
        string Type { get; }
    }

    public abstract class AdMetadataListener : Java.Lang.Object
    {
        public virtual void OnAdMetadataChanged() { }
    }

    public interface IRewardedVideoAdListener
    {
        void OnRewarded(IRewardItem reward);
        void OnRewardedVideoAdClosed();
        void OnRewardedVideoAdFailedToLoad(int errorCode);
        void OnRewardedVideoAdLeftApplication();
        void OnRewardedVideoAdLoaded();
        void OnRewardedVideoAdOpened();
        void OnRewardedVideoStarted();
        void OnRewardedVideoCompleted();
    }

    public interface IRewardedVideoAd
    {
        IRewardedVideoAdListener RewardedVideoAdListener { get; set; }
        string UserId { get; set; }
        string CustomData { get; set; }
        string MediationAdapterClassName { get; }
        bool IsLoaded { get; }
        Bundle AdMetadata { get; }
        void Destroy();
        void Destroy(Context context);
        void LoadAd(string adUnitId, AdRequest adRequest);
        void LoadAd(string adUnitId, DoubleClick.PublisherAdRequest adRequest);
        void Pause();
        void Pause(Context context);
        void Resume();
        void Resume(Context context);
        void Show();
        void SetImmersiveMode(bool immersiveModeEnabled);
        void SetAdMetadataListener(AdMetadataListener listener);
    }

    /// <summary>A rewarded video: loads at once; showing it opens, plays and closes it, with no reward.</summary>
    class RewardedVideoAd : IRewardedVideoAd
    {
        public IRewardedVideoAdListener RewardedVideoAdListener { get; set; }
        public string UserId { get; set; }
        public string CustomData { get; set; }
        public string MediationAdapterClassName => null;
        public bool IsLoaded { get; private set; }
        public Bundle AdMetadata => null;
        public void Destroy() { }
        public void Destroy(Context context) { }
        public void LoadAd(string adUnitId, AdRequest adRequest)
        {
            IsLoaded = true;
            RewardedVideoAdListener?.OnRewardedVideoAdLoaded();
        }
        public void LoadAd(string adUnitId, DoubleClick.PublisherAdRequest adRequest) => LoadAd(adUnitId, (AdRequest)null);
        public void Pause() { }
        public void Pause(Context context) { }
        public void Resume() { }
        public void Resume(Context context) { }
        /// <summary>
        /// OnRewarded is never called in this stub, while the real SDK calls it when the user earns
        /// the reward.
        /// </summary>
        public void Show()
        {
            IsLoaded = false;
            RewardedVideoAdListener?.OnRewardedVideoAdOpened();
            RewardedVideoAdListener?.OnRewardedVideoStarted();
            RewardedVideoAdListener?.OnRewardedVideoCompleted();
            RewardedVideoAdListener?.OnRewardedVideoAdClosed();
        }
        public void SetImmersiveMode(bool immersiveModeEnabled) { }
        public void SetAdMetadataListener(AdMetadataListener listener) { }
    }
}

namespace Google.Ads.Mediation.Admob
{
    public class AdMobAdapter : Java.Lang.Object
    {
        public Java.Lang.Class Class => Java.Lang.Class.FromType(GetType());
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    /// <summary>Whether this phone has Google Play services: yes, unless it starts with VSTOCK_NO_PLAY_SERVICES set.</summary>
    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// Here availability rests only on an environment variable; the real call checks the Play
        /// services installed on the device.
        /// </summary>
        public static bool PlayServicesInstalled => string.IsNullOrEmpty(Environment.GetEnvironmentVariable("VSTOCK_NO_PLAY_SERVICES"));
        public int IsGooglePlayServicesAvailable(Context context) => PlayServicesInstalled ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
    }
}

namespace Android.Gms.Gcm
{
    public class GcmListenerService : Android.App.Service
    {
        public override IBinder OnBind(Intent intent) => null;
    }
}

namespace Com.Huawei.Hms.Ads
{
    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdClicked() { }
        public virtual void OnAdClosed() { }
        public virtual void OnAdFailed(int errorCode) { }
        public virtual void OnAdImpression() { }
        public virtual void OnAdLeave() { }
        public virtual void OnAdLoaded() { }
        public virtual void OnAdOpened() { }
    }

    public class AdParam
    {
        public class Builder
        {
            public AdParam Build() => new AdParam();
        }
    }

    public sealed class BannerAdSize
    {
        BannerAdSize(string name) { Name = name; }
        public string Name { get; }
        public static BannerAdSize BannerSize32050 { get; } = new BannerAdSize("320x50");
        public static BannerAdSize BannerSize320100 { get; } = new BannerAdSize("320x100");
        public static BannerAdSize BannerSize360144 { get; } = new BannerAdSize("360x144");
        public override string ToString() => Name;
    }

    /// <summary>A full-screen ad: loads at once; showing it opens and then closes it.</summary>
    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context) { }
        public string AdId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoaded { get; private set; }
        /// <summary>
        /// As in the Google stub, loading succeeds at once and never calls OnAdFailed, unlike the
        /// HMS SDK, which loads over the network.
        /// </summary>
        public void LoadAd(AdParam adParam)
        {
            IsLoaded = true;
            AdListener?.OnAdLoaded();
        }
        public void Show()
        {
            IsLoaded = false;
            Android.Phone.Print("(interstitial ad shown)");
            AdListener?.OnAdOpened();
            AdListener?.OnAdClosed();
        }
    }
}

namespace Com.Huawei.Hms.Ads.Banner
{
    /// <summary>A banner: a blank placeholder that "loads" at once.</summary>
    public class BannerView : Android.Views.ViewGroup
    {
        public BannerView(Context context) : base(context) { }
        public BannerAdSize BannerAdSize { get; set; }
        public string AdId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoaded { get; private set; }
        public void LoadAd(AdParam adParam)
        {
            IsLoaded = true;
            AdListener?.OnAdLoaded();
        }
        /// <summary>The user taps the banner.</summary>
        public void PerformClick()
        {
            Android.Phone.Print("(ad clicked, told to " + AdListener?.GetType().Name + ": the advertiser's page opens)");
            AdListener?.OnAdClicked();
            AdListener?.OnAdOpened();
            AdListener?.OnAdLeave();
        }
    }
}

namespace Firebase
{
    public class FirebaseApp
    {
        /// <summary>The first start makes the installation's token, which Firebase hands to the app's token service.</summary>
        public static FirebaseApp InitializeApp(Context context)
        {
            if (Iid.FirebaseInstanceId.Instance.Token == null)
                Iid.FirebaseInstanceId.Instance.RefreshToken();
            return new FirebaseApp();
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        /// <summary>The token Firebase gives this installation.</summary>
        public string Token { get; private set; }

        /// <summary>A new token, told to the app's service whose filter names INSTANCE_ID_EVENT.</summary>
        public void RefreshToken()
        {
            Token = Guid.NewGuid().ToString("N");
            (Android.Phone.ServiceFor("com.google.firebase.INSTANCE_ID_EVENT") as FirebaseInstanceIdService)?.OnTokenRefresh();
        }
    }

    public class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh() { }
        public override IBinder OnBind(Intent intent) => null;
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = data; }
        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public override IBinder OnBind(Intent intent) => null;

        /// <summary>Firebase delivering a message: its data go to the app's service whose filter names MESSAGING_EVENT.</summary>
        public static void Deliver(IDictionary<string, string> data) =>
            (Android.Phone.ServiceFor("com.google.firebase.MESSAGING_EVENT") as FirebaseMessagingService)?.OnMessageReceived(new RemoteMessage(data));
    }
}

