using Xamarin.Auth;

namespace vStock
{
    /// <summary>The sign-in in progress, for the platform's redirect handler to hand the result back.</summary>
    public static class AuthenticationState
    {
        public static OAuth2Authenticator Authenticator { get; set; }
    }

    /// <summary>The signed-in account's user info.</summary>
    public class User
    {
        public string Id { get; set; }
        public string Email { get; set; }
    }
}
