/*
 * Holds one service of a tenant catalog, as sent in GeoreportRequestPutServicesDefinition, with
 * its texts as LocalizedString maps from culture name to text and its requirements as
 * GeoreportServiceOption bits.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;

namespace Ralvaza.Open311.Models.Georeport
{
    public class GeoreportService
    {
        public string service_code { get; set; }
        public LocalizedString service_name { get; set; }
        public LocalizedString description { get; set; }
        public bool metadata { get; set; }
        /// <summary>
        /// GeoreportServiceType carries its own StringEnumConverter, so JSON holds realtime or
        /// blackbox.
        /// </summary>
        public GeoreportServiceType type { get; set; }
        public LocalizedString keywords { get; set; }
        public LocalizedString group { get; set; }
        public string group_icon { get; set; }
        public LocalizedString service_notice { get; set; }
        public LocalizedString status_notes { get; set; }
        public LocalizedString agency_responsible { get; set; }

        public int number_of_hours_expected { get; set; }
        public List<GeoreportAttributeDefinition> attributes { get; set; }

        [Required]
        public GeoreportServiceOption options { get; set; }
        /// <summary>
        /// Starts attributes empty so a new service can be filled without a null check.
        /// </summary>
        public GeoreportService()
        {
            attributes = new List<GeoreportAttributeDefinition>();
        }

    }
}
