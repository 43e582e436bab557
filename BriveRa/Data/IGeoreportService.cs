/*
 * Contract for one tenant's GeoReport calls. It reads service lists and definitions, queries
 * requests by ids, by filter or by account, posts a request together with its photos as byte
 * arrays, and follows or unfollows a request for a follower.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralvaza.Open311.Models.Georeport;

namespace BriveRa.Data
{
    /// <summary>
    /// Open311 GeoReport v2 calls of one tenant.
    /// </summary>
    public interface IGeoreportService
    {
        Task<GeoreportResponseServices> GetServicesAsync(string locale);

        Task<GeoreportResponseServiceDefinition> GetServiceDefinitionAsync(GeoreportRequestServiceDefinition request);

        Task<GeoreportResponseServiceRequests> GetRequestsAsync(List<string> requestIds, string accountId = null);

        Task<GeoreportResponseServiceRequests> GetRequestsAsync(GeoreportRequestServiceRequests request);

        Task<GeoreportResponseServicePostRequest> PostRequestAsync(GeoreportRequestServicePost request, IList<byte[]> photos);

        Task<GeoreportResponseServiceRequests> GetFollowedRequestsAsync(string accountId);

        Task<GeoreportResponseServiceRequests> GetRequestsCreatedByAsync(string accountId);

        Task<bool> FollowRequestAsync(string serviceRequestId, bool followed, string follower);
    }
}
