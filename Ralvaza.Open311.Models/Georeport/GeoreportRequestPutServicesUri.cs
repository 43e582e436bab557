namespace Ralvaza.Open311.Models.Georeport
{
    /// <summary>
    /// Encapsulates request uri
    /// </summary>
    public class GeoreportRequestPutServicesUri
    {
        /// <summary>
        /// Tenant from the route for service updates.
        /// </summary>
        public string tenant { get; set; }
    }
}
