/*
 * Turns a GeoreportPointDTO into a GeoreportPoint, passing longitude before latitude; a null input
 * yields a parameterless GeoreportPoint instead of throwing.
 */
using Ralvaza.Open311.Models.Georeport;

namespace Ralvaza.Open311.Models.Extensions
{
    public static class ConversionExtensions
    {
        public static GeoreportPoint ToGeoreportPoint(this GeoreportPointDTO point)
        {
            if (point == null)
                return new GeoreportPoint();
            return new GeoreportPoint(point.Longitude, point.Latitude);
        }
    }
}
