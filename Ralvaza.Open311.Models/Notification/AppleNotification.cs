/*
 * Builds an Apple push payload: an aps block made by the matching AppleNotificationAps
 * constructor, plus an optional request id. The payload is either plain message text or a
 * localization key with arguments.
 */
namespace Ralvaza.Open311.Models.Notification
{
    using Newtonsoft.Json;

    public class AppleNotification
    {
        /// <summary>
        /// Nothing in this class uses the constant. Callers pass it as the sound value.
        /// </summary>
        public const string DefaultSound = "default";

        /// <summary>
        /// Creates an alert with no body.
        /// </summary>
        public AppleNotification()
        {
            this.aps = new AppleNotificationAps();
        }

        public AppleNotification(string message)
        {
            this.aps = new AppleNotificationAps(message: message);
        }

        public AppleNotification(string message, int badge)
        {
            this.aps = new AppleNotificationAps(
                message: message, 
                badge: badge);
        }

        public AppleNotification(string message, string sound)
        {
            this.aps = new AppleNotificationAps(
                message: message, 
                sound: sound);
        }

        public AppleNotification(string message, int badge, string sound)
        {
            this.aps = new AppleNotificationAps(
                message: message, 
                badge: badge, 
                sound: sound);
        }

        /// <summary>
        /// Sound comes first here so that the params array can take the rest. The message kind name
        /// becomes the localization key, and args become its arguments.
        /// </summary>
        public AppleNotification(string sound, NotificationMessageKind messageKind, params string[] args)
        {
            this.aps = new AppleNotificationAps(
                sound: sound, 
                messageKind: messageKind, 
                messageArgs: args);
        }

        public AppleNotificationAps aps { get; set; }

        /// <summary>
        /// Serialized as "request-id", next to aps.
        /// </summary>
        [JsonProperty("request-id")]
        public string RequestId { get; set; }
    }
}
