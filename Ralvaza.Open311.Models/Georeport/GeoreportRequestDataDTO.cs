/*
 * The full content of a service request: service, requester, location, text, media, attributes,
 * status and follow-up details.
 */
namespace Ralvaza.Open311.Models.Georeport
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class GeoreportRequestDataDTO
    {
        /// <summary>
        /// Attributes, MediaUrls and Followers start empty. DetailedStatus is left null.
        /// </summary>
        public GeoreportRequestDataDTO()
        {
            this.Attributes = new List<KeyValuePair<string, string>>();
            this.MediaUrls = new List<string>();
            this.Followers = new List<string>();
        }

        public string ServiceCode { get; set; }

        public string DeviceId { get; set; }

        public string AccountId { get; set; }

        public List<string> Followers { get; set; }

        public string AgencyResponsible { get; set; }

        public DateTime? ExpectedDatetime { get; set; }

        public string Locale { get; set; }

        public string Description { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// MediaUrl and MediaUrls are separate values, and nothing here keeps them in step.
        /// </summary>
        public string MediaUrl { get; set; }

        public List<string> MediaUrls { get; set; }

        /// <summary>
        /// A list of pairs, not a dictionary, so the same key can appear more than once and the
        /// order is kept.
        /// </summary>
        public List<KeyValuePair<string, string>> Attributes { get; set; }

        /// <summary>
        /// Json.NET writes Status by member name.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public GeoreportRequestStatusDTO Status { get; set; }

        public List<GeoreportRequestStatusDetailedDTO> DetailedStatus { get; set; }

        public string ServiceName { get; set; }

        /// <summary>
        /// Gets or sets Status notes
        /// </summary>
        public string StatusNotes { get; set; }

        public string ExternalId { get; set; }

        /// <summary>
        /// Gets or sets Service notice
        /// </summary>
        public string ServiceNotice { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        /// <summary>
        /// Whether this point passed the range check depends on which GeoreportPointDTO constructor
        /// made it.
        /// </summary>
        public GeoreportPointDTO Location { get; set; }

        public string AddressString { get; set; }

        public string AddressId { get; set; }

        public string Zipcode { get; set; }
    }
}
