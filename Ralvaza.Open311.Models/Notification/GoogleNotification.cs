namespace Ralvaza.Open311.Models.Notification
{
    using Newtonsoft.Json;

    /// <summary>
    ///     Used for sending Google Cloud Messaging events.
    /// </summary>
    public class GoogleNotification
    {
        /// <summary>
        /// Google payload nests everything under "data" so the app itself handles display.
        /// </summary>
        public GoogleNotification(NotificationMessageKind messageKind, params string[] args)
        {
            this.Data = new GoogleNotificationData(messageKind, args);
        }

        [JsonProperty("data")]
        public GoogleNotificationData Data { get; set; }
    }

    /// <summary>
    ///     Class that represents the Google notification payload that is sent to Google Cloud Messaging.
    /// </summary>
    public class GoogleNotificationData
    {
        /// <summary>
        /// args is kept as given, so a null stays null.
        /// </summary>
        public GoogleNotificationData(NotificationMessageKind messageKind, string[] args)
        {
            this.MessageKind = messageKind;
            this.MessageArgs = args;
        }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// No string converter, so the kind is sent as its number; reordering the enum changes what
        /// phones receive.
        /// </summary>
        [JsonProperty("message-kind")]
        public NotificationMessageKind MessageKind { get; set; }

        [JsonProperty("message-args")]
        public string[] MessageArgs { get; set; }

        [JsonProperty("request-id")]
        public string RequestId { get; set; }
    }
}
