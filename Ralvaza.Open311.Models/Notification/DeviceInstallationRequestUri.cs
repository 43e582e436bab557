namespace Ralvaza.Open311.Models.Notification
{
    /// <summary>
    /// Encapsulates request uri
    /// </summary>
    public class DeviceInstallationRequestUri
    {
        /// <summary>
        /// Gets or sets tenant id
        /// </summary>
        public string tenant { get; set; }
    }
}
