/*
 * Json.NET converter that reads GeoreportResponseExtendedAttribute and never writes it. It loads
 * the JSON object, fills the ordinary members through the serializer, and then rebuilds
 * DetailedStatus from the comma-separated detailed_status string.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ralvaza.Open311.Models.Georeport;

namespace BriveRa.Converters
{
    /// <summary>
    /// Reads extended_attributes and fills DetailedStatus from the comma-separated detailed_status
    /// names ("RECEIVED,IN_PROCESS"), which the model's own setter discards.
    /// </summary>
    public class ExtendedRequestConverter : JsonConverter
    {
        /// <summary>
        /// With CanWrite false, Json.NET serializes the type its usual way and never calls
        /// WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(GeoreportResponseExtendedAttribute);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var json = JObject.Load(reader);
            var attribute = new GeoreportResponseExtendedAttribute();
            // Populate fills the instance created here instead of deserializing the type again,
            // which would bring Json.NET back into this converter.
            serializer.Populate(json.CreateReader(), attribute);

            // An unknown name throws, as any other malformed field does.
            var names = ((string)json["detailed_status"])?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // A null string, an empty one or one made only of commas leaves whatever Populate set.
            // For example, "RECEIVED, IN_PROCESS" splits into two names, and Trim removes the
            // space before the case-sensitive Enum.Parse.
            if (names != null && names.Length > 0)
            {
                attribute.DetailedStatus = names
                    .Select(n => (GeoreportRequestStatusDetailed)Enum.Parse(typeof(GeoreportRequestStatusDetailed), n.Trim()))
                    .ToList();
            }

            return attribute;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
