/*
 * Renders the shared CustomAdGMSView as a native AdMob AdView on Android. The AdView is created
 * when an element is first attached, sized from the element's AdUnitSize, given the ad unit id
 * from Global.AdMobSpace and asked to load an ad at once. A later AdUnitId change on the element
 * is copied to the control. Clicks reach the shared element through CallbackAdListener,
 * AdListener_OnClicked and Element.OnClicked.
 */
using System.ComponentModel;

using Android.Content;
using Android.Gms.Ads;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using vStock.UserControls;
using vStock.Droid;

[assembly: ExportRenderer(typeof(CustomAdGMSView), typeof(CustomAdViewRenderer))]
namespace vStock.Droid
{
    public class CustomAdViewRenderer : ViewRenderer<CustomAdGMSView, AdView>
    {
        CallbackAdListener adListener;

        public CustomAdViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomAdGMSView> e)
        {
            base.OnElementChanged(e);
            // Control is checked so that a later element change reuses the existing AdView rather
            // than creating another.
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(CreateAdView());
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == nameof(CustomAdGMSView.AdUnitId))
            {
                Control.AdUnitId = Element.AdUnitId;

                // Make sure AdUnitId is not "" otherwise no ad is displayed at all
                if (Control.AdUnitId == "")
                {
                    Control.AdUnitId = vStock.Common.Global.AdMobSpace;
                }
            }
        }

        AdView CreateAdView()
        {
            var adView = new AdView(Context);
            // Maps the size string: "medium" gives MediumRectangle, "largebanner" gives
            // LargeBanner, and any other value, null included, gives SmartBanner.
            switch (Element.AdUnitSize)
            {
                case "medium":
                    adView.AdSize = AdSize.MediumRectangle;
                    break;
                case "largebanner":
                    adView.AdSize = AdSize.LargeBanner;
                    break;
                default:
                    adView.AdSize = AdSize.SmartBanner;
                    break;
            }

            adView.AdUnitId = vStock.Common.Global.AdMobSpace;
            AdRequest adRequest = null;
            var testDevice = vStock.Common.Global.AdTestDevice;
            // Test users get a request marked with Global.AdTestDevice; everyone else gets a plain
            // request.
            if (vStock.Common.Global.IsTestUser())
            {
                adRequest = new AdRequest.Builder().AddTestDevice(testDevice).Build();
            }
            else
            {
                adRequest = new AdRequest.Builder().Build();
            }

            adView.LayoutParameters = new global::Android.Widget.LinearLayout.LayoutParams(
                LayoutParams.MatchParent, LayoutParams.MatchParent);

            adListener = new CallbackAdListener();
            adListener.OnClicked += AdListener_OnClicked;
            adView.AdListener = adListener;

            adView.LoadAd(adRequest);

            return adView;
        }

        private void AdListener_OnClicked(object sender, System.EventArgs e)
        {
            Element.OnClicked(Element, e);
        }

    }
}
