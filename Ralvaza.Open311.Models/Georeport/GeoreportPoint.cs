/*
 * A point in GeoJSON style: a type tag that is always set to Point by the constructors and a
 * coordinates array.
 */
namespace Ralvaza.Open311.Models.Georeport
{
    using System.Xml.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class GeoreportPoint
    {
        public GeoreportPoint()
        {
            this.type = GeoreportPointType.Point;
            // Two zeros, so a default point sits at longitude 0, latitude 0.
            this.coordinates = new double[2];
        }

        /// <summary>
        /// The range is not checked. The order is longitude first, then latitude, so (Long: 5, lat:
        /// 45) stores { 5, 45 }.
        /// </summary>
        public GeoreportPoint(double Long, double lat)
        {
            this.type = GeoreportPointType.Point;
            this.coordinates = new double[] { Long, lat };
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public GeoreportPointType type { get; set; }

        public double[] coordinates { get; set; }
    }
}
