using System;
using Xamarin.Forms;

namespace vStock.UserControls
{
    /// <summary>A view that carries the item it acts on, for the handlers its taps reach.</summary>
    public interface ICustomContentView
    {
        object Tag { get; }
    }

    /// <summary>A banner view: Google's (CustomAdGMSView) or Huawei's (CustomAdHMSView).</summary>
    public interface ICustomAdView
    {
    }

    /// <summary>An image carrying an item in Tag, with a Click raised by a tap.</summary>
    public class CustomImage : Image, ICustomContentView
    {
        public static readonly BindableProperty TagProperty =
            BindableProperty.Create("Tag", typeof(object), typeof(CustomImage), null, BindingMode.TwoWay);

        public event Common.Languages.ClickHandler Click;

        public CustomImage()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) => Click?.Invoke(this, e);
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }
    }

    /// <summary>An entry that may hide its border.</summary>
    public class ExtendedEntry : Entry
    {
        public static readonly BindableProperty HasBorderProperty =
            BindableProperty.Create("HasBorder", typeof(bool), typeof(ExtendedEntry), true);

        public bool HasBorder
        {
            get { return (bool)GetValue(HasBorderProperty); }
            set { SetValue(HasBorderProperty, value); }
        }
    }

    /// <summary>A frame drawn by ExtendedFrameRenderer with a gradient and a shadow.</summary>
    public class ExtendedFrame : Frame
    {
    }

    public enum WebViewerNavigationMode
    {
        Back,
        Forward,
        New,
        Refresh,
        Reset
    }
}

namespace vStock.Common
{
    public static class Languages
    {
        public delegate void ClickHandler(object sender, EventArgs e);
    }
}
