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
            // The hash mixes in a lowercased Description, so matching ids fall in the same bucket
            // only when their descriptions also agree, ignoring case.
            return (obj.ServiceRequestId + obj.Description).ToLower().GetHashCode();
        }
    }
}
