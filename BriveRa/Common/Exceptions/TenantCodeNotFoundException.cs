using System;

namespace BriveRa.Common.Exceptions
{
    /// <summary>
    /// A tenant code that no tenant of the discovery list has.
    /// </summary>
    public class TenantCodeNotFoundException : Exception
    {
        public TenantCodeNotFoundException(string tenantCode)
            : base($"Aucune ville ne correspond au code '{tenantCode}'.")
        {
        }
    }
}
