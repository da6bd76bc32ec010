/*
 * Gives the shared code Android device facts and actions: a device identifier, the app's version
 * code, internet reachability, toasts and process shutdown. Each method fetches the application
 * context by itself, so no state is kept between calls.
 */
using System;
using vStock.Common;
using vStock.Common.Services;
using vStock.Droid.Services.Monetize;
using Android.Support.V4.Content;
using Android;
using Xamarin.Essentials;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using Android.Content.PM;
using Android.Widget;
using TextView = Android.Widget.TextView;

namespace vStock.Droid.Services
{
    public class AndroidServices : IAndroidServices
    {
        public string DeviceId()
        {
            string retVal = "";

            if (!String.IsNullOrWhiteSpace(retVal))
                return retVal;

            // The hardware serial is tried first. If it is blank, "unknown" or "0", the Android ID
            // from secure settings is used instead.
            retVal = Android.OS.Build.Serial;

            if (String.IsNullOrWhiteSpace(retVal) || retVal == "unknown" || retVal == "0")
            {
                try
                {
                    var context = global::Android.App.Application.Context;
                    retVal = global::Android.Provider.Settings.Secure.GetString(context.ContentResolver, global::Android.Provider.Settings.Secure.AndroidId);
                }
                catch (Exception ex)
                {
                    global::Android.Util.Log.Warn("DeviceInfo", "Unable to get id: " + ex);

                    // If that lookup throws, a random nine-digit number between 100000000 and
                    // 999999998 is returned, so the id can differ on each call.
                    retVal = new Random().Next(100000000, 999999999).ToString();
                }
            }

            return retVal;
        }

        public long TotalMemory()
        {
            return 0;
        }

        public int AppVersion()
        {
            Android.Content.PM.PackageInfo info = null;
            try
            {
                var context = global::Android.App.Application.Context;
                // Flags 0 asks only for basic package data. Any failure leaves info null, and the
                // method then returns 0.
                info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            }
            catch { }

            if (info != null)
                return info.VersionCode;

            return 0;
        }

        public bool IsNetworkAvailable()
        {
            var networkConnection = Connectivity.NetworkAccess;
            // Only full internet access counts; constrained or local-only access returns false.
            return (networkConnection == NetworkAccess.Internet);
        }

        public async Task CloseApp()
        {
            try
            {
                var cloudService = Global.CreateService.CloudService();
            }
            catch (Exception e)
            {
            }

            // Ends the current process at once, skipping normal activity teardown.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public void ShowAdDialog()
        {
        }

        public void ShowToast(string testo, bool longLength)
        {
            var context = global::Android.App.Application.Context;
            Toast toast = null;
            if (longLength)
            {
                toast = Toast.MakeText(context, testo, ToastLength.Long);
            }
            else
            {
                toast = Toast.MakeText(context, testo, ToastLength.Short);
            }

            // Finds the standard message TextView inside the toast layout and sets its text to 8
            // points before the toast is shown.
            TextView v = (TextView)toast.View.FindViewById(Android.Resource.Id.Message);
            v.SetTextSize(Android.Util.ComplexUnitType.Pt, 8);
            toast.Show();

        }
    }



}
