/*
 * Holds the settings for a discovery response: contact, key service, specification link and the
 * response formats offered.
 */
namespace Ralvaza.Open311.Models
{
    using System.Collections.Generic;

    public class DiscoveryConfigDTO
    {
        public DiscoveryConfigDTO()
        {
            this.formats = new List<GeoreportResponseMediaTypeDTO>();
        }

        /// <summary>
        /// A readonly public field, fixed for every instance; Json.NET serializes public fields, so
        /// it goes out with the other values.
        /// </summary>
        public readonly string ConfigId = "DiscoveryConfig";

        public string Contact { get; set; }

        public string KeyService { get; set; }

        public string SpecificationUrl { get; set; }

        public List<GeoreportResponseMediaTypeDTO> formats { get; set; }
    }
}
