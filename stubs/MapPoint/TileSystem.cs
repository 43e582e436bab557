// Stand-in for Microsoft.MapPoint.TileSystem (the Bing Maps tile-system sample class, not served by
// any registry here): GroundResolution, with the sample's Web Mercator formula.
namespace Microsoft.MapPoint
{
    using System;

    public static class TileSystem
    {
        private const double EarthRadius = 6378137;
        private const double MinLatitude = -85.05112878;
        private const double MaxLatitude = 85.05112878;

        /// <summary>
        /// Metres per pixel at a latitude and level of detail (1 to 23).
        /// </summary>
        public static double GroundResolution(double latitude, int levelOfDetail)
        {
            latitude = Math.Min(Math.Max(latitude, MinLatitude), MaxLatitude);
            return Math.Cos(latitude * Math.PI / 180) * 2 * Math.PI * EarthRadius / ((uint)256 << levelOfDetail);
        }
    }
}
