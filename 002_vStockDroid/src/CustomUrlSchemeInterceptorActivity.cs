/*
 * Receives the OAuth redirect as a VIEW intent matching the scheme and the /oauth2redirect path,
 * hands its URI to the pending Xamarin.Auth authenticator, and finishes at once. SingleTop and
 * NoHistory keep it from stacking or staying on the back stack.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Content;
using Xamarin.Auth;

namespace vStock.Droid
{
    [Activity(Label = "CustomUrlSchemeInterceptorActivity",
       LaunchMode = LaunchMode.SingleTop,
      NoHistory = true)]
    [IntentFilter(new[] { Intent.ActionView },
       Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
       DataSchemes = new[] { "com.googleusercontent.apps.your-client-id" },
       DataPath = "/oauth2redirect")]
    public class CustomUrlSchemeInterceptorActivity : Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var uri_android = new Uri(Intent.Data.ToString());

            // Load redirectUrl page
            ((WebAuthenticator)AuthenticationState.Authenticator).OnPageLoading(uri_android);
            Finish();
        }

    }
}
