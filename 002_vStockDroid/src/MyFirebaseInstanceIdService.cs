/*
 * Receives Firebase instance ID token refresh callbacks, reads the new token and writes it to the
 * debug log under the MyFirebaseIIDService tag; nothing else is done with it.
 */
using Android.App;
using Android.Util;
using Firebase.Iid;

namespace vStock.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseInstanceIdService : FirebaseInstanceIdService
    {
        const string TAG = "MyFirebaseIIDService";

        public override void OnTokenRefresh()
        {
            try
            {
                string refreshedToken = FirebaseInstanceId.Instance.Token;
                Log.Debug(TAG, "Refreshed token: " + refreshedToken);
                // The token is only logged, never sent anywhere here.
                Log.Debug(TAG, "Refreshed token: " + (string.IsNullOrEmpty(refreshedToken) ? "none" : "received"));
            }
            catch (System.Exception ex)
            {

            }
        }
    }
}
