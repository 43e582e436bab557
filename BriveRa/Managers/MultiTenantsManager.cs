using System;
using System.Linq;
using System.Threading.Tasks;
using BriveRa.Data;
using BriveRa.Utils;
using BriveRa.Common.Exceptions;
using BriveRa.Data.Repository;
using BriveRa.Models.Orm;

namespace BriveRa.Managers
{
    /// <summary>
    /// Manager des opérations des tenants.
    /// </summary>
    public static class MultiTenantsManager
    {
        /// <summary>
        /// Longueur du code tenant.
        /// </summary>
        public const int TenantCodeLength = 5;

        /// <summary>
        /// Chercher un tenant en fonction de son code.
        /// </summary>
        /// <param name="tenantCode">Code du tenant</param>
        /// <returns>Identifiant du tenant</returns>
        public static async Task<string> FindTenantByCodeAsync(string tenantCode)
        {
            // A blank code raises ArgumentNullException rather than the invalid-code exception.
            if (string.IsNullOrWhiteSpace(tenantCode))
            {
                throw new ArgumentNullException(nameof(tenantCode));
            }

            // The length check runs before discovery so that a malformed code never causes a
            // network call.
            if (tenantCode.Length != TenantCodeLength)
            {
                throw new InvalidTenantCodeException(tenantCode);
            }

            // Every lookup downloads the full endpoint list and hashes each tenant id, so the cost
            // grows with the number of tenants.
            var discovery = await PrinetorCloudGeoreportService.GetDiscoveryAsync().ConfigureAwait(false);
            var tenantIds = discovery.endpoints.Select(e => e.tenant_id);

            foreach (var tenantId in tenantIds)
            {
                // The code is the first 5 characters of the tenant id's SHA-1 hex string. The
                // input is upper-cased before comparing, so this only matches if ComputeSha1
                // returns upper-case hex. If two tenants share a prefix, the first one listed
                // wins.
                var computedTenantCode = ComputeTenantCode(tenantId);

                if (tenantCode.ToUpperInvariant() == computedTenantCode)
                {
                    return tenantId;
                }
            }

            throw new TenantCodeNotFoundException(tenantCode);
        }

        /// <summary>
        /// Trouver le tenant dans repository.
        /// </summary>
        /// <param name="repository"><see cref="RequestRepository"/></param>
        /// <returns>Un <see cref="ValueTuple"/>.</returns>
        public static async Task<(bool, string)> TryFindCurrentTenantAsync(RequestRepository repository)
        {
            // The current tenant is taken from whichever stored request comes first. With no
            // requests, the result is (false, null).
            var request = await repository.FirstOrDefaultAsync();

            if (request == null)
            {
                return (false, null);
            }

            return (true, request.Tenant);
        }

        private static string ComputeTenantCode(string tenantId)
        {
            return Tools.ComputeSha1(tenantId).Substring(0, TenantCodeLength);
        }
    }
}
