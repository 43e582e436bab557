namespace Ralvaza.Open311.Models.Georeport
{
    /// <summary>
    /// Identifies one media file of a request.
    /// </summary>
    public class GeoreportRequestMedia : GeoreportRequestBase
    {
        /// <summary>
        /// Gets or sets service request id.
        /// </summary>
        public string service_request_id { get; set; }

        /// <summary>
        /// Gets or sets media file name.
        /// </summary>
        public string media_filename { get; set; }
    }
}
