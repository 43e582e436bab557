/*
 * Transfer shapes for tenant service catalogs: enums for attribute types, points, statuses and
 * service kinds, a service record whose texts are LocalizedStringDTO values and whose requirements
 * are option flags, and a backup record that holds a tenant's service list with an id and a
 * creation time. Most enums carry StringEnumConverter, so Newtonsoft writes their names instead of
 * numbers. GeoreportRequestStatusDTO has no such attribute and by default goes out as a number.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralvaza.Open311.Models.Georeport
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GeoreportAttributeTypeDTO
    {
        String,
        Number,
        Datetime,
        Text,
        Singlevaluelist,
        Multivaluelist
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum GeoreportPointTypeDTO
    {
        Point
    }

    /// <summary>
    /// open equals Pending (2), so parsing "open" gives Pending; with no converter attribute,
    /// Newtonsoft by default writes the number, e.g. 2.
    /// </summary>
    public enum GeoreportRequestStatusDTO
    {
        Open,
        Closed,
        Pending,
        open = Pending
    }
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GeoreportRequestStatusDetailedDTO
    {
        Received,
        InProcess,
        Processed,
        Archived,
        Rejected,
        PublicWorksNew,
        PublicWorksInProgress,
        PublicWorksCompleted,
        PublicWorksCompletedSheduledLater,
        PublicWorksCompletedRequiresNoAction,
        PublicWorksInterrupted,
        Validated,
        WorkInSchedule,
        WorkInProgress,
        AffectationError,
        ProcessValidationInProgress,
        OutOfRange,
        WorkPerformed,
        WorkReceipt,
        ServiceDoneNoted,
        Refused,
        ClosedDuplicate,
        Unknown,
        /// <summary>
        /// The names from here on are aliases that share earlier values: reading "OpenPlanned" or
        /// "ClosedCompleted" yields WorkInSchedule or WorkPerformed, and writing turns a shared
        /// value back into one name only, so alias names do not round-trip.
        /// </summary>
        open = Validated,
        OpenSubmitted = Validated,
        OpenPlanned = WorkInSchedule,
        OpenInProgress = WorkInProgress,
        _2 = WorkInProgress,
        OpenInvestigationPending = ProcessValidationInProgress,
        ClosedNotactionable = OutOfRange,
        ClosedCompleted = WorkPerformed,
        ClosedReadyForClosure = WorkReceipt,
        ClosedResolved = ServiceDoneNoted,
        ClosedUnresolved = Refused
    }

    public class GeoreportServiceDTO
    {
        public string ServiceCode { get; set; }
        public LocalizedStringDTO ServiceName { get; set; }
        public LocalizedStringDTO Description { get; set; }
        public bool Metadata { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public GeoreportServiceTypeDTO Type { get; set; }
        public LocalizedStringDTO Keywords { get; set; }
        public LocalizedStringDTO Group { get; set; }
        public string GroupIcon { get; set; }

        public LocalizedStringDTO ServiceNotice { get; set; }
        public LocalizedStringDTO StatusNotes { get; set; }
        public LocalizedStringDTO AgencyResponsible { get; set; }

        public int NumberOfHoursExpected { get; set; }

        public List<GeoreportAttributeDefinitionDTO> Attributes { get; set; }

        public GeoreportServiceOptionEnumDTO Options { get; set; }
        /// <summary>
        /// Starts Attributes empty so callers can add definitions without a null check; the other
        /// reference properties stay null.
        /// </summary>
        public GeoreportServiceDTO()
        {
            Attributes = new List<GeoreportAttributeDefinitionDTO>();
        }
    }

    /// <summary>
    /// Each option is its own bit, so several combine: RequiresCoordinates | RequiresEmail is 0x4 +
    /// 0x20 = 0x24, and HasFlag tests one of them.
    /// </summary>
    [Flags]
    public enum GeoreportServiceOptionEnumDTO
    {
        RequiresAccountId = 0x1,
        RequiresPhoneNumber = 0x2,
        RequiresCoordinates = 0x4,
        RequiresName = 0x8,
        RequiresAttachment = 0x10,
        RequiresEmail = 0x20,
    }
    public class GeoreportServicesDefinitionBackupDTO
    {
        public string BackupId { get; set; }
        /// <summary>
        /// Set in both constructors, so each new instance stamps its creation time in UTC; a stored
        /// backup read from JSON keeps its own.
        /// </summary>
        [JsonProperty(PropertyName = "CreatedOn")]
        public DateTime? CreatedOn { get; private set; }
        public string TenantId { get; set; }
        public List<GeoreportServiceDTO> ServicesDefinition { get; set; }

        public GeoreportServicesDefinitionBackupDTO()
        {
            CreatedOn = DateTime.UtcNow;
        }

        /// <summary>
        /// Stores the passed list itself, not a copy, so later changes to that list show up in the
        /// backup.
        /// </summary>
        public GeoreportServicesDefinitionBackupDTO(string backupId, string tenantId, List<GeoreportServiceDTO> service)
        {
            CreatedOn = DateTime.UtcNow;
            TenantId = tenantId;
            ServicesDefinition = service;
            BackupId = backupId;

        }

    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum GeoreportServiceTypeDTO
    {
        Realtime,
        Blackbox
    }
}
