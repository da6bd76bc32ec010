/*
 * Extends the web view with bindable slots for a JavaScript evaluator delegate and a cookie
 * container, plus its own Navigated event carrying URL, cookie header and navigation mode.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace vStock.UserControls
{
    public class WebViewer : WebView
    {
        public WebViewer()
        {
        }

        /// <summary>
        /// Two-way mode lets a delegate assigned on the control flow back to a bound view model,
        /// which can then run scripts through it; defaults to null.
        /// </summary>
        public static BindableProperty EvaluateJavascriptProperty =
            BindableProperty.Create("EvaluateJavascript", typeof(Func<string, Task<string>>), typeof(WebViewer), default(Func<string, Task<string>>), BindingMode.TwoWay);

        public static readonly BindableProperty CookiesProperty =
            BindableProperty.Create("Cookies", typeof(CookieContainer), typeof(WebViewer));

        public Func<string, Task<string>> EvaluateJavascript
        {
            get => (Func<string, Task<string>>)GetValue(EvaluateJavascriptProperty);
            set => SetValue(EvaluateJavascriptProperty, value);
        }

        /// <summary>
        /// Only this class or subclasses can assign it; it is independent of Cookies and starts
        /// null.
        /// </summary>
        public CookieCollection CookiesList { get; protected set; }

        public CookieContainer Cookies
        {
            get => (CookieContainer)GetValue(CookiesProperty);
            set => SetValue(CookiesProperty, value);
        }

        public delegate void WebViewNavigatedHandler(object sender, WebViewerNavigatedEventArgs args);
        public event WebViewNavigatedHandler Navigated;

        public virtual void OnNavigated(WebViewerNavigatedEventArgs args)
        {
            // Copying the delegate first stops a subscriber detaching between the null check and
            // the call.
            var handler = Navigated;
            handler?.Invoke(this, args);

        }
    }

    public class WebViewerNavigatedEventArgs : EventArgs
    {
        public string Url { get; set; }
        public string CookiesHeader { get; set; }
        public WebViewerNavigationMode NavigationMode { get; set; }
    }
}
