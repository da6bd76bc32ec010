/*
 * Registers a renderer for every Xamarin.Forms WebView on Android. It enables pinch zoom with
 * on-screen zoom controls, and it lays out each page at its wide viewport, zoomed out so the page
 * fits the screen.
 */
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(vStock.Droid.Renderer.WebViewRender))]
namespace vStock.Droid.Renderer
{
    public class WebViewRender : WebViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // The native view is only set up after the base call, so the settings are applied only
            // when it exists.
            if (Control != null)
            {
                Control.Settings.BuiltInZoomControls = true;
                Control.Settings.DisplayZoomControls = true;
                Control.Settings.SetSupportZoom(true);
                Control.Settings.LoadWithOverviewMode = true;
                Control.Settings.UseWideViewPort = true;

            }
        }

    }
}
