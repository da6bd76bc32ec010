/*
 * Adds a Click event to a button, raised from a tap gesture recognizer, plus two two-way bindable
 * properties. Tag holds any object and defaults to null, and HorizontalContentAlignment defaults
 * to Start. A tap reaches Click through Btn_Clicked only after the constructor has attached the
 * recognizer.
 */
using System;
using static vStock.Common.Global;
using Xamarin.Forms;
using static vStock.Common.Languages;
using vStock.Model;

namespace vStock.UserControls
{
    public class CustomButton : Button, ICustomContentView
    {
        /// <summary>
        /// Lets a binding or a handler carry any object along with the button; it starts as null.
        /// </summary>
        public static readonly BindableProperty TagProperty = BindableProperty.Create(
            propertyName: "Tag",
            returnType: typeof(object),
            declaringType: typeof(CustomButton),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty HorizontalContentAlignmentProperty = BindableProperty.Create("HorizontalContentAlignment", typeof(TextAlignment), typeof(CustomButton), TextAlignment.Start, BindingMode.TwoWay);
        /// <summary>
        /// Raised only from the tap recognizer, separately from the inherited Clicked event.
        /// </summary>
        public event ClickHandler Click;

        public CustomButton()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            // Each instance gets its own recognizer, so taps on one button never raise another's
            // Click.
            tapGestureRecognizer.Tapped += Btn_Clicked;
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void Btn_Clicked(object sender, System.EventArgs e)
        {
            // Without subscribers a tap raises nothing; the recognizer's sender and args are
            // passed through as they are.
            if (Click != null)
            {
                Click(sender, e);
            }
        }
        public object Tag
        {
            get
            {
                return GetValue(TagProperty);
            }
            set
            {
                SetValue(TagProperty, value);
            }
        }
        public TextAlignment HorizontalContentAlignment
        {
            get
            {
                return (TextAlignment)GetValue(HorizontalContentAlignmentProperty);
            }
            set
            {
                SetValue(HorizontalContentAlignmentProperty, value);
            }
        }
    }
}
