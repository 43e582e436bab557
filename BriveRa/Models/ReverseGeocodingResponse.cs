/*
 * Holds one Address in a readonly field that only the constructor sets.
 */
namespace BriveRa.Models
{
    public class ReverseGeocodingResponse
    {
        readonly public Address Address;

        public ReverseGeocodingResponse(Address address)
        {
            Address = address;
        }
    }
}
