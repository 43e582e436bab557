using System;
using System.Collections.Generic;

namespace BriveRa.Models.Orm
{
    /// <summary>
    /// Equality depends only on ServiceRequestId and is case-sensitive.
    /// </summary>
    public class GeoreportRequestComparer : IEqualityComparer<GeoreportRequest>
    {
        public bool Equals(GeoreportRequest x, GeoreportRequest y)
        {
            // A blank id never matches, not even the same instance.
            if (string.IsNullOrWhiteSpace(x.ServiceRequestId) || string.IsNullOrWhiteSpace(y.ServiceRequestId))
            {
                return false;
            }

            return x.ServiceRequestId == y.ServiceRequestId;
        }

        public int GetHashCode(GeoreportRequest obj)
        {
            // Built from the id alone, as Equals is, so matching ids fall in the same bucket.
            return (obj.ServiceRequestId ?? string.Empty).GetHashCode();
        }
    }
}
