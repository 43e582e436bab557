namespace Ralvaza.Open311.Models.Notification
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Alert object; JSON names use Apple's hyphenated keys.
    /// </summary>
    public class AppleNotificationAlert
    {
        public string title { get; set; }

        public string body { get; set; }

        [JsonProperty("title-loc-key")]
        public string titleLocalizationKey { get; set; }

        [JsonProperty("title-loc-args")]
        public List<string> titleLocalizationArgs { get; set; }

        [JsonProperty("action-loc-key")]
        public string actionLocalizationKey { get; set; }

        [JsonProperty("loc-key")]
        public string localizationKey { get; set; }

        [JsonProperty("loc-args")]
        public List<string> localizationArgs { get; set; }

        [JsonProperty("launch-image")]
        public string launchImage { get; set; }
    }

    /// <summary>
    /// Writes true as 1; for false it writes no value at all.
    /// </summary>
    public class BoolConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Cast assumes a non-null bool; a null value is normally written by the serializer
            // itself without calling the converter.
            if ((bool)value)
            {
                writer.WriteValue(1);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Only the text "1" reads as true; "true" reads as false, and a JSON null makes
            // reader.Value null and throws here.
            return reader.Value.ToString() == "1";
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool) || objectType == typeof(bool?);
        }
    }

    /// <summary>
    /// Write-only converter; reading a payload back throws NotSupportedException.
    /// </summary>
    public class AppleNotificationAlertConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(AppleNotificationAlert));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Apple allows for the aps-alert value to be either a string or an object depending
            // on what it is that you want to include in the payload.  If the only thing that
            // is being set in the payload is the message text, then it can be a simple string.
            // If on the other hand, we want to include other stuff such as a title, or
            // translation keys, then those are placed into properties on a complex object
            // that then becomes the value that the aps-alert field gets assigned.
            //
            // This method deals with checking to see if the object is one that only has the
            // body property set. If it does, we just write it out as a string, otherwise
            // the object is serialized and output to the payload JSON.
            var alert = value as AppleNotificationAlert;
            if (alert != null)
            {
                if (String.IsNullOrEmpty(alert.title)
                    && (alert.titleLocalizationArgs == null || alert.titleLocalizationArgs.Count == 0)
                    && String.IsNullOrEmpty(alert.titleLocalizationKey)
                    && String.IsNullOrEmpty(alert.actionLocalizationKey)
                    && String.IsNullOrEmpty(alert.localizationKey)
                    && (alert.localizationArgs == null || alert.localizationArgs.Count == 0)
                    && String.IsNullOrEmpty(alert.launchImage))
                {
                    // A body-only alert with blank text writes nothing, which leaves the property
                    // name without a value.
                    if (string.IsNullOrWhiteSpace(alert.body))
                    {
                        return;
                    }

                    writer.WriteValue(alert.body);
                    return;
                }

                // Catch all to make sure that we pickup anything that doesn't meet the preceeding criteria.
                serializer.Serialize(writer, value);
            }
        }
    }
}
