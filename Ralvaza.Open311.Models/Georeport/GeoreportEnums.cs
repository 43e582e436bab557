/*
 * Wire enums for the Open311 GeoReport models, whose member names are the exact strings written
 * out. The types marked StringEnumConverter go to JSON as names; the rest go out as numbers unless
 * a property adds the converter.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ralvaza.Open311.Models.Georeport
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GeoreportAttributeType
    {
        /// <summary>
        /// EnumMember and XmlEnum write this member as lowercase "string" in JSON and XML, matching
        /// the lowercase names of the members after it.
        /// </summary>
        [EnumMember(Value = "string")]
        [XmlEnum(Name = "string")]
        String,
        number,
        datetime,
        text,
        singlevaluelist,
        multivaluelist
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum GeoreportEndpointType
    { 
        test, 
        production 
    }

    public enum GeoreportPointType
    {
        Point
    }
    /// <summary>
    /// No converter attribute here; GeoreportResponseServiceRequest.status adds StringEnumConverter
    /// on its property, so responses show "open" or "closed".
    /// </summary>
    public enum GeoreportRequestStatus
    {
        open,
        closed
    }
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GeoreportRequestStatusDetailed
    {
        
        RECEIVED,
        IN_PROCESS,
        PROCESSED,
        ARCHIVED,
        REJECTED, 
        PUBLIC_WORKS_NEW,
        PUBLIC_WORKS_IN_PROGRESS,
        PUBLIC_WORKS_COMPLETED,
        PUBLIC_WORKS_COMPLETED_SCHEDULED_LATER,
        PUBLIC_WORKS_COMPLETED_REQUIRES_NO_ACTION,
        PUBLIC_WORKS_INTERRUPTED, 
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
        state_anomaly_error,
        closed
    }
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GeoreportServiceType
    {
        realtime,
        blackbox
    }
    public enum RequestAccountFilter
    {
        all,
        created,
        followed, 
        created_followed
    }

}
