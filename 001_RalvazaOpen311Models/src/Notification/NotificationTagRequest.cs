namespace Ralvaza.Open311.Models.Notification
{
    /// <summary>
    /// Single-tag variant of the base notification request.
    /// </summary>
    public class NotificationTagRequest : NotificationRequestBase
    {
        public string tag { get; set; }
    }
}
