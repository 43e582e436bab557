namespace Ralvaza.Open311.Models.Notification
{
    /// <summary>
    /// Encapsulates request uri
    /// </summary>
    public class NotificationGetTagsRequestUri : NotificationRequestBase
    {
    }
}
