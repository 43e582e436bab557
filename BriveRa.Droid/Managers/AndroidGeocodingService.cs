/*
 * Implements IGeocodingService over Android's platform Geocoder, handling reverse geocoding and
 * address suggestions but not forward geocoding. Both supported lookups convert each platform
 * Address into the app's Address model through ToAddress. Only location, city, country, country
 * code, house number, postcode and road are filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using BriveRa.Data;
using BriveRa.Models;
using BriveRa.Models.Geo;
using Address = Android.Locations.Address;

namespace BriveRa.Droid.Managers
{
    /// <summary>
    /// Géocoder basé sur les services Google Play.
    /// Manuel : https://developer.android.com/reference/android/location/Geocoder
    /// Wrapper : https://docs.microsoft.com/fr-ca/xamarin/android/platform/maps-and-location/geocoding
    /// </summary>
	public class AndroidGeocodingService : IGeocodingService
	{
		private Geocoder _geocoder;

		public AndroidGeocodingService(Context context)
		{
			// Construction fails outright on devices with no geocoder backend, so whoever creates
			// this service has to handle InvalidOperationException.
			if (!Geocoder.IsPresent)
			{
				throw new InvalidOperationException("Le service geocoder n'est pas disponible sur cet appareil");
			}
			_geocoder = new Geocoder(context);
		}

		public Task<ForwardGeocodingResponse> ForwardGeocode(string address)
		{
			// Every call throws; forward geocoding has to come from another IGeocodingService
			// implementation.
			throw new NotSupportedException("Le géocodage direct n'est pas pris en charge par ce service.");
		}

		public async Task<ReverseGeocodingResponse> ReverseGeocode(GeoCoordinate coord)
		{
			// Only one match is asked for. With no match, the result wraps an Address with default
			// fields rather than null.
			IList<Address> addresses = await _geocoder.GetFromLocationAsync(coord.Latitude, coord.Longitude, maxResults: 1);
			if (addresses.Any())
			{
				Address address = addresses[0];
				return new ReverseGeocodingResponse(ToAddress(address));
			}
			return new ReverseGeocodingResponse(new BriveRa.Models.Address());
		}

		public async Task<GeoSearchResult> SuggestAddresses(string input, GeoCoordinate southWestBound = null, GeoCoordinate northEastBound = null)
		{
			// Returns up to 10 matches, each converted in the order the platform returns them.
			IList<Address> addresses = await _geocoder.GetFromLocationNameAsync(input, maxResults: 10);
			return new GeoSearchResult(addresses.Select(a => ToAddress(a)).ToList());
		}

		private BriveRa.Models.Address ToAddress(Address address)
		{
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			GeoCoordinate geoCoord = null;
			// Coordinates are copied only when both latitude and longitude are present; otherwise
			// a default GeoCoordinate is used.
			if (address.HasLatitude && address.HasLongitude)
			{
				geoCoord = new GeoCoordinate(address.Latitude, address.Longitude);
			}
			else
			{
				geoCoord = new GeoCoordinate();
			}

			// Fields with no counterpart in the platform Address are set to null.
			return new BriveRa.Models.Address
			{
				Location = geoCoord,
				Type = null,
				City = address.Locality,
				Country = address.CountryName,
				CountryCode = address.CountryCode,
				HouseNumber = address.SubThoroughfare,
				Postcode = address.PostalCode,
				Residential = null,
				Road = address.Thoroughfare,
				State = null,
				Suburb = null
			};
		}
	}
}
