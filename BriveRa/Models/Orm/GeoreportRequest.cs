/*
 * Maps one reported request to a row of the Requests table through sqlite-net attributes, keeping
 * both a local auto-increment key and the request id issued by the server.
 * Tools.ToGeoreportRequest fills it from a submitted post and the server's reply.
 */
using Ralvaza.Open311.Models.Georeport;
using SQLite;
using System;
using System.Collections.Generic;

namespace BriveRa.Models.Orm
{
    [Table("Requests")]
    public class GeoreportRequest
    {
        /// <summary>
        /// SQLite assigns this on insert, and it is unrelated to ServiceRequestId, so a new object
        /// holds 0 until it is saved.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [MaxLength(250)]
        public string ServiceRequestId { get; set; }

        [MaxLength(32)]
        public string ExternalId { get; set; }

        public GeoreportRequestStatusDTO Status { get; set; }

        public GeoreportRequestStatusDetailedDTO DetailedStatus { get; set; }

        [MaxLength(4000)]
        public string StatusNotes { get; set; }

        [MaxLength(4000)]
        public string ServiceNotice { get; set; }

        [MaxLength(250)]
        public string ServiceName { get; set; }

        [MaxLength(250)]
        public string Category { get; set; }

        public string Icon { get; set; }

        [MaxLength(32)]
        public string ServiceCode { get; set; }

        [MaxLength(512)]
        public string Tenant { get; set; }

        [MaxLength(4000)]
        public string Description { get; set; }

        [MaxLength(250)]
        public string AgencyResponsible { get; set; }

        public DateTime RequestedDatetime { get; set; }

        public DateTime UpdatedDatetime { get; set; }

        public DateTime ExpectedDatetime { get; set; }

        [MaxLength(250)]
        public string Address { get; set; }

        /// <summary>
        /// Filled from CurrentCulture names; a form such as en-US uses exactly the five allowed
        /// characters.
        /// </summary>
        [MaxLength(5)]
        public string Locale { get; set; }

        /// <summary>
        /// Gets the path where the screenshot of the map is locally saved.
        /// </summary>
        /// <value>The screenshot path.</value>
        [MaxLength(255)]
        public string ScreenshotPath { get; set; }

        public float Latitude { get; set; }

        public float Longitude { get; set; }

        /// <summary>
        /// Ignored members are not stored, so after a load from the table this list is empty again
        /// and IsLocal is false.
        /// </summary>
        [Ignore]
        public List<string> PhotosUrls { get; set; } = new List<string>();

        [Ignore]
        public bool IsLocal { get; set; }

        public int FollowersCount { get; set; }

        /// <summary>
        /// Nullable, so a row can leave the value unset instead of false.
        /// </summary>
        public bool? Followed { get; set; }

        public bool? IsCreator { get; set; }
    }
}
