/*
 * An error returned by the notification API, as a numeric code and a description.
 */
namespace Ralvaza.Open311.Models.Notification
{
    using Ralvaza.Open311.Models.Georeport;

    public class NotificationResponseError
    {
        public int code { get; set; }

        public string description { get; set; }
    }
}
