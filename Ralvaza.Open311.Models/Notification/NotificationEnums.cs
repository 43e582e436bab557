namespace Ralvaza.Open311.Models.Notification
{
    /// <summary>
    /// Kinds of push notification message.
    /// </summary>
    public enum NotificationMessageKind
    {
        Free,
        SequenceNumberUpdated,
        GenericRequestUpdated,
        SpecificRequestUpdated,
        Test,
        OpenRequestStateChanged,
        NewRequestCreated,
        RequestCommentCreated
    }

    /// <summary>
    /// Push services a notification can target.
    /// </summary>
    public enum NotificationPlatform
    {
        mpns, //windows phone 7 and 8
        wns, //store apps
        apns, //iphone
        gcm //google cloud messaging : android

    }
}
