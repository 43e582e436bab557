/*
 * The aps block of an Apple push payload. Each constructor sets the alert and, in some, a badge or
 * sound. The alert goes through AppleNotificationAlertConverter, and contentAvailable goes through
 * BoolConverter.
 */
namespace Ralvaza.Open311.Models.Notification
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class AppleNotificationAps
    {
        /// <summary>
        /// An empty alert. The converter writes a plain string only when body is the only value
        /// set, and this one has no body.
        /// </summary>
        public AppleNotificationAps()
        {
            this.alert = new AppleNotificationAlert();
        }

        /// <summary>
        /// Only body is set, so the converter writes the alert as a plain string.
        /// </summary>
        public AppleNotificationAps(string message)
        {
            this.alert = new AppleNotificationAlert() { body = message };
        }

        public AppleNotificationAps(string message, int badge)
        {
            this.alert = new AppleNotificationAlert() { body = message };
            this.badge = badge;
        }

        public AppleNotificationAps(string message, string sound)
        {
            this.alert = new AppleNotificationAlert() { body = message };
            this.sound = sound;
        }

        public AppleNotificationAps(string message, int badge, string sound)
        {
            this.alert = new AppleNotificationAlert() { body = message };
            this.badge = badge;
            this.sound = sound;
        }

        /// <summary>
        /// Sends a localization key plus arguments in place of body text, so the converter writes
        /// an object.
        /// </summary>
        public AppleNotificationAps(string sound, NotificationMessageKind messageKind, string[] messageArgs)
        {
            // Enum.GetName gives the member name, or null when the value is not a defined member.
            var kind = Enum.GetName(typeof(NotificationMessageKind), messageKind);
            // new List<string> copies messageArgs and throws ArgumentNullException if messageArgs
            // is null.
            this.alert = new AppleNotificationAlert()
                             {
                                localizationKey = kind,
                                localizationArgs = new List<string>(messageArgs)
                             };
            this.sound = sound;
        }

        [JsonConverter(typeof(AppleNotificationAlertConverter))]
        public AppleNotificationAlert alert { get; set; } // JSON could be a string or object..

        /// <summary>
        /// Null unless a badge constructor or the setter gives a value.
        /// </summary>
        public int? badge { get; set; }

        public string sound { get; set; }

        /// <summary>
        /// Written as "content-available". BoolConverter writes 1 when the value is true.
        /// </summary>
        [JsonProperty("content-available")]
        [JsonConverter(typeof(BoolConverter))]
        public bool? contentAvailable { get; set; }

        public string category { get; set; }
    }
}
