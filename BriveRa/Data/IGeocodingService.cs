using System.Threading.Tasks;
using BriveRa.Models;
using BriveRa.Models.Geo;

namespace BriveRa.Data
{
    /// <summary>
    /// Address lookups for the map and the new-report form.
    /// </summary>
    public interface IGeocodingService
    {
        Task<ReverseGeocodingResponse> ReverseGeocode(GeoCoordinate coord);

        Task<GeoSearchResult> SuggestAddresses(string input, GeoCoordinate southWestBound = null, GeoCoordinate northEastBound = null);
    }
}
