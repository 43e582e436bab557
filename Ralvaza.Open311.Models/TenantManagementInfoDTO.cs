/*
 * Management settings for a tenant: identity and contact, audit fields, activation, kind, API
 * keys, host names, geographic areas and options for showing requests.
 */
namespace Ralvaza.Open311.Models
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class TenantManagementInfoDTO
    {
        /// <summary>
        /// Keys and GeographicAreas start empty. HostNames is left null until it is set.
        /// </summary>
        public TenantManagementInfoDTO()
        {
            this.Keys = new List<ApiKeyDTO>();
            this.GeographicAreas = new List<GeographicArea>();
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Contact { get; set; }

        public string ContactEmail { get; set; }

        public string ContactPreferedLanguage { get; set; }

        public DateTime CreatedOn { get; set; }

        public string CreatedBy { get; set; }

        public string LogoUrl { get; set; }

        public DateTime? ModifiedOn { get; set; }

        public string ModifiedBy { get; set; }

        public bool Active { get; set; }

        /// <summary>
        /// A DateTime, while the subscription classes use DateTimeOffset for the same kind of end
        /// date.
        /// </summary>
        public DateTime? ActiveUntil { get; set; }

        public string Memo { get; set; }

        /// <summary>
        /// Json.NET writes Kind by member name.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TenantKindDTO Kind { get; set; }

        public List<ApiKeyDTO> Keys { get; set; }

        public List<string> HostNames { get; set; }

        public List<GeographicArea> GeographicAreas { get; set; }

        /// <summary>
        /// Nullable int, the same type as GeoreportEndpoint.closed_request_display_duration. This
        /// class gives it no unit.
        /// </summary>
        public int? ClosedRequestDisplayDuration { get; set; }

        /// <summary>
        /// The same shape of flag as GeoreportEndpoint.current_user_requests_only.
        /// </summary>
        public bool ShowCurrentUserRequestsOnly { get; set; }
    }
}
