/*
 * One tenant: its id, its management settings, its subscriptions and its georeport API settings.
 */
namespace Ralvaza.Open311.Models
{
    public class TenantDTO
    {
        public string TenantId { get; set; }

        public TenantManagementInfoDTO Management { get; set; }

        public TenantSubscriptionsInfo SubscriptionsInfo { get; set; }

        public GeoreportApiServiceDTO GeoreportApiService { get; set; }
    }
}
