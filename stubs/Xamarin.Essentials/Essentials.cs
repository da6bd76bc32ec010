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

    public class FeatureNotSupportedException : System.Exception { }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public System.Collections.Generic.List<string> To { get; set; }
    }

    public static class Email
    {
        /// <summary>The phone's mail app, set by the device; without it there is no mail support.</summary>
        public static System.Action<EmailMessage> Composer { get; set; }

        public static System.Threading.Tasks.Task ComposeAsync(EmailMessage message)
        {
            if (Composer == null)
                throw new FeatureNotSupportedException();
            Composer(message);
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
