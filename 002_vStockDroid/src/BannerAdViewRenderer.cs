/*
 * Supplies the Android view for CustomAdHMSView as an HMS ads BannerView. When an element arrives
 * and there is no native control yet, CreateAdView builds the banner, sizes it, picks its ad id,
 * attaches a CallbackAdHMSListener and starts loading at once. Later AdUnitId changes on the
 * element are copied to the banner's AdId. Clicks travel from the listener's OnClicked event back
 * to the element's OnClicked.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Com.Huawei.Hms.Ads;
using Com.Huawei.Hms.Ads.Banner;
using System;
using System.ComponentModel;
using vStock.Common;
using vStock.Droid;
using vStock.UserControls;
using Xamarin.Forms.Platform.Android;
using Newtonsoft.Json.Linq;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomAdHMSView), typeof(BannerAdViewRenderer))]
namespace vStock.Droid
{
    public class BannerAdViewRenderer : ViewRenderer<CustomAdHMSView, BannerView>
    {
        /// <summary>
        /// Kept for the renderer's lifetime; its OnClicked event is the path by which banner clicks
        /// reach the element.
        /// </summary>
        private CallbackAdHMSListener adListener;

        public BannerAdViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomAdHMSView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    // Creation happens once per renderer, so a later element swap reuses the
                    // existing banner with its size and ad id.
                    SetNativeControl(CreateAdView());
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == "AdUnitId")
            {
                this.Control.AdId = this.Element.AdUnitId;
            }
        }

        private BannerView CreateAdView()
        {
            var adView = new BannerView(Context);

            // "medium" gives 360x144, "largebanner" gives 320x100, and any other value, null
            // included, falls through to 320x50.
            switch (this.Element.AdUnitSize)
            {
                case "medium":
                    adView.BannerAdSize = BannerAdSize.BannerSize360144;
                    break;
                case "largebanner":
                    adView.BannerAdSize = BannerAdSize.BannerSize320100;
                    break;
                default:
                    adView.BannerAdSize = BannerAdSize.BannerSize32050;
                    break;
            }

            // Users for whom Global.IsTestUser holds get the fixed literal id; everyone else gets
            // Global.AdMobSpace.
            if (Global.IsTestUser())
            {
                adView.AdId = "testw6vs28auh3";
            }
            else
            {
                adView.AdId = Global.AdMobSpace;
            }

            adView.LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

            adListener = new CallbackAdHMSListener();
            adListener.OnClicked += AdListener_OnClicked;
            adView.AdListener = adListener;

            // A default request with no options; loading starts before the view is handed to
            // SetNativeControl.
            AdParam adParam = new AdParam.Builder().Build();
            adView.LoadAd(adParam);

            return adView;
        }

        private void AdListener_OnClicked(object sender, EventArgs e)
        {
            Element.OnClicked(Element, e);
        }
    }
}
