// Stand-in for Xamarin.Auth (not served here): the account the app stores, and the OAuth authenticators
// whose sign-in page is an outside activity that the device completes with an account.
namespace Xamarin.Auth
{
    using System;
    using System.Collections.Generic;
    using global::Android.Content;

    public class Account
    {
        public Account()
        {
        }

        public Account(string username) => Username = username;

        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties);
        }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public static class CustomTabsConfiguration
    {
        public static string CustomTabsClosingMessage { get; set; } = "Closing Custom Tabs";
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) => Account = account;
        public bool IsAuthenticated => Account != null;

        public Account Account { get; }
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message) => Message = message;
        public AuthenticatorErrorEventArgs(Exception exception) : this(exception.Message) => Exception = exception;

        public string Message { get; }

        public Exception Exception { get; }
    }

    public abstract class Authenticator
    {
        internal const string IntentExtra = "xamarin.auth.authenticator";
        private static readonly Dictionary<string, Authenticator> Started = new Dictionary<string, Authenticator>();
        private readonly string key = Guid.NewGuid().ToString("N");
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        public string Title { get; set; }

        public bool HasCompleted { get; private set; }

        /// <summary>The sign-in page as an outside activity: a VIEW intent on the authorize URL, naming this authenticator.</summary>
        public Intent GetUI(Context context)
        {
            lock (Started)
            {
                Started[key] = this;
            }

            // Unlike Xamarin.Auth, whose intent opens its own web view or Custom Tabs activity,
            // this stub leaves the page to whatever activity handles a VIEW intent.
            return new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(AuthorizeUrl.AbsoluteUri)).PutExtra(IntentExtra, key);
        }

        public virtual void OnSucceeded(Account account)
        {
            HasCompleted = true;
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }

        public void OnSucceeded(string username, IDictionary<string, string> accountProperties) => OnSucceeded(new Account(username, accountProperties));

        public virtual void OnCancelled()
        {
            HasCompleted = true;
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
        }

        public virtual void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
        public virtual void OnError(Exception ex) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(ex));

        /// <summary>The authenticator whose sign-in page <paramref name="intent"/> shows (null for any other intent).</summary>
        internal static Authenticator FromIntent(Intent intent)
        {
            var key = intent?.GetStringExtra(IntentExtra);
            lock (Started)
            {
                return key != null && Started.TryGetValue(key, out var found) ? found : null;
            }
        }

        internal abstract Uri AuthorizeUrl { get; }
    }

    public abstract class WebAuthenticator : Authenticator
    {
    }

    public class OAuth1Authenticator : WebAuthenticator
    {
        /// <summary>
        /// Unlike Xamarin.Auth, getUsernameAsync is ignored and no request token is fetched, so
        /// AuthorizeUrl is the given authorizeUrl unchanged, with no oauth_token added.
        /// </summary>
        public OAuth1Authenticator(string consumerKey, string consumerSecret, Uri requestTokenUrl, Uri authorizeUrl, Uri accessTokenUrl, Uri callbackUrl, object getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            ConsumerKey = consumerKey;
            ConsumerSecret = consumerSecret;
            RequestTokenUrl = requestTokenUrl;
            AuthorizeUrlValue = authorizeUrl;
            AccessTokenUrl = accessTokenUrl;
            CallbackUrl = callbackUrl;
            IsUsingNativeUI = isUsingNativeUI;
        }

        public string ConsumerKey { get; }

        public string ConsumerSecret { get; }

        public Uri RequestTokenUrl { get; }

        public Uri AccessTokenUrl { get; }

        public Uri CallbackUrl { get; }

        public bool IsUsingNativeUI { get; }

        internal override Uri AuthorizeUrl => AuthorizeUrlValue;

        private Uri AuthorizeUrlValue { get; }
    }

    public class OAuth2Authenticator : WebAuthenticator
    {
        /// <summary>
        /// getUsernameAsync is ignored here, whereas Xamarin.Auth calls it after sign-in to fill in
        /// the account's username.
        /// </summary>
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl, object getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            ClientId = clientId;
            Scope = scope;
            AuthorizeUrlValue = authorizeUrl;
            RedirectUrl = redirectUrl;
            IsUsingNativeUI = isUsingNativeUI;
        }

        public string ClientId { get; }

        public string Scope { get; }

        public Uri RedirectUrl { get; }

        public bool IsUsingNativeUI { get; }

        internal override Uri AuthorizeUrl
        {
            get
            {
                var separator = AuthorizeUrlValue.Query.Length > 0 ? "&" : "?";
                return new Uri(AuthorizeUrlValue.AbsoluteUri + separator + "client_id=" + Uri.EscapeDataString(ClientId ?? string.Empty) + "&redirect_uri=" +
                    Uri.EscapeDataString(RedirectUrl?.AbsoluteUri ?? string.Empty) + "&response_type=token&scope=" + Uri.EscapeDataString(Scope ?? string.Empty));
            }
        }

        private Uri AuthorizeUrlValue { get; }
    }
}
