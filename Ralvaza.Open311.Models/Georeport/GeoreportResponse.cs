/*
 * Output shapes for GeoReport responses, written by both XmlSerializer and Newtonsoft JSON. List
 * subclasses give collections their XML root names, and XmlType names their items. ShouldSerialize
 * methods, which both serializers call by naming convention, drop empty lists and null dates or
 * objects from the output. A service request carries an extended_attributes block whose
 * detailed_status string is computed from a list that neither serializer sees.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralvaza.Open311.Models.Georeport
{
    /// <summary>
    /// Same bits as GeoreportServiceOptionEnumDTO, so a value cast between the two keeps its names;
    /// e.g. 0x24 is RequiresCoordinates plus RequiresEmail.
    /// </summary>
    [Flags]
    public enum GeoreportServiceOption
    {
        RequiresAccountId = 0x1,
        RequiresPhoneNumber = 0x2,
        RequiresCoordinates = 0x4,
        RequiresName = 0x8,
        RequiresAttachment = 0x10,
        RequiresEmail = 0x20,
    }
    public class GeoreportResponseAttributeDefinition
    {
        public bool variable { get; set; }
        public string code { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public GeoreportAttributeType datatype { get; set; }
        public bool required { get; set; }
        public string datatype_description { get; set; }
        public int order { get; set; }
        public string description { get; set; }
        [XmlArray("values")]
        [XmlArrayItem("value")]
        public List<GeoreportResponseAttributeValue> values { get; private set; }
        /// <summary>
        /// Leaves values out when the list is empty, so a text attribute shows no values element,
        /// while a singlevaluelist with two options writes both.
        /// </summary>
        public bool ShouldSerializevalues()
        {
            return values.Count>0;
        }

        public GeoreportResponseAttributeDefinition()
        {
            values = new List<GeoreportResponseAttributeValue>();
        }
    }
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GeoreportResponseFormat
    {
        xml,
        json
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum GeoreportResponseMediaType
    {
        /// <summary>
        /// XmlEnum and EnumMember make both serializers write the MIME text, e.g. json goes out as
        /// application/json, while code uses the short names.
        /// </summary>
        [XmlEnum(Name = "text/xml")]
        [EnumMember(Value = "text/xml")]
        xml,
        [XmlEnum(Name = "application/json")]
        [EnumMember(Value = "application/json")]
        json,
    }

    public class GeoreportResponseAttributeValue
    {
        public string key { get; set; }
        public string name { get; set; }

    }

    [XmlRoot("discovery")]
    public class GeoreportResponseDiscovery
    {
        public DateTime? changeset { get; set; }
        public string contact { get; set; }
        public string key_service { get; set; }
        /// <summary>
        /// XmlArray and XmlArrayItem wrap each item as an endpoint element inside one endpoints
        /// element; JSON just uses the property name.
        /// </summary>
        [XmlArray("endpoints")]
        [XmlArrayItem("endpoint")]
        public List<GeoreportEndpoint> endpoints { get; set; }
      
        public GeoreportResponseDiscovery()
        {
            endpoints = new List<GeoreportEndpoint>();
        }

     
    }

    [XmlType(TypeName = "error")]
    public class GeoreportResponseError
    {
        public int code{get;set;}
        public string description{get;set;}


    }
    /// <summary>
    /// Subclassing List with XmlRoot lets a bare list serialize under an errors root, each item
    /// named error by the XmlType on GeoreportResponseError; in JSON it is a plain array.
    /// </summary>
    [XmlRoot(ElementName = "errors", Namespace = "")]
    public class GeoreportResponseErrors : List<GeoreportResponseError>
    { }

    public class GeoreportResponseExtendedAttribute
    {
        /// <summary>
        /// Ignored by both serializers; its content reaches the output only through
        /// detailed_status.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public List<GeoreportRequestStatusDetailed> DetailedStatus;

        public string external_id { get; set; }        
        public int followers_count { get; set; }
        public bool? followed { get; set; }
        public bool? is_creator { get; set; }

        public string service_object_type { get; set; }
        public string service_object_id { get; set; }

        /// <summary>
        /// Output only; values read back on deserialization are discarded. Joins DetailedStatus
        /// names with commas, e.g. RECEIVED,IN_PROCESS; null when DetailedStatus is null.
        /// </summary>
        [XmlElement]
        public string detailed_status
        {
            get
            {
                return DetailedStatus == null ? null : String.Join(",", DetailedStatus);
            }
            // The empty setter is needed because XmlSerializer writes only public properties that
            // have both a get and a set.
            set
            {

            }
        }
        public List<string> media_urls { get; set; }
        /// <summary>
        /// Skips media_urls when empty; the constructor creates the list, so a fresh instance emits
        /// none.
        /// </summary>
        public bool ShouldSerializemedia_urls()
        {
            return media_urls.Count > 0;
        }
        public string title { get; set; }

        public GeoreportResponseExtendedAttribute()
        {
            media_urls = new List<string>();
        }
    }
    [XmlType(TypeName="service")]
    public class GeoreportResponseService
    {
       
        public string service_code{get;set;}
        public string service_name{get;set;}
        public string description{get;set;}
        public bool metadata{get;set;}
        [JsonConverter(typeof(StringEnumConverter))]
        public GeoreportServiceType type{get;set;}
        public string keywords{get;set;}
        public string group{get;set;}
        public string group_icon{get;set;}
        [JsonConverter(typeof(StringEnumConverter))]
        public GeoreportServiceOption options;

    }
    [XmlRoot(ElementName = "service_definition", Namespace = "")]
    public class GeoreportResponseServiceDefinition
    {
        public string service_code { get; set; }
        [XmlArray("attributes")]
        [XmlArrayItem("attribute")]
        public List<GeoreportResponseAttributeDefinition> attributes { get; private set; }

        public GeoreportResponseServiceDefinition()
        {
            attributes=new List<GeoreportResponseAttributeDefinition>();
        }

    }
    /// <summary>
    /// Same service_requests root as the request list, but its items are the short post receipts,
    /// also named request.
    /// </summary>
    [XmlRoot(ElementName = "service_requests", Namespace = "")]
    public class GeoreportResponseServicePost : List<GeoreportResponseServicePostRequest>
    { }

    [XmlType(TypeName = "request")]
    public class GeoreportResponseServicePostRequest
    {
        public string service_request_id;
        public string token;
        public string service_notice;
        public string account_id;
        
    }
    [XmlType(TypeName="request")]
    public class GeoreportResponseServiceRequest
    {
        public string service_request_id { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public GeoreportRequestStatus status { get; set; }
        public string status_notes { get; set; }
        public string service_name { get; set; }
        public string service_code { get; set; }
        public string description { get; set; }
        public string agency_responsible { get; set; }
        public string service_notice { get; set; }
        /// <summary>
        /// requested_datetime has no ShouldSerialize companion, so a null is still written, unlike
        /// the updated and expected times below.
        /// </summary>
        public DateTime? requested_datetime { get; set; }
        public DateTime? updated_datetime { get; set; }
        public bool ShouldSerializeupdated_datetime()
        {
            return updated_datetime.HasValue;
        }
        public DateTime? expected_datetime { get; set; }
        public bool ShouldSerializeexpected_datetime()
        {
            return expected_datetime.HasValue;
        }
        public string address { get; set; }
        public string address_id { get; set; }
        public string zipcode { get; set; }
        public string lat { get; set; }
        /// <summary>
        /// Renames Long to long in both XML and JSON, because the C# property cannot be called
        /// long.
        /// </summary>
        [XmlElement("long")]
        [JsonProperty(PropertyName="long")]
        public string Long { get; set; }
        public string locale { get; set; }
        public string media_url { get; set; }

        public GeoreportResponseExtendedAttribute extended_attributes;

        /// <summary>
        /// The constructor always creates extended_attributes, so this is true unless a caller sets
        /// it to null to drop the block.
        /// </summary>
        public bool ShouldSerializeextended_attributes() {
            return extended_attributes != null;
        }

        public GeoreportResponseServiceRequest()
        {
            extended_attributes = new GeoreportResponseExtendedAttribute();
        }
       
    }

    [XmlRoot(ElementName = "service_requests", Namespace = "")]
    public class GeoreportResponseServiceRequests: List<GeoreportResponseServiceRequest>
    {}

    [XmlRoot(ElementName = "services", Namespace="")]
    public class GeoreportResponseServices : List<GeoreportResponseService>
    {}

}
