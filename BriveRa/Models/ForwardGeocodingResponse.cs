/*
 * Declares an empty type with no members beyond a parameterless constructor.
 */
namespace BriveRa.Models
{
    public class ForwardGeocodingResponse
    {
        public ForwardGeocodingResponse()
        {

        }
    }
}
