/*
 * Aligns the text of a CustomButton inside its native Android button. It turns the element's
 * HorizontalContentAlignment into button gravity once, when the renderer gets a new element; later
 * changes to the alignment are not picked up.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using vStock.UserControls;
using vStock.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomButton), typeof(CustomButtonRenderer))]
namespace vStock.Droid
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer() : base()
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            
            Android.Widget.Button button = this.Control;
            // With no native button yet, or no element (the renderer is let go of), there is
            // nothing to align.
            if (button == null || e.NewElement == null)
                return;

            // The cast holds because this renderer is exported for CustomButton.
            var customButton = (CustomButton)e.NewElement;

            // Start becomes the absolute Left, while End stays the layout-relative End; any other
            // value leaves the gravity the button already had.
            switch(customButton.HorizontalContentAlignment)
            {
                case Xamarin.Forms.TextAlignment.Start:
                    button.Gravity = GravityFlags.Left;
                    break;
                case Xamarin.Forms.TextAlignment.Center:
                    button.Gravity = GravityFlags.Center;
                    break;
                case Xamarin.Forms.TextAlignment.End:
                    button.Gravity = GravityFlags.End;
                    break;
            }
        }
    }
}
