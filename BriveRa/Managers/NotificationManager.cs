using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralvaza.Open311.Models.Notification;
using BriveRa.Common.Models;
using BriveRa.Data;

namespace BriveRa.Managers
{
    /// <summary>
    /// Singleton du manager des notifications.
    /// </summary>
    public sealed class NotificationManager
    {
        /// <summary>
        /// Service utilisé.
        /// </summary>
        private readonly INotificationService _service;

        /// <summary>
        /// Identifiant de l'appareil.
        /// </summary>
        private string DeviceId;

        /// <summary>
        /// Plateforme.
        /// </summary>
        private NotificationPlatform Platform;

        /// <summary>
        /// Singleton du manager des notifications.
        /// </summary>
        public static NotificationManager Instance { get; } = new NotificationManager();

        /// <summary>
        /// Vrai si le device est enregistré.
        /// </summary>
        public bool NotificationEnabled { get; set; }

        /// <summary>
        /// Constructeur.
        /// </summary>
        private NotificationManager()
        {
            // Instance is created eagerly when the type is first used, so this service always
            // exists before any call.
            _service = new PrinetorCloudNotificationService();
        }

        /// <summary>
        /// Initialiser le manager.
        /// </summary>
        /// <param name="deviceId">Identifiant de l'appareil</param>
        /// <param name="platform">Plateforme</param>
        public void Initialize(string deviceId, NotificationPlatform platform)
        {
            DeviceId = deviceId;
            Platform = platform;
        }

        /// <summary>
        /// Enregistrer le device dans le NH.
        /// </summary>
        /// <param name="tenant">Identifiant du tenant</param>
        /// <param name="handle">Handle du device</param>
        public async Task RegisterAsync(string tenant, string handle)
        {
            var deviceInstallationRequest = new DeviceInstallationRequest
            {
                tenant = tenant,
                installation_id = DeviceId,
                platform = Platform,
                handle = handle
            };

            // NotificationEnabled is set only if registration completes. If registration throws,
            // the flag keeps its previous value.
            await _service.RegisterAsync(deviceInstallationRequest).ConfigureAwait(false);

            NotificationEnabled = true;
        }

        /// <summary>
        /// Effectuer une demande de subscription à un tag.
        /// </summary>
        /// <param name="tenant">Identifiant du tenant</param>
        /// <param name="tag">Tag à subscriber</param>
        /// <exception cref="InvalidOperationException">Les notifications ne sont pas activées.</exception>
        /// <returns>Task</returns>
        public async Task SubscribeToTag(string tenant, string tag)
        {
            // The check runs before tag validation, so a disabled manager reports
            // InvalidOperationException even when the tag is also blank.
            CheckNotificationEnabled();

            if (string.IsNullOrWhiteSpace(tag))
            {
                throw new ArgumentNullException(nameof(tag), "Le paramètre tag de la méthode SubscribeToTag ne peut pas être null ou vide.");
            }

            var tagRequest = new NotificationTagRequest
            {
                tenant = tenant,
                installation_id = DeviceId,
                tag = tag
            };

            await _service.SubscribeToTagAsync(tagRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// Effectuer une demande de subscription à plusieurs tags.
        /// </summary>
        /// <param name="tenant">Identifiant du tenant</param>
        /// <param name="tags">Tags à subscriber</param>
        /// <exception cref="InvalidOperationException">Les notifications ne sont pas activées.</exception>
        /// <returns>Task</returns>
        public async Task SubscribeToTags(string tenant, List<string> tags)
        {
            // Unlike SubscribeToTag, the tags are not validated here, so a null or empty list is
            // passed straight to the service.
            CheckNotificationEnabled();

            var tagMultipleRequest = new NotificationMultipleTagsRequest
            {
                tenant = tenant,
                installation_id = DeviceId,
                tags = tags
            };

            await _service.SubscribeToMultipleTagsAsync(tagMultipleRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// Se désinscrire à toutes les notifications.
        /// </summary>
        /// <param name="tenant">Identifiant du tenant</param>
        /// <exception cref="InvalidOperationException">Les notifications ne sont pas activées.</exception>
        /// <returns>Task</returns>
        public async Task UnsubscribeToAllTagsAsync(string tenant)
        {
            CheckNotificationEnabled();

            // NotificationEnabled is left true after unsubscribing, because only tags are removed
            // and the device stays registered.
            await _service.UnsubscribeToAllTagsAsync(new UnsubscribeAllTagsRequest { Tenant = tenant, InstallationId = DeviceId })
                .ConfigureAwait(false);
        }

        private void CheckNotificationEnabled()
        {
            if (!NotificationEnabled)
            {
                throw new InvalidOperationException("Les notifications ne sont pas activées.");
            }
        }
    }
}
