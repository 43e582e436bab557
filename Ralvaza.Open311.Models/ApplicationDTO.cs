/*
 * Describes one application with its name, audit fields, activation state, kind and the API keys
 * that belong to it.
 */
namespace Ralvaza.Open311.Models
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class ApplicationDTO
    {
        public ApplicationDTO()
        {
            // Keys starts as an empty list so callers can add to it without a null check, though
            // the setter can still replace it with null.
            this.Keys = new List<ApiKeyDTO>();
        }

        public string ApplicationId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime CreatedOn { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? ModifiedOn { get; set; }

        public string ModifiedBy { get; set; }

        public bool Active { get; set; }

        public DateTimeOffset? ActiveUntil { get; set; }

        public string Memo { get; set; }

        /// <summary>
        /// Json.NET writes and reads Kind as the enum member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ApplicationKindDTO Kind { get; set; }

        public List<ApiKeyDTO> Keys { get; set; }
    }
}
