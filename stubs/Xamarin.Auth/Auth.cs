// Stand-in for Xamarin.Auth: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) { Account = account; }
        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message) { Message = message; }
        public string Message { get; }
    }

    public abstract class Authenticator
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;
        public event EventHandler BrowsingCompleted;

        protected void OnSucceeded(Account account) => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        protected void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
        protected void OnBrowsingCompleted() => BrowsingCompleted?.Invoke(this, EventArgs.Empty);
    }

    public abstract class WebAuthenticator : Authenticator
    {
        /// <summary>The browser reached a page: the redirect back to the app carries the result.</summary>
        public virtual void OnPageLoading(Uri url) { }
    }
}

namespace Xamarin.Auth.Presenters.XamarinAndroid
{
    public static class AuthenticationConfiguration
    {
        public static void Init(object activity, object bundle) { }
    }
}

namespace Xamarin.Auth
{
    public class OAuth2Authenticator : WebAuthenticator
    {
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, Func<IDictionary<string, string>, Task<string>> getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            ClientId = clientId; ClientSecret = clientSecret; Scope = scope; AuthorizeUrl = authorizeUrl;
            RedirectUrl = redirectUrl; AccessTokenUrl = accessTokenUrl; IsUsingNativeUI = isUsingNativeUI;
        }
        public string ClientId { get; }
        public string ClientSecret { get; }
        public string Scope { get; }
        public Uri AuthorizeUrl { get; }
        public Uri RedirectUrl { get; }
        public Uri AccessTokenUrl { get; }
        public bool IsUsingNativeUI { get; }
    }

    /// <summary>The accounts the app saved, by service.</summary>
    public class AccountStore
    {
        static readonly Dictionary<string, List<Account>> accounts = new Dictionary<string, List<Account>>();
        public static AccountStore Create() => new AccountStore();
        public IEnumerable<Account> FindAccountsForService(string serviceId) =>
            accounts.TryGetValue(serviceId, out var list) ? list.ToArray() : new Account[0];
        public void Delete(Account account, string serviceId)
        {
            if (accounts.TryGetValue(serviceId, out var list))
                list.Remove(account);
        }
        public Task SaveAsync(Account account, string serviceId)
        {
            if (!accounts.TryGetValue(serviceId, out var list))
                accounts[serviceId] = list = new List<Account>();
            list.Add(account);
            return Task.CompletedTask;
        }
    }

    public class Response
    {
        readonly string text;
        public Response(string text) { this.text = text; }
        public Task<string> GetResponseTextAsync() => Task.FromResult(text);
    }

    public class OAuth2Request
    {
        public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
        {
            Method = method; Url = url; Account = account;
        }
        public string Method { get; }
        public Uri Url { get; }
        public Account Account { get; }
        public virtual Task<Response> GetResponseAsync() => throw new NotSupportedException("sign-in comes with the settings");
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        public void Login(Authenticator authenticator) => throw new NotSupportedException("sign-in comes with the settings");
    }
}
