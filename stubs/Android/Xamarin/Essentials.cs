// Stand-in for Xamarin.Essentials' Platform and SecureStorage (its served build throws off-device): the
// secure values are kept in a JSON file in the stand-in device's data folder.
namespace Xamarin.Essentials
{
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    public static class SecureStorage
    {
        private static readonly object Gate = new object();
        private static string FilePath => Path.Combine(AndroidStandIn.Device.DataDirectory, "secure_storage.json");

        public static Task<string> GetAsync(string key)
        {
            lock (Gate)
            {
                return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
            }
        }

        /// <summary>
        /// Xamarin.Essentials throws ArgumentNullException for a null value; this stub stores the
        /// null.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            lock (Gate)
            {
                var values = Load();
                values[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }

            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (Gate)
            {
                var values = Load();
                var removed = values.Remove(key);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
                return removed;
            }
        }

        private static Dictionary<string, string> Load() =>
            File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
    }

    public static class Platform
    {
        /// <summary>
        /// Empty here, while the library's Init records the activity and follows its lifecycle for
        /// other Essentials calls.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
        }
    }
}
