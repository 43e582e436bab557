/*
 * Describes one georeport endpoint for a tenant, with its URL, specification, type, response
 * formats, locales, logo, map location and display options.
 */
namespace Ralvaza.Open311.Models.Georeport
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class GeoreportEndpoint
    {
        /// <summary>
        /// Both lists start empty, so a new endpoint serializes with empty formats and locales
        /// rather than null.
        /// </summary>
        public GeoreportEndpoint()
        {
            this.formats = new List<GeoreportResponseMediaType>();
            this.locales = new List<string>();
        }

        public string tenant_id { get; set; }

        public string name { get; set; }

        public string description { get; set; }

        public string specification { get; set; }

        public string url { get; set; }

        /// <summary>
        /// Nullable, so an endpoint can carry no changeset time.
        /// </summary>
        public DateTime? changeset { get; set; }

        /// <summary>
        /// Json.NET writes the endpoint type by member name instead of its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public GeoreportEndpointType type { get; set; }

        /// <summary>
        /// With XmlSerializer, each entry is written as a format element inside formats.
        /// </summary>
        [XmlArrayItem("format")]
        public List<GeoreportResponseMediaType> formats { get; set; }

        public List<string> locales { get; set; }

        public string logo_url { get; set; }

        public GeoreportPoint location { get; set; }

        /// <summary>
        /// Nullable, so no duration can be given. This class sets no unit.
        /// </summary>
        public int? closed_request_display_duration { get; set; }

        public bool current_user_requests_only { get; set; }
    }
}
