/*
 * One stored service request: its id, the tenant it belongs to, its management info and its data.
 */
namespace Ralvaza.Open311.Models.Georeport
{
    public class GeoreportRequestDTO
    {
        public string RequestId { get; set; }

        public string TenantId { get; set; }

        public GeoreportRequestManagementInfoDTO Management { get; set; }

        public GeoreportRequestDataDTO Data { get; set; }
    }
}
