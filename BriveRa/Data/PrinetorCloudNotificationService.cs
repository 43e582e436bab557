/*
 * Registers device installations and manages their notification tag subscriptions on a per-tenant
 * registrations endpoint. Each call formats the configured URL template with the request's tenant
 * and places the API key in either the JSON body or the query string. It then sends a PUT or
 * DELETE through a client created and disposed for that call. Only 200 and 204 count as success;
 * any other status throws an exception carrying the raw response body:
 * NotificationRegistrationException for registration, NotificationTagSubscriptionException for the
 * tag calls.
 */
using Ralvaza.Open311.Models.Notification;
using BriveRa.Common.Models;
using BriveRa.Configuration;
using BriveRa.Exceptions.Notifications;
using BriveRa.Extensions;
using BriveRa.Managers;
using BriveRa.Models;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using NullValueHandling = Flurl.NullValueHandling;
using TenantType = Ralvaza.Open311.Models.TenantKindDTO;

namespace BriveRa.Data
{
    /// <summary>
    /// Http implementation of the INotificationService
    /// </summary>
    public class PrinetorCloudNotificationService : INotificationService
    {
        /// <summary>
        /// The server base URI
        /// {0} = Tenant
        /// </summary>
        private static string ServerBaseUrlProduction => ConfigManager.Instance.Config.PrinetorCloudBaseUrl + "/{0}/open311/registrations";
        /// <summary>
        /// Copied from configuration once at construction. Each call writes it into the request
        /// object or the query string.
        /// </summary>
        private readonly string ApiKey;
        /// <summary>
        /// Still contains the {0} tenant placeholder; every method formats it with the request's
        /// tenant.
        /// </summary>
        private readonly string ServerBaseUrl;
        public PrinetorCloudNotificationService()
        {
            ApiKey = ConfigManager.Instance.Config.PrinetorCloudApiKey;
            ServerBaseUrl = ServerBaseUrlProduction;

            if (ConfigManager.Instance.Config.TenantType == TenantType.Production)
            {
                ServerBaseUrl = ServerBaseUrlProduction;
            }
        }
        /// <summary>
        /// Registers the asynchronous.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        /// <exception cref="BriveRa.Exceptions.Notifications.NotificationRegistrationException"></exception>
        public async Task RegisterAsync(DeviceInstallationRequest request)
        {
            //apikey
            request.api_key = ApiKey;

            // Create the full server address uri for installation
            var serverAddress = string.Format(ServerBaseUrl, request.tenant);

            // Create the json
            var serializedRequest = JsonConvert.SerializeObject(request);

            // The body includes the api_key set above, and the caller's request object keeps that
            // value after the call returns.
            using (var client = new HttpClient())
            {
                using (var jsonContent = new StringContent(serializedRequest, Encoding.UTF8, "application/json"))
                {
                    // Put (register) the notification
                    using (var response = await client.PutAsync(serverAddress, jsonContent).ConfigureAwait(false))
                    {
                        // Any status other than 200 or 204 fails, including other 2xx codes such
                        // as 201, and the response body becomes the exception message.
                        if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.NoContent)
                        {
                            throw new NotificationRegistrationException(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subscribe via a request in the url
        /// </summary>
        /// <param name="request">The request.</param>

        public async Task SubscribeToTagAsync(NotificationTagRequest request)
        {
            var uriPlusTenant = string.Format(ServerBaseUrl, request.tenant);
            //apikey in url
            var apiKey = Uri.EscapeDataString(ApiKey);
            // Only the key is escaped; installation_id and tag are inserted as given, so id 5 with
            // tag news gives "5/tags/news?api_key=" followed by the escaped key.
            var uriTagRequest = $"{request.installation_id}/tags/{request.tag}?api_key={apiKey}";
            var urlForTenantTag = Path.Combine(uriPlusTenant, uriTagRequest);

            // Create the json
            var serializedRequest = JsonConvert.SerializeObject(request);

            // The key travels in the query string here, yet the whole request is still serialized
            // as the PUT body.
            using (var client = new HttpClient())
            {
                using (var jsonContent = new StringContent(serializedRequest, Encoding.UTF8, "application/json"))
                {
                    // Use HTTP PUT to update (update the tag subscription)
                    using (var response = await client.PutAsync(urlForTenantTag, jsonContent).ConfigureAwait(false))
                    {
                        if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.NoContent)
                        {
                            throw new NotificationTagSubscriptionException(
                                await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subscribe to tag by passing the tags in the request body
        /// </summary>
        /// <param name="request">The request.</param>

        public async Task SubscribeToMultipleTagsAsync(NotificationMultipleTagsRequest request)
        {
            //apikey
            request.api_key = ApiKey;

            // Unlike SubscribeToTagAsync, this call carries the key in the body through
            // request.api_key, and its URL has no query string.
            var uriPlusTenant = string.Format(ServerBaseUrl, request.tenant);
            var urlTagRequest = $"{request.installation_id}/tags";
            var urlForTenantTags = Path.Combine(uriPlusTenant, urlTagRequest);

            // Create the json
            var serializedRequest = JsonConvert.SerializeObject(request);

            using (var client = new HttpClient())
            {
                using (var jsonContent = new StringContent(serializedRequest, Encoding.UTF8, "application/json"))
                {
                    // Use HTTP PUT to update (update the tag subscription)
                    using (var response = await client.PutAsync(urlForTenantTags, jsonContent).ConfigureAwait(false))
                    {
                        if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.NoContent)
                        {
                            throw new NotificationTagSubscriptionException(
                                await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribe from all tags
        /// </summary>
        /// <param name="request">The request.</param>
        public async Task UnsubscribeToAllTagsAsync(UnsubscribeAllTagsRequest request)
        {
            // Flurl's string extensions turn the formatted URL into a Url, append
            // InstallationId/tags/all, and add api_key, which is dropped if null.
            var path = string.Format(ServerBaseUrl, request.Tenant)
                .AppendPathSegment($"{request.InstallationId}/tags/all")
                .SetQueryParam("api_key", ApiKey, NullValueHandling.Remove);

            using (var client = new HttpClient())
            {
                // A DELETE with no body; the key and installation are identified only through the
                // URL.
                using (var response = await client.DeleteAsync(path).ConfigureAwait(false))
                {
                    if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.NoContent)
                    {
                        throw new NotificationTagSubscriptionException(
                            await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    }
                }
            }
        }
    }
}
