/*
 * Pairs an address text with coordinates, both fixed by the constructor: Address has only a getter
 * over a private field, and Coordinates is readonly.
 */
using BriveRa.Models.Geo;

namespace BriveRa.Models
{
    public class RequestLocation
    {
        private string _address;
        public string Address
        {
            get { return _address; }
        }

        public readonly GeoCoordinate Coordinates;

        public RequestLocation(string address, GeoCoordinate coordinates)
        {
            _address = address;
            Coordinates = coordinates;
        }
    }
}
