/*
 * Reply to a tenant configuration request, carrying one value: a queue connection string.
 */
namespace Ralvaza.Open311.Models
{
    public class GetTenantConfigurationResponse
    {
        public string queue_connectionstring { get; set; }
    }
}
