/*
 * Data contract for sending a single notification tag for one installation.
 */
namespace Ralvaza.Open311.Models.Notification
{
    using System.Runtime.Serialization;

    [DataContract]
    public class NotificationTagRequest : NotificationRequestBase
    {
        [DataMember]
        public string tag { get; set; }
    }
}
