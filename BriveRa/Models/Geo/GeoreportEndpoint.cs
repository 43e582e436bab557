/*
 * Describes one Georeport endpoint as listed in a discovery document: name, base url, supported
 * locales, media formats and type. XML serialization names each format element "format", and JSON
 * serialization writes type as its enum name rather than a number.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Ralvaza.Open311.Models.Georeport;

namespace BriveRa.Models.Geo
{
    public class GeoreportEndpoint
    {
        public DateTime? changeset { get; set; }
        public string description { get; set; }
        [XmlArrayItem("format")]
        public List<GeoreportResponseMediaType> formats { get; set; }
        public List<string> locales { get; set; }
        public string logo_url { get; set; }
        public string name { get; set; }
        public string specification { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public GeoreportEndpointType type { get; set; }
        public string url { get; set; }
    }
}
