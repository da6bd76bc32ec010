/*
 * Android launch activity that hosts the Xamarin.Forms app. OnCreate initializes Firebase,
 * Essentials, Xamarin.Auth, Forms and the data grid, then copies four string extras from the
 * launching intent into persisted settings, along with a night-mode flag. It also sets the
 * process-wide certificate callback and TLS 1.2 before building App. App is given a service and a
 * Google Play Services check before LoadApplication shows it.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Xamarin.Essentials;
using Xamarin.Auth.Presenters.XamarinAndroid;
using vStock.Common.Services;
using Xamarin.Forms;
using vStock.Droid.Services;
using Xamarin.Forms.DataGrid;
using Android.Gms.Common;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace vStock.Droid
{
    [Activity(Label = "Personal Stock", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Assigned before base.OnCreate, so it already points at this instance during the rest of
        /// startup.
        /// </summary>
        public static MainActivity mainActivity;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // FormsAppCompatActivity reads these layout resources during base.OnCreate, so they
            // must be set first.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            mainActivity = this;
            base.OnCreate(savedInstanceState);

            Firebase.FirebaseApp.InitializeApp(this);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            AuthenticationConfiguration.Init(this, savedInstanceState);
            

            Forms.Init(this, savedInstanceState);
            DataGridComponent.Init();

            // If the intent has no extras, the null-conditional yields null rather than the ""
            // default, and null is what gets stored.
            string maininfo = Intent.Extras?.GetString("maininfo", "");
            string secondinfo = Intent.Extras?.GetString("secondinfo", "");
            string thirdinfo = Intent.Extras?.GetString("thirdinfo", "");
            string widgetType = Intent.Extras?.GetString("widgetType", "");

            // These settings persist, so a later launch without extras overwrites the earlier
            // values.
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("StartFirstParameter", maininfo);
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("StartSecondParameter", secondinfo);
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("StartThirdParameter", thirdinfo);
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("WidgetTypeParameter", widgetType);

            // Stores true only when the whole UiMode value equals NightYes.
            Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("device_nightmode", Resources.Configuration.UiMode == global::Android.Content.Res.UiMode.NightYes);

            // The callback accepts a server certificate only when the SSL policy check reported no
            // errors.
            System.Net.ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            App myApp = new App();

            myApp.SetService(new CreateService());

            // AppStart runs before LoadApplication, so App already has its service and Play
            // Services flag when it is shown.
            myApp.AppStart(TestIfGooglePlayServicesIsInstalled());

            LoadApplication(myApp);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding lets Essentials complete the permission requests it started.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        private bool TestIfGooglePlayServicesIsInstalled()
        {
            // Any status other than Success, such as missing or outdated services, makes this
            // return false.
            int queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (queryResult == ConnectionResult.Success)
            {
                return true;
            }

            return false;
        }
        private static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            return error == SslPolicyErrors.None;
        }
    }
}
