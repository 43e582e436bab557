namespace Ralvaza.Open311.Models.Georeport
{
    /// <summary>
    /// Encapsulates request uri
    /// </summary>
    public class GeoreportRequestPutRequestUri
    {
        /// <summary>
        /// Gets or sets extension
        /// </summary>
        public string ext { get; set; }

        /// <summary>
        /// Gets or sets service request id
        /// </summary>
        public string service_request_id { get; set; }

        /// <summary>
        /// Tenant comes from the route, like the other members.
        /// </summary>
        public string tenant { get; set; }
    }

}
