using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BriveRa.Common.Authentication.Google;
using BriveRa.Authentication.Apple;
using Xamarin.Auth;

using Xamarin.Essentials;

namespace BriveRa.Utils
{
    /// <summary>
    /// Stores accounts as a JSON list under a key named by serviceId, with one list per key. Each
    /// Save reads, edits and writes back the whole list, so two concurrent saves to the same key
    /// can drop one of them.
    /// </summary>
    public static class SecureStorageAccountStore
    {
        /// <summary>
        /// An existing entry with the same Username is replaced rather than duplicated. The new
        /// account always ends up last in the list.
        /// </summary>
        public static async Task SaveAsync(Account account, string serviceId)
        {
            // Get any existing accounts for the service
            var existingAccounts = await FindAccountsForServiceAsync(serviceId).ConfigureAwait(false);

            // Remove any for this username
            existingAccounts.RemoveAll(a => a.Username == account.Username);

            // Add the new account
            existingAccounts.Add(account);

            // Save back to keychain
            var serializedAccounts = Newtonsoft.Json.JsonConvert.SerializeObject(existingAccounts);
            await SecureStorage.SetAsync(serviceId, serializedAccounts).ConfigureAwait(false);
        }

        /// <summary>
        /// Same pattern as SaveAsync, but entries are matched on DisplayName.
        /// </summary>
        public static async Task SaveAndroidAsync(AndroidUser account, string serviceId)
        {
            // Get any existing accounts for the service
            var existingAccounts = await FindAndroidAccountsForServiceAsync(serviceId).ConfigureAwait(false);

            // Remove any for this displayname
            existingAccounts.RemoveAll(a => a.DisplayName == account.DisplayName);

            // Add the new account
            existingAccounts.Add(account);

            // Save back to keychain
            var serializedAccounts = Newtonsoft.Json.JsonConvert.SerializeObject(existingAccounts);
            await SecureStorage.SetAsync(serviceId, serializedAccounts).ConfigureAwait(false);
        }

        /// <summary>
        /// Same pattern as SaveAsync, but entries are matched on Email.
        /// </summary>
        public static async Task SaveAppleAsync(AppleUser account, string serviceId)
        {
            // Get any existing accounts for the service
            var existingAccounts = await FindAppleAccountsForServiceAsync(serviceId).ConfigureAwait(false);

            // Remove any for this email
            existingAccounts.RemoveAll(a => a.Email == account.Email);

            // Add the new account
            existingAccounts.Add(account);

            // Save back to keychain
            var serializedAccounts = Newtonsoft.Json.JsonConvert.SerializeObject(existingAccounts);
            await SecureStorage.SetAsync(serviceId, serializedAccounts).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes a single flag under the fixed key "disconnected", shared by every service id. The
        /// account argument is not read.
        /// </summary>
        public static async Task DisconnectAppleUser(Account account)
        {
            await SecureStorage.SetAsync("disconnected", "true").ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null when the flag has never been set or has been removed.
        /// </summary>
        public static async Task<string> FindAppleUserState()
        {
            return await SecureStorage.GetAsync("disconnected").ConfigureAwait(true);
        }

        public static void RemoveAppleUserState()
        {
            SecureStorage.Remove("disconnected");
        }

        /// <summary>
        /// When nothing is stored, the value is null and the deserializer throws, so the catch
        /// yields an empty list. A first save therefore starts from an empty list.
        /// </summary>
        public static async Task<List<Account>> FindAccountsForServiceAsync(string serviceId)
        {
            var serializedAccounts = await SecureStorage.GetAsync(serviceId).ConfigureAwait(false);

            // Old code could have stored a bad value
            List<Account> accounts;
            try
            {
                accounts = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Account>>(serializedAccounts);
            }
            catch
            {
                accounts = new List<Account>();
            }

            return accounts;
        }

        /// <summary>
        /// Reads the same kind of JSON list as FindAccountsForServiceAsync, typed as AndroidUser.
        /// </summary>
        public static async Task<List<AndroidUser>> FindAndroidAccountsForServiceAsync(string serviceId)
        {
            var serializedAccounts = await SecureStorage.GetAsync(serviceId).ConfigureAwait(false);

            // Old code could have stored a bad value
            List<AndroidUser> accounts;
            try
            {
                accounts = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AndroidUser>>(serializedAccounts);
            }
            catch
            {
                accounts = new List<AndroidUser>();
            }

            return accounts;
        }

        /// <summary>
        /// Reads the same kind of JSON list as FindAccountsForServiceAsync, typed as AppleUser.
        /// </summary>
        public static async Task<List<AppleUser>> FindAppleAccountsForServiceAsync(string serviceId)
        {
            var serializedAccounts = await SecureStorage.GetAsync(serviceId).ConfigureAwait(false);

            // Old code could have stored a bad value
            List<AppleUser> accounts;
            try
            {
                accounts = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AppleUser>>(serializedAccounts);
            }
            catch
            {
                accounts = new List<AppleUser>();
            }

            return accounts;
        }
    }
}
