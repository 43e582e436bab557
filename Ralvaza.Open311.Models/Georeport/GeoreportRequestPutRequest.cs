namespace Ralvaza.Open311.Models.Georeport
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Update body; the Required members are checked only when validation runs.
    /// </summary>
    public class GeoreportRequestPutRequest
    {
        /// <summary>
        /// Gets or sets the service request id.
        /// </summary>
        /// <value>The service request id. </value>
        public string service_request_id { get; set; }

        /// <summary>
        /// Gets or sets the api key.
        /// </summary>
        /// <value>The api key.</value>
        public string api_key { get; set; }

        /// <summary>
        /// Gets or sets the tenant.
        /// </summary>
        /// <value>The tenant.</value>
        public string tenant { get; set; }

        /// <summary>
        /// Gets or sets the service code.
        /// </summary>
        /// <value>The service code.</value>
        [Required]
        public string service_code { get; set; }

        /// <summary>
        /// Gets or sets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public string service_name { get; set; }

        /// <summary>
        /// Gets or sets the agency responsible.
        /// </summary>
        /// <value>The agency responsible.</value>
        public string agency_responsible { get; set; }

        /// <summary>
        /// Gets or sets the address string.
        /// </summary>
        /// <value>The address string.</value>
        public string address_string { get; set; }

        /// <summary>
        /// Gets or sets the address id.
        /// </summary>
        /// <value>The address id.</value>
        public string address_id { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string email { get; set; }

        /// <summary>
        /// Gets or sets the device id.
        /// </summary>
        /// <value>The device id.</value>
        public string device_id { get; set; }

        /// <summary>
        /// Gets or sets the account id.
        /// </summary>
        /// <value>The account id.</value>
        public string account_id { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name.</value>
        public string first_name { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>The last name.</value>
        public string last_name { get; set; }

        /// <summary>
        /// Gets or sets the locale.
        /// </summary>
        /// <value>The locale.</value>
        [Required]
        public string locale { get; set; }

        /// <summary>
        /// Gets or sets the phone.
        /// </summary>
        /// <value>The phone.</value>
        public string phone { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string description { get; set; }

        /// <summary>
        /// Gets or sets the media_url.
        /// </summary>
        /// <value>The media_url.</value>
        public string media_url { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string title { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public GeoreportPoint location { get; set; }

        /// <summary>
        /// Gets or sets the media_urls.
        /// </summary>
        /// <value>The media_urls.</value>
        public List<string> media_urls { get; set; }

        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        /// <value>The attributes.</value>
        public List<KeyValuePair<string, string>> attributes { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        [JsonConverter(typeof(StringEnumConverter))]
        [Required]
        public GeoreportRequestStatus? status { get; set; }

        /// <summary>
        /// Gets or sets the detailed_status.
        /// </summary>
        /// <value>The detailed_status.</value>
        [Required]
        public List<GeoreportRequestStatusDetailed> detailed_status { get; set; }

        /// <summary>
        /// Gets or sets the status_note.
        /// </summary>
        /// <value>The status_note.</value>
        public string status_note { get; set; }

        /// <summary>
        /// Gets or sets the zipcode.
        /// </summary>
        /// <value>The zipcode.</value>
        public string zipcode { get; set; }

        /// <summary>
        /// Gets or sets the expected datetime.
        /// </summary>
        /// <value>The expected datetime.</value>
        public System.DateTime? expected_datetime { get; set; }

        /// <summary>
        /// Gets or sets the service_notice.
        /// </summary>
        /// <value>The service_notice.</value>
        public string service_notice { get; set; }

        /// <summary>
        /// Gets or sets the external_id.
        /// </summary>
        /// <value>The external_id.</value>
        public string external_id { get; set; }

        /// <summary>
        /// Lists start empty, so a missing attributes or media_urls field reads as none;
        /// detailed_status is left null so Required can catch it.
        /// </summary>
        public GeoreportRequestPutRequest()
        {
            this.attributes = new List<KeyValuePair<string, string>>();
            this.media_urls = new List<string>();
        }
    }
}
