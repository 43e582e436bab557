/*
 * Audit data for a service request: the API key and client IP used to create it and to last modify
 * it, with timestamps.
 */
namespace Ralvaza.Open311.Models.Georeport
{
    using System;

    public class GeoreportRequestManagementInfoDTO
    {
        public ApiKeyDTO ApiKeyCreatedBy { get; set; }

        public DateTime CreatedOn { get; set; }

        public string CreatedClientIp { get; set; }

        public ApiKeyDTO ApiKeyModifiedBy { get; set; }

        /// <summary>
        /// Null until the request is modified.
        /// </summary>
        public DateTime? ModifiedOn { get; set; }

        public string ModifiedClientIp { get; set; }
    }
}
