/*
 * Mirrors the JSON body of a Google reverse geocoding reply: a status plus result entries. Each
 * entry has address components, a formatted address, a place id, type tags and a geometry. The
 * geometry holds a point location, a viewport and optional bounds. Property names keep the reply's
 * snake_case field names. Viewport and bounds use separate but identically shaped corner classes,
 * and every coordinate is held as a float.
 */
namespace BriveRa.Models.Geo
{
    public class GoogleReverseGeocodingResponse
    {
        public GoogleGeocodingResult[] results { get; set; }
        public string status { get; set; }
    }

    public class GoogleGeocodingResult
    {
        public AddressComponents[] address_components { get; set; }
        public string formatted_address { get; set; }
        public Geometry geometry { get; set; }
        public string place_id { get; set; }
        public string[] types { get; set; }
    }

    public class Geometry
    {
        public Location location { get; set; }
        public string location_type { get; set; }
        public Viewport viewport { get; set; }
        public Bounds bounds { get; set; }
    }

    public class Location
    {
        public float lat { get; set; }
        public float lng { get; set; }
    }

    public class Viewport
    {
        public Northeast northeast { get; set; }
        public Southwest southwest { get; set; }
    }

    public class Northeast
    {
        public float lat { get; set; }
        public float lng { get; set; }
    }

    public class Southwest
    {
        public float lat { get; set; }
        public float lng { get; set; }
    }

    public class Bounds
    {
        public Northeast1 northeast { get; set; }
        public Southwest1 southwest { get; set; }
    }

    public class Northeast1
    {
        public float lat { get; set; }
        public float lng { get; set; }
    }

    public class Southwest1
    {
        public float lat { get; set; }
        public float lng { get; set; }
    }

    public class AddressComponents
    {
        public string long_name { get; set; }
        public string short_name { get; set; }
        public string[] types { get; set; }
    }

}
