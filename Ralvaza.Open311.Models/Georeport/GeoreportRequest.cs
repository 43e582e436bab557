/*
 * Input shapes for GeoReport calls, one per operation: putting a tenant's service catalog, reading
 * a service definition, posting a request, and querying one or many requests. The query type
 * normalizes its four date filters to UTC as they are assigned. It turns its free-text status into
 * a GeoreportRequestStatus through GetRequestStatus.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralvaza.Open311.Models.Georeport
{
    public class GeoreportRequestPutServicesDefinition

    {
        [ Required ]
        public string api_key { get; set; }

        [ Required ]
        public string default_locale { get; set; }
        /// <summary>
        /// Required only checks the lists for null, so an empty available_locales or
        /// services_definition passes validation, while an empty api_key or default_locale string
        /// fails.
        /// </summary>
        [ Required ]
        public List<string> available_locales { get; set; }

        [ Required ]
        public List <GeoreportService > services_definition { get; set; }

    }

    public class GeoreportRequestServiceDefinition: GeoreportRequestBase
    {
        
        public string service_code { get; set; }  
    
    }

    public class GeoreportRequestServicePostUri : GeoreportRequestBase
    {
       
    }

    public class GeoreportRequestServicePost : GeoreportRequestBase
    {
        public String service_object_type;
        public string service_object_id;
        public string api_key { get; set; }
        public string service_code { get; set; }
        public string lat { get; set; }
        /// <summary>
        /// Named Long because long is a C# keyword; Newtonsoft falls back to a case-insensitive
        /// name match when reading, so a "long" key still binds here.
        /// </summary>
        public string Long { get; set; }
        public string address_string { get; set; }
        public string address_id { get; set; }
        public string email { get; set; }
        public string device_id { get; set; }
        public string account_id { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string phone { get; set; }
        public string description { get; set; }
        public string media_url { get; set; }
        public string title { get; set; }
        /// <summary>
        /// Both lists have private setters and are created by the constructor, so callers add
        /// entries rather than replace the lists.
        /// </summary>
        public List<KeyValuePair<string, string>> attributes { get; private set; }
        public List<GeoreportRequestServicePostAttachment> attachments { get; private set; }

        public GeoreportRequestServicePost()
        {
            attributes = new List<KeyValuePair<string, string>>();
            attachments = new List<GeoreportRequestServicePostAttachment>();
        }

    }

    public class GeoreportRequestServicePostAttachment
    {
        public String name;
        public String filename;
        public string localname;
        public string url;
    }

    public class GeoreportRequestServiceRequest: GeoreportRequestBase
    {
        public string service_request_id { get; set; }
        public bool extensions { get; set; }
        public string account_id { get; set; }
        public string api_key { get; set; }
       
       
    }

    public class GeoreportRequestServiceRequests : GeoreportRequestBase
    {

      
        /// <summary>
        /// Backing stores for the four date properties below, which hold only UTC values or null.
        /// </summary>
        private Nullable<DateTime> StartDate;
        private Nullable<DateTime> EndDate;
        private Nullable<DateTime> UpdatedAfter;
        private Nullable<DateTime> UpdatedBefore;

       

        public int limit { get; set; }

        public string service_request_id { get; set; }

        public string service_code { get; set; }

        public string status { get; set; }

        /// <summary>
        /// Kept as one raw string; nothing here splits or parses it.
        /// </summary>
        public string detailed_statuses { get; set; }

        public bool extensions { get; set; }

        public string service_object_type { get; set; }

        public string service_object_id { get; set; }

        public string account_id { get; set; }

        /// <summary>
        /// Defaults to all (0) when no filter is sent; StringEnumConverter also reads names such as
        /// created_followed.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public RequestAccountFilter account_filter { get; set; }

        public string api_key { get; set; }

        public string lat { get; set; }

        public string Long { get; set; }

        public string radius { get; set; }

        /// <summary>
        /// ToUniversalTime leaves a Utc value as is and treats Local or Unspecified as local time,
        /// so 10:00 local at UTC+2 is stored as 08:00 UTC; null stays null.
        /// </summary>
        public DateTime? start_date
        {
            get
            {
                return StartDate;
            }
            set
            {
                StartDate = value.HasValue ? value.Value.ToUniversalTime() : (DateTime?)null;
            }
        }

        public DateTime? end_date
        {
            get
            {
                return EndDate;
            }
            set
            {
                EndDate = value.HasValue ? value.Value.ToUniversalTime() : (DateTime?)null;
            }
        }

        public DateTime? updated_after
        {
            get
            {

                return UpdatedAfter;
            }
            set
            {
                UpdatedAfter = value.HasValue ? value.Value.ToUniversalTime() : (DateTime?)null;
            }

        }

        public DateTime? updated_before
        {
            get
            {
                return UpdatedBefore;
            }
            set
            {
                UpdatedBefore = value.HasValue ? value.Value.ToUniversalTime() : (DateTime?)null;
            }
        }

        /// <summary>
        /// Parses status ignoring case: "Closed" gives closed, null or "" gives null, and an
        /// unknown word such as "pending" gives null rather than throwing; numeric text such as "1"
        /// also parses, to closed.
        /// </summary>
        public GeoreportRequestStatus? GetRequestStatus()
        {
            GeoreportRequestStatus status;
            if (string.IsNullOrEmpty(this.status))
                return null;
            else if (Enum.TryParse(this.status, true, out status))
                return status;
            else
                return null;
        }
    }

    public class GeoreportRequestServices : GeoreportRequestBase
    {
        
    }
}
