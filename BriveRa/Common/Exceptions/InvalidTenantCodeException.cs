using System;

namespace BriveRa.Common.Exceptions
{
    /// <summary>
    /// A tenant code that does not have the expected form.
    /// </summary>
    public class InvalidTenantCodeException : Exception
    {
        public InvalidTenantCodeException(string tenantCode)
            : base($"Le code '{tenantCode}' n'est pas un code de ville valide.")
        {
        }
    }
}
