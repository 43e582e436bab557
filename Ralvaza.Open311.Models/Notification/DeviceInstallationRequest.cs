/*
 * Data contract for registering a device: the tenant, key and installation id from
 * NotificationRequestBase, plus a platform and a push handle.
 */
namespace Ralvaza.Open311.Models.Notification
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DeviceInstallationRequest : NotificationRequestBase
    {
        [DataMember]
        public NotificationPlatform? platform { get; set; }

        [DataMember]
        public string handle { get; set; }

    }
}
