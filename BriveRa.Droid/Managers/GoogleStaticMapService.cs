/*
 * Downloads a map image from the Google Static Maps web API and decodes it into an Android Bitmap.
 * The constructor reads the API key from the application's manifest metadata and throws if it is
 * missing or blank, so a built instance always holds a key. GetMap clamps size and zoom to fixed
 * ranges, builds the query string, and either returns the decoded image or throws
 * GoogleStaticMapException carrying the response body. Failures in either step are logged and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using BriveRa.Configuration;
using BriveRa.Extensions;
using BriveRa.Models.Geo;
using NLog;

namespace BriveRa.Droid.Managers
{
    public class GoogleStaticMapService
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Clé affectée par https://console.developers.google.com/apis/credentials
		/// </summary>
		private readonly string ApiKey;

		/// <summary>
		/// Le nom de la clé utilisé dans le manifest AndroidManifest.xml
		/// </summary>
		private const string BundleKeyApiKey = "GoogleStaticMapApiKey";

		/// <summary>
		/// https://developers.google.com/maps/documentation/maps-static/intro#URL_Parameters
		/// </summary>
		private static string BaseUrl => ConfigManager.Instance.Config.GoogleApisBaseUrl + "/maps/api/staticmap";

		/// <summary>
		/// https://developers.google.com/maps/documentation/maps-static/intro#Zoomlevels
		/// </summary>
		private const float MinZoom = 14;

		/// <summary>
		/// Upper bound of the zoom clamp in GetMap, with MinZoom (14) as the lower bound.
		/// </summary>
		private const float MaxZoom = 19; // 20 est trop zoomé pour le service web

		public GoogleStaticMapService(Context context)
		{
			try
			{
				// Reads the manifest metadata through the package manager. Any failure here,
				// including a missing key, is logged and rethrown to the caller.
				var applicationInfo = context.PackageManager.GetApplicationInfo(context.PackageName, PackageInfoFlags.MetaData);
				var bundle = applicationInfo.MetaData;
				string apiKey = bundle.GetString(BundleKeyApiKey);
				if (string.IsNullOrWhiteSpace(apiKey))
				{
					throw new ArgumentNullException("La clé d'API pour le service Google Static Map est introuvable dans AndroidManifest.xml");
				}
				ApiKey = apiKey;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Erreur dans le construction de {nameof(GoogleStaticMapService)}.");
				throw;
			}
		}

		public async Task<Bitmap> GetMap(GeoCoordinate coord, int width, int height, float zoom /* google static map zoom level between 0 (the whole world) and 21+ (individual buildings) */)
		{
			// Width and height are each limited to 200–600 and zoom to 14–19 before rounding. For
			// example, width 800, height 300 and zoom 16.6 give size 600x300 and zoom 17.
			int boundedWidth = width.Clamp(200, 600);
			int boundedHeight = height.Clamp(200, 600);
			int boundedZoom = (int)Math.Round(zoom.Clamp(MinZoom, MaxZoom));

			// Becomes true when either dimension had to be clamped, which adds scale=2 to the
			// request; the 800x300 example above sets it.
			bool mustScale = width != boundedWidth || height != boundedHeight;

			// préparer les paramètres de requete
			List<KeyValuePair<string,string>> kvps = new List<KeyValuePair<string, string>>();

			// Invariant culture keeps '.' as the decimal separator; a locale using a comma would
			// otherwise corrupt the comma-separated center value.
			string latitudeStr = coord.Latitude.ToString(CultureInfo.InvariantCulture);
			string longitudeStr = coord.Longitude.ToString(CultureInfo.InvariantCulture);
			string zoomStr = boundedZoom.ToString(CultureInfo.InvariantCulture);
			kvps.Add(new KeyValuePair<string, string>("center", $"{latitudeStr},{longitudeStr}"));
			kvps.Add(new KeyValuePair<string, string>("key", ApiKey));
			kvps.Add(new KeyValuePair<string, string>("zoom", zoomStr));
			kvps.Add(new KeyValuePair<string, string>("size", $"{boundedWidth}x{boundedHeight}"));

			if (mustScale)
			{
				kvps.Add(new KeyValuePair<string, string>("scale", "2"));
			}

			// Mettre les paramètres dans la chaîne de requête
			string queryString = string.Join("&", kvps.Select(kvp => kvp.Key + "=" + kvp.Value));

			// Parameters appear in the order center, key, zoom, size, then scale when it was
			// added.
			string url = $"{BaseUrl}?{queryString}";

			try
			{
				// A new client is created for each call and disposed together with its response.
				using (HttpClient client = new HttpClient())
				{
					client.DefaultRequestHeaders.Accept.Clear();
					using (HttpResponseMessage httpResponse = await client.GetAsync(url).ConfigureAwait(false))
					{
						if (httpResponse.IsSuccessStatusCode)
						{
							// On a success status, the response body stream is decoded directly
							// into the returned bitmap.
							return await BitmapFactory.DecodeStreamAsync(await httpResponse.Content.ReadAsStreamAsync());
						}
						// On any other status, the response text becomes the exception message;
						// the catch below logs it and rethrows.
						throw new GoogleStaticMapException(await httpResponse.Content.ReadAsStringAsync());
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Erreur lors du téléchargement de la map static google.");
				throw;
			}
		}
	}

	/// <summary>
	/// Thrown by GetMap when the service answers with a non-success status, with the response body
	/// as the message.
	/// </summary>
	public class GoogleStaticMapException : Exception
	{
		public GoogleStaticMapException()
		{ }
		public GoogleStaticMapException(string message)
			:base(message)
		{ }
		public GoogleStaticMapException(string message, Exception innerException)
			: base(message, innerException)
		{

		}
	}
}
