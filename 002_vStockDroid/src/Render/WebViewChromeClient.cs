/*
 * Connects WebView file-upload requests and value callbacks to C# delegates. JavascriptCallback
 * turns any value delivered to an IValueCallback into a string for an Action<string>.
 * WebViewChromeClient sends both file-chooser entry points to one delegate, which gets the
 * IValueCallback it must answer.
 */
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using System;

namespace vStock.Droid.Render
{
    class JavascriptCallback : Java.Lang.Object, IValueCallback
    {
        private Action<string> _callback;

        public JavascriptCallback(Action<string> callback)
        {
            _callback = callback;
        }

        public void OnReceiveValue(Java.Lang.Object value)
        {
            // Convert.ToString turns a null value into an empty string, and the call is skipped
            // when no callback was given.
            _callback?.Invoke(Convert.ToString(value));
        }
    }

    public class WebViewChromeClient : WebChromeClient
    {
        private Action<IValueCallback, Java.Lang.String, Java.Lang.String> callback;

        public WebViewChromeClient(Action<IValueCallback, Java.Lang.String, Java.Lang.String> callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// Export exposes this method to Java under its own name, so a WebView that calls
        /// openFileChooser directly reaches it without a C# override.
        /// </summary>
        [Java.Interop.Export]
        public void openFileChooser(IValueCallback uploadMsg, Java.Lang.String acceptType, Java.Lang.String capture)
        {
            callback(uploadMsg, acceptType, capture);
        }

        /// <summary>
        /// From Android 5.0 the WebView asks here: the chooser goes to the same callback, which
        /// answers filePathCallback.
        /// </summary>
        public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            // This entry point has no accept type or capture value, so the delegate must accept
            // nulls for both; returning true tells the WebView that the callback will be answered.
            callback(filePathCallback, null, null);
            return true;
        }
    }
}
