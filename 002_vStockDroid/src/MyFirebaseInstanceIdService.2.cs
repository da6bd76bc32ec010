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
            // The token is only logged as present or absent, never sent anywhere here.
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token: " + (string.IsNullOrEmpty(refreshedToken) ? "none" : "received"));
        }
    }
}
