/*
 * Data contract for sending several notification tags for one installation, on top of
 * NotificationRequestBase.
 */
namespace Ralvaza.Open311.Models.Notification
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class NotificationMultipleTagsRequest : NotificationRequestBase
    {
        /// <summary>
        /// Starts empty, so an instance built in code never holds a null list unless the list is
        /// set to null.
        /// </summary>
        [DataMember]
        public List<string> tags { get; set; } = new List<string>();
    }
}
