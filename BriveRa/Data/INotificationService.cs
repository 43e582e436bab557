/*
 * Push-notification calls that register a device installation, subscribe it to one tag or several,
 * and remove every tag of an installation.
 */
using System.Threading.Tasks;
using BriveRa.Common.Models;
using Ralvaza.Open311.Models.Notification;

namespace BriveRa.Data
{
    /// <summary>
    /// Push-notification registration calls.
    /// </summary>
    public interface INotificationService
    {
        Task RegisterAsync(DeviceInstallationRequest request);

        Task SubscribeToTagAsync(NotificationTagRequest request);

        Task SubscribeToMultipleTagsAsync(NotificationMultipleTagsRequest request);

        Task UnsubscribeToAllTagsAsync(UnsubscribeAllTagsRequest request);
    }
}
