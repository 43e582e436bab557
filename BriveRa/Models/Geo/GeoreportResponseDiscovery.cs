/*
 * Root of the discovery document: an XML "discovery" element whose "endpoints" list holds one
 * "endpoint" entry per endpoint, beside a contact, key service and changeset.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BriveRa.Models.Geo
{
    [XmlRoot("discovery")]
    public class GeoreportResponseDiscovery
    {
        public DateTime? changeset { get; set; }
        public string contact { get; set; }
        [XmlArray("endpoints")]
        [XmlArrayItem("endpoint")]
        public List<GeoreportEndpoint> endpoints { get; set; }
        public string key_service { get; set; }
    }
}
