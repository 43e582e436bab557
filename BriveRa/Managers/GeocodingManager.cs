using System;
using System.Threading;
using System.Threading.Tasks;
using BriveRa.Data;
using BriveRa.Models;
using BriveRa.Models.Geo;

namespace BriveRa.Managers
{
    /// <summary>
    /// Manager to wrap GeocodingService calls.
    /// </summary>
    public class GeocodingManager
    {
        IGeocodingService _service;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeocodingManager"/> class.
        /// </summary>
        /// <param name="service">Service.</param>
        public GeocodingManager(IGeocodingService service)
        {
            // Fails at construction so later calls can dereference the service without checks.
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            this._service = service;
        }

        /// <summary>
        /// Gets address suggestions for a given hint.
        /// </summary>
        /// <param name="hint">String contains address hint.</param>
        /// <param name="southWestBound">South west bound coordinates.</param>
        /// <param name="northEastBound">North east bound coordinates.</param>
        public async Task<GeoSearchResult> SuggestAddresses(string hint, GeoCoordinate southWestBound = null, GeoCoordinate northEastBound = null)
        {
            return await this._service.SuggestAddresses(hint, southWestBound, northEastBound);
        }

        /// <summary>
        /// Converts the provides coordinates to the address.
        /// </summary>
        /// <param name="coord">Coord.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public async Task<Address> ReverseGeocodeAsync(GeoCoordinate coord, CancellationToken cancellationToken)
        {
            // The token is not passed to the service; it is only checked after the response
            // arrives, so a cancelled lookup still waits for the network call and then throws.
            var response = await this._service.ReverseGeocode(coord).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            return response.Address;
        }
    }
}
