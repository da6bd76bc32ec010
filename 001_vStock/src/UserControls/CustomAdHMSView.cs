/*
 * Has the same members and defaults as CustomAdGMSView, but registers its bindable properties
 * against CustomAdHMSView so the two views' values are kept apart. AdUnitId starts empty and
 * AdUnitSize starts as "smart". OnClicked is the only place AdClicked is raised.
 */
using System;
using Xamarin.Forms;

namespace vStock.UserControls
{
    public class CustomAdHMSView : View, ICustomAdView
    {
        public delegate void ClickedHandler(object sender, EventArgs e);

        public static readonly BindableProperty AdUnitIdProperty =

        BindableProperty.Create("AdUnitId", typeof(string), typeof(CustomAdHMSView), string.Empty, BindingMode.TwoWay, null);
        /// <summary>
        /// Defaults to "smart" when nothing is bound or set.
        /// </summary>
        public static readonly BindableProperty AdUnitSizeProperty =

        BindableProperty.Create("AdUnitSize", typeof(string), typeof(CustomAdHMSView), "smart", BindingMode.TwoWay, null);
        public event EventHandler<EventArgs> AdClicked;
        public string AdUnitId
        {
            set { SetValue(AdUnitIdProperty, value); }

            get { return (string)GetValue(AdUnitIdProperty); }
        }
        public string AdUnitSize
        {
            set { SetValue(AdUnitSizeProperty, value); }

            get { return (string)GetValue(AdUnitSizeProperty); }
        }

        /// <summary>
        /// Reads and writes the inherited IsVisible, so the two can never disagree.
        /// </summary>
        public bool SetIsVisible
        {
            get
            {
                return IsVisible;
            }
            set
            {
                IsVisible = value;
            }
        }

        public void OnClicked(Object sender, EventArgs e)
        {
            // With no subscribers the click is dropped; the caller's sender and args are forwarded
            // as they are.
            if (AdClicked != null)
            {
                AdClicked(sender, e);
            }
        }
    }
}
