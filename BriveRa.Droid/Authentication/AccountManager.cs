/*
 * Rebuilds the signed-in user's profile from the accounts that the sign-in flows saved under each
 * provider's name, caches it in CurrentAccountProfileProvider, and clears both on logout.
 * GetAccountProfileFromProvider checks the Google store first, then Twitter, then Facebook, and
 * keeps the first account it finds. Logout removes the entry named after each provider and drops
 * the cache, so the next uncached lookup returns null until someone signs in again. The lookup
 * names must match the names the authenticators save under, or a stored account is never found.
 */
using System.Linq;
using System.Threading.Tasks;
using BriveRa.Authentication.Common.Enums;
using BriveRa.Utils;
using Xamarin.Essentials;

namespace BriveRa.Authentication.Common.Enums
{
    public enum Provider
    {
        Facebook,
        Google,
        Twitter
    }
}

namespace BriveRa.Authentication.Common
{
    public class AccountProfile
    {
        public string Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string Picture { get; set; }

        public Provider Provider { get; set; }
    }

    public interface IAccountProfileProvider
    {
        AccountProfile GetAccountProfile();
    }

    /// <summary>
    /// Client of the account service; the app calls none of its members.
    /// </summary>
    public class AccountService
    {
    }

    /// <summary>
    /// The signed-in account: each authenticator keeps the provider's account with
    /// SecureStorageAccountStore under the provider's name, and the profile is rebuilt from it.
    /// </summary>
    public class AccountManager
    {
        public AccountManager(AccountService service, string tenantsServiceUri, string accountServiceUri, string accountServiceCallbackUri, string serviceAccountCallbackPath)
        {
        }

        /// <summary>
        /// Null while nobody is signed in.
        /// </summary>
        public IAccountProfileProvider CurrentAccountProfileProvider { get; private set; }

        /// <summary>
        /// With refresh false and a cached profile, storage is not read at all; otherwise the
        /// stores are read again and the cache is replaced, with null when no account is stored.
        /// </summary>
        public async Task<IAccountProfileProvider> GetAccountProfileFromProvider(bool refresh)
        {
            if (!refresh && CurrentAccountProfileProvider != null)
            {
                return CurrentAccountProfileProvider;
            }

            AccountProfile profile = null;
            // nameof(Provider.Google) is "Google", the same key Logout removes. If several Google
            // accounts are stored, only the last one counts.
            var google = (await SecureStorageAccountStore.FindAndroidAccountsForServiceAsync(nameof(Provider.Google)).ConfigureAwait(false)).LastOrDefault();
            if (google != null)
            {
                profile = new AccountProfile { Id = google.Id, FirstName = google.GivenName, LastName = google.FamilyName, Email = google.Email, Picture = google.PhotoUrl, Provider = Provider.Google };
            }

            foreach (var provider in new[] { Provider.Twitter, Provider.Facebook })
            {
                // Once a profile is set, the lookup is skipped, so Twitter beats Facebook. For
                // example, with both stored, the profile is Twitter's.
                var account = profile == null ? (await SecureStorageAccountStore.FindAccountsForServiceAsync(provider.ToString()).ConfigureAwait(false)).LastOrDefault() : null;
                if (account != null)
                {
                    account.Properties.TryGetValue("id", out var id);
                    account.Properties.TryGetValue("first_name", out var firstName);
                    account.Properties.TryGetValue("last_name", out var lastName);
                    account.Properties.TryGetValue("email", out var email);
                    account.Properties.TryGetValue("picture", out var picture);
                    // Properties missing from the stored account stay null, and Id falls back to
                    // the account's Username when the provider gave no "id".
                    profile = new AccountProfile { Id = id ?? account.Username, FirstName = firstName, LastName = lastName, Email = email, Picture = picture, Provider = provider };
                }
            }

            CurrentAccountProfileProvider = profile == null ? null : new StoredAccountProfileProvider(profile);
            return CurrentAccountProfileProvider;
        }

        public void Logout()
        {
            foreach (var provider in new[] { Provider.Google, Provider.Twitter, Provider.Facebook })
            {
                // This needs no await, so the cache is cleared right after the three removals are
                // requested.
                SecureStorage.Remove(provider.ToString());
            }

            CurrentAccountProfileProvider = null;
        }

        /// <summary>
        /// Hands back the same profile object on every call; a later lookup makes a new wrapper
        /// rather than changing this one.
        /// </summary>
        private class StoredAccountProfileProvider : IAccountProfileProvider
        {
            private readonly AccountProfile _profile;

            public StoredAccountProfileProvider(AccountProfile profile)
            {
                _profile = profile;
            }

            public AccountProfile GetAccountProfile() => _profile;
        }
    }
}
