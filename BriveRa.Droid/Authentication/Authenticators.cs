/*
 * Connects the three sign-in flows to their listeners. Each flow saves the account it obtained
 * into SecureStorageAccountStore under the provider's name, the key AccountManager reads, before
 * it tells the listener it has completed. Google's result arrives as a device user through
 * GoogleAuthenticator.OnAuthenticationCompleted. Twitter and Facebook build Xamarin.Auth OAuth 1
 * and OAuth 2 authenticators, whose Completed and Error events AccountCompletion hooks once, at
 * construction.
 */
using System;
using BriveRa.Authentication.Common.Enums;
using BriveRa.Common.Authentication.Google;
using BriveRa.Utils;
using Xamarin.Auth;

namespace BriveRa.Authentication.Google
{
    public class GoogleOAuthToken
    {
    }

    public interface IGoogleAuthentication
    {
        void OnAuthenticationCompleted(GoogleOAuthToken token);

        void OnAuthenticationFailed(string message, Exception exception);

        void OnAuthenticationCanceled();
    }

    /// <summary>
    /// Keeps the account Google Sign-In gives back and hands the result to its listener.
    /// </summary>
    public class GoogleAuthenticator
    {
        private readonly IGoogleAuthentication _listener;

        public GoogleAuthenticator(IGoogleAuthentication listener)
        {
            _listener = listener;
        }

        /// <summary>
        /// Because this is async void, the caller cannot await it or see its exceptions, so the try
        /// block catches a save failure and reports it through OnAuthenticationFailed instead. The
        /// listener hears of success only after the save has finished.
        /// </summary>
        public async void OnAuthenticationCompleted(string idToken, AndroidUser user)
        {
            try
            {
                await SecureStorageAccountStore.SaveAndroidAsync(user, nameof(Provider.Google));
                _listener.OnAuthenticationCompleted(new GoogleOAuthToken());
            }
            catch (Exception e)
            {
                _listener.OnAuthenticationFailed(e.Message, e);
            }
        }
    }
}

namespace BriveRa.Authentication.Twitter
{
    public class TwitterOAuthToken
    {
    }

    public interface ITwitterAuthentication
    {
        void OnAuthenticationCompleted(TwitterOAuthToken token);

        void OnAuthenticationFailed(string message, Exception exception);

        void OnAuthenticationCanceled();
    }

    /// <summary>
    /// Twitter's OAuth 1 sign-in; the account it gives back is kept and the result handed to the
    /// listener.
    /// </summary>
    public class TwitterAuthenticator
    {
        private readonly OAuth1Authenticator _authenticator;

        public TwitterAuthenticator(string consumerKey, string consumerSecret, string redirectUrl, ITwitterAuthentication listener)
        {
            // These are Twitter's three fixed OAuth 1 endpoints. redirectUrl must be an absolute
            // URI, or the Uri constructor throws UriFormatException before any event is hooked.
            _authenticator = new OAuth1Authenticator(consumerKey, consumerSecret,
                new Uri("https://api.twitter.com/oauth/request_token"),
                new Uri("https://api.twitter.com/oauth/authorize"),
                new Uri("https://api.twitter.com/oauth/access_token"),
                new Uri(redirectUrl));
            // The completion callback wraps the listener so that it gets a new TwitterOAuthToken.
            // Failures and cancels go straight to the listener's own methods.
            AccountCompletion.Attach(_authenticator, Provider.Twitter, () => listener.OnAuthenticationCompleted(new TwitterOAuthToken()), listener.OnAuthenticationFailed, listener.OnAuthenticationCanceled);
        }

        public OAuth1Authenticator GetAuthenticator() => _authenticator;
    }
}

namespace BriveRa.Authentication.Facebook
{
    public class FacebookOAuthToken
    {
    }

    public interface IFacebookAuthentication
    {
        void OnAuthenticationCompleted(FacebookOAuthToken token);

        void OnAuthenticationFailed(string message, Exception exception);

        void OnAuthenticationCanceled();
    }

    /// <summary>
    /// Facebook's OAuth 2 sign-in; the account it gives back is kept and the result handed to the
    /// listener.
    /// </summary>
    public class FacebookAuthenticator
    {
        private readonly OAuth2Authenticator _authenticator;

        public FacebookAuthenticator(string appId, string scope, string redirectUrl, IFacebookAuthentication listener)
        {
            // Only the authorize URL is given, with no access-token URL. In Xamarin.Auth this
            // constructor uses the implicit flow, where the token comes back in the redirect.
            _authenticator = new OAuth2Authenticator(appId, scope, new Uri("https://www.facebook.com/dialog/oauth/"), new Uri(redirectUrl));
            AccountCompletion.Attach(_authenticator, Provider.Facebook, () => listener.OnAuthenticationCompleted(new FacebookOAuthToken()), listener.OnAuthenticationFailed, listener.OnAuthenticationCanceled);
        }

        public OAuth2Authenticator GetAuthenticator() => _authenticator;
    }
}

namespace BriveRa.Authentication
{
    /// <summary>
    /// Shared by the Twitter and Facebook authenticators, so both save and report the same way. The
    /// key is provider.ToString(), the same name AccountManager looks up and Logout removes.
    /// </summary>
    internal static class AccountCompletion
    {
        /// <summary>
        /// Keeps the account an OAuth sign-in completes with under the provider's name, then calls
        /// back.
        /// </summary>
        public static void Attach(Authenticator authenticator, Provider provider, Action completed, Action<string, Exception> failed, Action canceled)
        {
            // Xamarin.Auth also raises Completed when the user backs out, with IsAuthenticated
            // false. That case is reported as a cancel, and nothing is saved.
            authenticator.Completed += async (sender, e) =>
            {
                if (!e.IsAuthenticated)
                {
                    canceled();
                    return;
                }

                // completed runs only after the save, so a profile lookup started from the
                // callback finds the new account.
                await SecureStorageAccountStore.SaveAsync(e.Account, provider.ToString());
                completed();
            };
            // Errors from the flow reach failed with their own message and exception.
            authenticator.Error += (sender, e) => failed(e.Message, e.Exception);
        }
    }
}
