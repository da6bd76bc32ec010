/*
 * Extends the Xamarin.Forms WebView with two bindable properties: a script-evaluation delegate and
 * a cookie container.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace vStock.UserControls
{
    public class WebViewer_old : WebView
    {
        /// <summary>
        /// OneWayToSource sends the delegate set on the control out to the bound source, so a view
        /// model receives a string-to-Task&lt;string&gt; function.
        /// </summary>
        public static BindableProperty EvaluateJavascriptProperty = BindableProperty.Create("EvaluateJavascript",
            typeof(Func<string, Task<string>>), typeof(WebViewer_old), null, BindingMode.OneWayToSource);

        public static readonly BindableProperty CookiesProperty = BindableProperty.Create("Cookies",
            typeof(CookieContainer), typeof(WebViewer_old), null, BindingMode.OneWay);

        public WebViewer_old()
        {
            // Each instance starts with its own empty container, so viewers share no cookies
            // unless a OneWay binding replaces it.
            Cookies = new CookieContainer();
        }
        public Func<string, Task<string>> EvaluateJavascript
        {
            set => SetValue(EvaluateJavascriptProperty, value);
            get => (Func<string, Task<string>>) GetValue(EvaluateJavascriptProperty);
        }
        public CookieContainer Cookies
        {
            set => SetValue(CookiesProperty, value);
            get => (CookieContainer) GetValue(CookiesProperty);
        }
    }
}
