/*
 * Query values for fetching a tenant's configuration: tenant id and API key.
 */
namespace Ralvaza.Open311.Models
{
    public class GetTenantConfigurationRequest
    {
        public string tenant { get; set; }

        public string api_key { get; set; }
    }
}
