// Stand-in for Mono.Android's Android.Locations: locations, the location manager and the Geocoder
// (which asks the geocoding route of the Google APIs the device points at).
namespace Android.Locations
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Android.Content;
    using AndroidStandIn;
    using Newtonsoft.Json.Linq;

    public class Location : Java.Lang.Object
    {
        public Location(string provider) => Provider = provider;

        public string Provider { get; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public float Accuracy { get; set; }

        public long Time { get; set; }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        /// <summary>
        /// The provider name is ignored: gps and network report the same device-wide flag, whereas
        /// Android answers for each provider.
        /// </summary>
        public bool IsProviderEnabled(string provider) => Device.LocationEnabled;
    }

    public class Address : Java.Lang.Object
    {
        public bool HasLatitude { get; internal set; }

        public bool HasLongitude { get; internal set; }

        public double Latitude { get; internal set; }

        public double Longitude { get; internal set; }

        public string FeatureName { get; internal set; }

        public string Thoroughfare { get; internal set; }

        public string SubThoroughfare { get; internal set; }

        public string Locality { get; internal set; }

        public string PostalCode { get; internal set; }

        public string CountryName { get; internal set; }

        public string CountryCode { get; internal set; }

        internal string Line { get; set; }

        public string GetAddressLine(int index) => index == 0 ? Line : null;
    }

    public sealed class Geocoder : Java.Lang.Object
    {
        public Geocoder(Context context)
        {
        }

        public static bool IsPresent => Device.GeocoderPresent;

        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults) =>
            Task.Run(() => Ask(new Dictionary<string, string> { ["latlng"] = string.Format(CultureInfo.InvariantCulture, "{0},{1}", latitude, longitude) }, maxResults));

        public Task<IList<Address>> GetFromLocationNameAsync(string locationName, int maxResults) =>
            Task.Run(() => Ask(new Dictionary<string, string> { ["address"] = locationName }, maxResults));

        private static IList<Address> Ask(Dictionary<string, string> query, int maxResults)
        {
            JObject json;
            try
            {
                json = Device.GetGoogleApi("/maps/api/geocode/json", query);
            }
            catch (System.Exception e)
            {
                // Every failure of the request comes out as Java.Lang.Exception, where Android's
                // Geocoder throws an IOException.
                throw new Java.Lang.Exception("Service not Available", e);
            }

            return ((JArray)json["results"] ?? new JArray()).Take(maxResults).Select(ToAddress).ToList();
        }

        private static Address ToAddress(JToken result)
        {
            string Part(string type, string name = "long_name") =>
                (string)result["address_components"]?.FirstOrDefault(c => c["types"]?.Any(t => (string)t == type) == true)?[name];
            var location = result["geometry"]?["location"];
            return new Address
            {
                HasLatitude = location != null,
                HasLongitude = location != null,
                Latitude = (double?)location?["lat"] ?? 0,
                Longitude = (double?)location?["lng"] ?? 0,
                FeatureName = Part("street_number") ?? Part("route"),
                SubThoroughfare = Part("street_number"),
                Thoroughfare = Part("route"),
                Locality = Part("locality"),
                PostalCode = Part("postal_code"),
                CountryName = Part("country"),
                CountryCode = Part("country", "short_name"),
                Line = (string)result["formatted_address"],
            };
        }
    }
}
