// Stand-in for Xamarin.Essentials: only the members the project calls. The phone features it
// wraps (network state, e-mail) are the phone's: stubs/Device sets and prints them.
namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>Takes the Android activity and bundle; nothing to set up here.</summary>
        public static void Init(object activity, object bundle) { }
        public static void OnRequestPermissionsResult<T>(int requestCode, string[] permissions, T[] grantResults) { }
    }

    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public static class Connectivity
    {
        /// <summary>The phone's network state; the device has internet unless a test says otherwise.</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }
}
