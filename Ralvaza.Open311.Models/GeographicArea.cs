/*
 * A named area whose shape is a GeoJSON polygon, with a bounding box worked out from that polygon.
 */
namespace Ralvaza.Open311.Models
{
    using GeoJSON.Net.Geometry;
    using System.Linq;

    public class GeographicArea
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public Polygon Polygon { get; set; }

        /// <summary>
        /// Computed on each read from the first ring of the polygon only. For example, the points
        /// (10, 50), (12, 48) and (11, 49) give { 10, 48, 12, 50 }, in the order min longitude, min
        /// latitude, max longitude, max latitude. A missing polygon or an empty ring gives an empty
        /// array rather than null.
        /// </summary>
        public double[] BoundingBox
        {
            get
            {
                var lineString = this.Polygon?.Coordinates?.FirstOrDefault()?.Coordinates;

                if (lineString == null || lineString.Count == 0)
                {
                    return new double[] { };
                }

                var lngs = lineString.Select(p => p.Longitude);
                var minlng = lngs.Min();
                var maxlng = lngs.Max();

                var lats = lineString.Select(p => p.Latitude);
                var minlat = lats.Min();
                var maxlat = lats.Max();

                return new[] { minlng, minlat, maxlng, maxlat };
            }
        }
    }
}
