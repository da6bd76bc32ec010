/*
 * Gives an ExtendedFrame a gradient background and a raised, offset shadow on Android. When the
 * element arrives with HasShadow set, both the background and the elevation are applied.
 * Afterwards, a BackgroundColor change redraws the background and a HasShadow change reapplies the
 * elevation.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using vStock.Droid;
using vStock.UserControls;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using View = Android.Views.View;

[assembly:Xamarin.Forms.ExportRenderer(typeof(ExtendedFrame), typeof(ExtendedFrameRenderer))]
namespace vStock.Droid
{
    public class ExtendedFrameRenderer : global::Xamarin.Forms.Platform.Android.FrameRenderer
    {
        public ExtendedFrameRenderer(Context context) : base(context)
        {
        }
 
        protected override void OnElementChanged(global::Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Frame> e)
        {
            base.OnElementChanged(e);
 
            if (this.Element == null) return;
 
            if (this.Element.HasShadow)
            {
                this.UpdateBackground();
                this.UpdateElevation();
            }
        }
 
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
 
            // A background change redraws even when HasShadow is false, so the gradient then
            // replaces the frame's own background.
            if (string.Equals(e.PropertyName, Xamarin.Forms.Frame.BackgroundColorProperty.PropertyName))
            {
                this.UpdateBackground();
            }
            else if (string.Equals(e.PropertyName, ExtendedFrame.HasShadowProperty.PropertyName))
            {
                this.UpdateElevation();
            }
        }

        private void UpdateBackground()
        {
            // The gradient runs left to right, from the background color to the border color.
            int[] colors = {
                this.Element.BackgroundColor.ToAndroid(),
                this.Element.BorderColor.ToAndroid()
            };

            var gd = new GradientDrawable(
                GradientDrawable.Orientation.LeftRight, colors);

            // The radius is doubled, so a CornerRadius of 5 becomes 10 in the drawable.
            gd.SetCornerRadius(this.Element.CornerRadius * 2);

            this.SetBackground(gd);
        }

        private void UpdateElevation()
        {
            // With a shadow, the frame gets elevation 8 and Z translation 10 and is shifted 5
            // right and 5 down; without one, all four values return to 0.
            this.Elevation = this.Element.HasShadow ? 8 : 0;
            this.TranslationZ = this.Element.HasShadow ? 10 : 0;
            this.TranslationX = this.Element.HasShadow ? 5 : 0;
            this.TranslationY = this.Element.HasShadow ? 5 : 0;
        }
    }
}
