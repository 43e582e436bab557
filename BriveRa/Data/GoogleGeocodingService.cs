/*
 * Implements IGeocodingService with Google's JSON geocoding endpoint. Both lookups build a URL
 * from the configured GoogleApisBaseUrl, fetch and parse the reply in GetResultsAsync, and map
 * each result to an Address through its typed address_components.
 */
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BriveRa.Configuration;
using BriveRa.Extensions;
using BriveRa.Models;
using BriveRa.Models.Geo;
using Flurl;

namespace BriveRa.Data
{
    /// <summary>
    /// Geocoder over Google's geocoding web API, for devices without a platform geocoder.
    /// </summary>
    public class GoogleGeocodingService : IGeocodingService
    {
        /// <summary>
        /// One HttpClient is shared by every instance and call, so connections are reused.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Rebuilt on each access by appending maps/api/geocode/json to the base URL. Config must
        /// already be loaded, or reading GoogleApisBaseUrl throws NullReferenceException.
        /// </summary>
        private static Url GeocodeUrl => ConfigManager.Instance.Config.GoogleApisBaseUrl.AppendPathSegments("maps", "api", "geocode", "json");

        public async Task<ReverseGeocodingResponse> ReverseGeocode(GeoCoordinate coord)
        {
            // The invariant culture keeps the dot as the decimal separator on French devices. For
            // example, 45.15 and 1.53 give "45.15,1.53" rather than "45,15,1,53", which would not
            // parse as a coordinate pair.
            var latlng = string.Format(CultureInfo.InvariantCulture, "{0},{1}", coord.Latitude, coord.Longitude);
            var results = await GetResultsAsync(GeocodeUrl.SetQueryParam("latlng", latlng)).ConfigureAwait(false);
            // No match yields an empty address, as with the platform geocoder.
            return new ReverseGeocodingResponse(results.Select(ToAddress).FirstOrDefault() ?? new Address());
        }

        public async Task<GeoSearchResult> SuggestAddresses(string input, GeoCoordinate southWestBound = null, GeoCoordinate northEastBound = null)
        {
            var results = await GetResultsAsync(GeocodeUrl.SetQueryParam("address", input)).ConfigureAwait(false);
            // Every result is kept, in Google's order, and an empty array gives an empty list.
            return new GeoSearchResult(results.Select(ToAddress).ToList());
        }

        private static async Task<GoogleGeocodingResult[]> GetResultsAsync(Url url)
        {
            using (var response = await Client.GetAsync(url.ToString()).ConfigureAwait(false))
            {
                // A non-success HTTP status throws HttpRequestException, which reaches the caller
                // unchanged.
                response.EnsureSuccessStatusCode();
                var body = await response.Content.ReadAsAsync<GoogleReverseGeocodingResponse>().ConfigureAwait(false);
                // A null body or a null results array becomes an empty array, so callers never
                // have to handle null.
                return body?.results ?? new GoogleGeocodingResult[0];
            }
        }

        private static Address ToAddress(GoogleGeocodingResult result)
        {
            // Takes the first component whose types list contains the type, returning long_name
            // or, when asked, short_name. For example, country gives "France", or "FR" with
            // shortName. A missing component gives null.
            string Component(string type, bool shortName = false)
            {
                var component = result.address_components?.FirstOrDefault(c => c.types != null && c.types.Contains(type));
                return shortName ? component?.short_name : component?.long_name;
            }

            var location = result.geometry?.location;
            return new Address
            {
                PlaceId = result.place_id,
                Location = location == null ? new GeoCoordinate() : new GeoCoordinate(location.lat, location.lng),
                Type = result.types?.FirstOrDefault(),
                City = Component("locality"),
                Country = Component("country"),
                CountryCode = Component("country", true),
                County = Component("administrative_area_level_2"),
                HouseNumber = Component("street_number"),
                Postcode = Component("postal_code"),
                Road = Component("route"),
                State = Component("administrative_area_level_1"),
                Suburb = Component("sublocality"),
                FormattedByService = result.formatted_address
            };
        }
    }
}
