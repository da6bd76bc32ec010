/*
 * Launcher activity shown with the splash theme. It starts MainActivity at once, and NoHistory
 * drops it from the back stack.
 */
using Android.App;
using Android.OS;

namespace vStock.Droid
{
    [Activity(Label = "Personal Stock",
        Icon = "@drawable/icon",
        Theme = "@style/Theme.Splash",
        MainLauncher = true,
        NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            StartActivity(typeof(MainActivity));
        }
    }
}
