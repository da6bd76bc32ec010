// Stand-in for Xamarin.Auth: only the members the project calls. Sign-in is OAuth 2 with a code:
// the presenter opens the phone's browser at the authorize page, the phone hands the redirect to
// the app's activity, which passes it to OnPageLoading; the code is exchanged for the token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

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
        /// <summary>
        /// This stub does nothing here, unlike Xamarin.Auth, which sets up its Android presenters
        /// at this call.
        /// </summary>
        public static void Init(object activity, object bundle) { }
    }
}

namespace Xamarin.Auth
{
    public class OAuth2Authenticator : WebAuthenticator
    {
        /// <summary>
        /// This stub ignores the client secret, the username callback and the native-UI flag, so
        /// its token request sends no client_secret; Xamarin.Auth sends a given secret along with
        /// the code.
        /// </summary>
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, Func<IDictionary<string, string>, Task<string>> getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            ClientId = clientId; Scope = scope; AuthorizeUrl = authorizeUrl;
            RedirectUrl = redirectUrl; AccessTokenUrl = accessTokenUrl;
        }
        public string ClientId { get; }
        public string Scope { get; }
        public Uri AuthorizeUrl { get; }
        public Uri RedirectUrl { get; }
        public Uri AccessTokenUrl { get; }

        internal static readonly HttpClient Http = new HttpClient();

        /// <summary>The authorize page the browser opens: the client, the redirect, the scope, and a code asked for.</summary>
        public Uri GetInitialUrl() => new Uri(AuthorizeUrl + "?client_id=" + Uri.EscapeDataString(ClientId)
            + "&redirect_uri=" + Uri.EscapeDataString(RedirectUrl.OriginalString) + "&scope=" + Uri.EscapeDataString(Scope) + "&response_type=code");

        /// <summary>The redirect to the app brings the code, exchanged at AccessTokenUrl for the account's token.</summary>
        public override async void OnPageLoading(Uri url)
        {
            if (url.Scheme != RedirectUrl.Scheme || url.AbsolutePath != RedirectUrl.AbsolutePath)
                return;
            var query = url.Query.TrimStart('?').Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p.Length > 1 ? p[1] : ""));
            if (!query.TryGetValue("code", out var code))
            {
                OnError(query.TryGetValue("error", out var error) ? error : "no code");
                return;
            }
            var response = await Http.PostAsync(AccessTokenUrl, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = RedirectUrl.OriginalString, ["client_id"] = ClientId,
            }));
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                OnError(text);
                return;
            }
            var account = new Account();
            foreach (var p in JObject.Parse(text).Properties())
                account.Properties[p.Name] = (string)p.Value;
            OnSucceeded(account);
        }
    }

    /// <summary>The accounts the app saved, by service.</summary>
    public class AccountStore
    {
        /// <summary>
        /// This stub keeps accounts only in this static dictionary for the life of the process;
        /// Xamarin.Auth keeps them in the platform's secure store, which survives a restart.
        /// </summary>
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
        /// <summary>
        /// This stub ignores the parameters; Xamarin.Auth sends them with the request.
        /// </summary>
        public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
        {
            Method = method; Url = url; Account = account;
        }
        public string Method { get; }
        public Uri Url { get; }
        public Account Account { get; }

        /// <summary>Sends the request signed with the account's access token.</summary>
        public virtual async Task<Response> GetResponseAsync()
        {
            var request = new HttpRequestMessage(new HttpMethod(Method), Url);
            if (Account != null && Account.Properties.TryGetValue("access_token", out var token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var response = await OAuth2Authenticator.Http.SendAsync(request);
            return new Response(await response.Content.ReadAsStringAsync());
        }
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        /// <summary>The phone's browser, which opens a page; the platform sets it (stubs/Device).</summary>
        public static Action<Uri> Browser { get; set; }

        public void Login(Authenticator authenticator) => Browser(((OAuth2Authenticator)authenticator).GetInitialUrl());
    }
}
