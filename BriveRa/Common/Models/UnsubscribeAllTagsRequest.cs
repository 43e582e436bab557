namespace BriveRa.Common.Models
{
    /// <summary>
    /// Removes every tag of one installation of a tenant.
    /// </summary>
    public class UnsubscribeAllTagsRequest
    {
        public string Tenant { get; set; }

        public string InstallationId { get; set; }
    }
}
