/*
 * Talks to a per-tenant GeoReport v2 HTTP API through an HttpClient that each instance owns. The
 * constructor gives that client the tenant URL as its base address, so instance methods pass only
 * relative paths such as services.json or requests.json. Read methods send GETs and, on success,
 * parse the JSON body; request lists always go through ExtendedRequestConverter. On failure most
 * methods throw GeoreportException carrying the first description from the body's error list.
 * GetDiscoveryAsync is static and uses a short-lived client against the root discovery URL. The
 * request-list overload fetches open and recently closed reports in parallel and merges them,
 * while posting and following send multipart form data and a JSON patch body.
 */
using Ralvaza.Open311.Models.Georeport;
using BriveRa.Converters;
using BriveRa.Configuration;
using BriveRa.Exceptions;
using BriveRa.Extensions;
using BriveRa.Managers;
using BriveRa.Models;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using NullValueHandling = Flurl.NullValueHandling;
using TenantType = Ralvaza.Open311.Models.TenantKindDTO;

namespace BriveRa.Data
{
    /// <summary>
    /// Http implementation of the IGeoreportService
    /// </summary>
    public class PrinetorCloudGeoreportService : IGeoreportService
    {
        /// <summary>
        /// Re-read from configuration on every access rather than cached, so the constructor and
        /// GetDiscoveryAsync each see the value current at the time of the call.
        /// </summary>
        private static string ServerBaseDomainProduction => ConfigManager.Instance.Config.PrinetorCloudBaseUrl;
        /// <summary>
        /// A format template with a {0} tenant placeholder: a base B gives "B/{0}/georeport/v2/".
        /// It is kept so that GetRequestsAsync(request) can format it for request.tenant, not just
        /// for the constructor's tenant.
        /// </summary>
        private readonly string _serverBaseUrl;
        /// <summary>
        /// The API key from configuration. It is sent in the query string when an account id is
        /// given or an account path is used, and as a form field when posting.
        /// </summary>
        private readonly string _apiKey;
        /// <summary>
        /// The template formatted with the constructor's tenant. It ends with a slash, so relative
        /// paths resolve under georeport/v2/ instead of replacing its last segment.
        /// </summary>
        private readonly string _serverTenantUrl;

        #region Members

        /// <summary>
        /// Configured only in the constructor, and every instance method sends through it, so every
        /// relative path here resolves against the constructor's tenant.
        /// </summary>
        readonly HttpClient Client = new HttpClient();

        #endregion

        public PrinetorCloudGeoreportService(string tenant)
        {
            var urlDomain = ServerBaseDomainProduction;
            if (ConfigManager.Instance.Config.TenantType == TenantType.Production)
            {
                urlDomain = ServerBaseDomainProduction;
            }
            // The doubled braces survive interpolation as a literal {0}. The next line fills it,
            // and GetRequestsAsync(request) fills it again for another tenant.
            _serverBaseUrl = $"{urlDomain}/{{0}}/georeport/v2/";
            _serverTenantUrl = string.Format(_serverBaseUrl, tenant);
            // Each instance has its own client, so all relative paths below resolve against the
            // tenant set here. Its Accept header is set once here, so concurrent calls never change
            // the shared headers.
            Client.BaseAddress = new Uri(_serverTenantUrl);
            Client.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
            // Copied once per instance, so a later change to the configured key does not reach an
            // existing instance.
            _apiKey = ConfigManager.Instance.Config.PrinetorCloudApiKey;
        }

        /// <summary>
        /// Needs no tenant, so it builds the root discovery URL itself and sends through its own
        /// disposed client rather than the tenant-based instance client.
        /// </summary>
        public static async Task<GeoreportResponseDiscovery> GetDiscoveryAsync()
        {
            var baseUrlDomain = ServerBaseDomainProduction;
            if (ConfigManager.Instance.Config.TenantType == TenantType.Production)
            {
                baseUrlDomain = ServerBaseDomainProduction;
            }

            var serverUrl = $"{baseUrlDomain}/georeport/v2/discovery.json";

            var request = new HttpRequestMessage(HttpMethod.Get, serverUrl);

            using (var client = new HttpClient())
            {
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    // A non-success status ends in ArgumentException rather than
                    // GeoreportException, and the response body is not read.
                    if (response?.IsSuccessStatusCode ?? false)
                    {
                        var responsejson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // The raw string is parsed with Json.NET; a body consisting of the JSON
                        // literal null yields a null result rather than an exception.
                        return JsonConvert.DeserializeObject<GeoreportResponseDiscovery>(responsejson);

                    }
                    else
                    {
                        throw new ArgumentException("Erreur de récupération du Discovery dans GetTenants");
                    }
                }
            }
        }

        /// <summary>
        /// locale is put into the query string as given, so "fr" produces services.json?locale=fr
        /// relative to the tenant base address.
        /// </summary>
        public async Task<GeoreportResponseServices> GetServicesAsync(string locale)
        {
            // HTTP GET
            using (var response = await Client.GetAsync($"services.json?locale={locale}").ConfigureAwait(false))
            {
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsAsync<GeoreportResponseServices>().ConfigureAwait(false);
                }
                else
                {
                    // The failure body is read as a list of errors, and only the first entry's
                    // description becomes the exception message.
                    throw new GeoreportException((await response.Content.ReadAsAsync<GeoreportResponseErrors>().ConfigureAwait(false))[0].description);
                }
            }
        }

        public async Task<GeoreportResponseServiceDefinition> GetServiceDefinitionAsync(
            GeoreportRequestServiceDefinition request)
        {
            // HTTP GET
            using (var response = await Client.GetAsync($"services/{request.service_code}.json?locale={request.locale}").ConfigureAwait(false))
            {
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsAsync<GeoreportResponseServiceDefinition>().ConfigureAwait(false);
                }
                else
                {
                    // Unlike the other calls here, failure reports the HTTP reason phrase rather
                    // than the description from the body's error list.
                    throw new GeoreportException(response.ReasonPhrase);
                }
            }
        }

        public async Task<GeoreportResponseServiceRequest> GetRequestAsync(string requestId)
        {
            // Wraps the single id in a list and reuses the id-based overload. An empty result
            // becomes GeoreportRequestNotFoundException, while HTTP failures surface as
            // GeoreportException from that call.
            var items = await GetRequestsAsync(requestIds: new List<String> { requestId }).ConfigureAwait(false);
            if (items.Any())
                return items[0];
            throw new GeoreportRequestNotFoundException(requestId);
        }

        public async Task<GeoreportResponseServiceRequests> GetRequestsAsync(List<string> requestIds, string accountId = null)
        {
            // HTTP GET
            var requestId = String.Join(",", requestIds);

            try
            {
                // The ids are joined with commas into a single service_request_id value, so ids
                // "12" and "34" are sent as service_request_id=12,34.
                var path = new Url("requests.json")
                    .SetQueryParam("extensions", "true", NullValueHandling.Remove)
                    .SetQueryParam("service_request_id", requestId, NullValueHandling.Remove);
                // The account filter and the API key go together: without accountId the query
                // carries neither.
                if (accountId != null)
                {
                    // SetQueryParam changes this Url in place, so the returned value does not need
                    // to be reassigned.
                    path.SetQueryParam("account_id", accountId, NullValueHandling.Remove);
                    path.SetQueryParam("api_key", _apiKey, NullValueHandling.Remove);
                }

                // The Url converts implicitly to its relative string, which the client resolves
                // against the tenant base address.
                using (var response = await Client.GetAsync(path).ConfigureAwait(true))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // The body is parsed with ExtendedRequestConverter, the same converter
                        // every request-list call here uses.
                        return JsonConvert.DeserializeObject<GeoreportResponseServiceRequests>(responseString, new ExtendedRequestConverter());
                    }

                    throw new GeoreportException((await response.Content.ReadAsAsync<GeoreportResponseErrors>().ConfigureAwait(false))[0].description);
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a single list for request.tenant: open requests in every detailed status but two,
        /// followed by closed requests updated within the tenant's display window. Both queries get
        /// the account filter and API key only when account_id is set.
        /// </summary>
        public async Task<GeoreportResponseServiceRequests> GetRequestsAsync(GeoreportRequestServiceRequests request)
        {
            // Open and closed requests both use this absolute URL built from request.tenant.
            var urlWithTenant = string.Format(_serverBaseUrl, request.tenant);
            var uri = new Uri(urlWithTenant);

            var path = new Url("requests.json");
            // Every member of the detailed-status enum except state_anomaly_error and closed is
            // sent by name in detailed_statuses, so a member added to the enum joins this filter
            // without further change.
            var validStatusesForPath = Enum.GetValues(typeof(GeoreportRequestStatusDetailed))
                .Cast<GeoreportRequestStatusDetailed>().ToList();
            //Remove non usefull statuses for getting requests
            validStatusesForPath.Remove(GeoreportRequestStatusDetailed.state_anomaly_error);
            validStatusesForPath.Remove(GeoreportRequestStatusDetailed.closed);
            // Enum.GetName returns the declared member name, so each status is sent in its source
            // spelling, joined with commas.
            var detailedStatuses = validStatusesForPath.Select(s => Enum.GetName(typeof(GeoreportRequestStatusDetailed), s));
            var detailedStatusesQueryParam = String.Join(",", detailedStatuses);
            path.SetQueryParam("detailed_statuses", detailedStatusesQueryParam, NullValueHandling.Remove);
            path.SetQueryParam("status", GeoreportRequestStatus.open.ToString(), NullValueHandling.Remove);
            if (request.account_id != null)
            {
                path.SetQueryParam("account_id", request.account_id, NullValueHandling.Remove);
                path.SetQueryParam("api_key", _apiKey, NullValueHandling.Remove);
            }

            path.SetQueryParam("extensions", "true", NullValueHandling.Remove);

            // The tenant's manager supplies only the closed-request window. The open query below
            // does not depend on it.
            var manager = GeoreportManagerFactory.GetTenantGeoreportManager(request.tenant);

            #region Load open and closed requests

            // Started without awaiting, so the open-requests GET runs while the closed-request
            // window is being computed.
            var getOpenRequestsTask = Client.GetAsync(urlWithTenant + path);

            var closedRequestsPath = new Url("requests.json")
                .SetQueryParam("status", GeoreportRequestStatus.closed.ToString(), NullValueHandling.Remove)
                .SetQueryParam("extensions", "true", NullValueHandling.Remove);

            // The tenant's manager decides how long closed reports stay visible. When it has no value,
            // null falls back to 30 days.
            int days = await manager.GetClosedRequestDisplayDurationTenantAsync().ConfigureAwait(false) ?? 30;
            // The window starts at local midnight, days before today, converted to UTC. For
            // example, with days = 30 it starts at local midnight thirty days ago.
            var appsStartDate = DateTime.Today.AddDays(-days).ToUniversalTime();
            // The round-trip "o" format renders the UTC value in ISO 8601 with a trailing Z, which
            // is sent as updated_after.
            var date = appsStartDate.ToString("o");
            closedRequestsPath.SetQueryParam("updated_after", date,NullValueHandling.Remove);
            if (request.account_id != null)
            {
                closedRequestsPath.SetQueryParam("account_id", request.account_id, NullValueHandling.Remove);
                closedRequestsPath.SetQueryParam("api_key", _apiKey, NullValueHandling.Remove);
            }

            var getClosedRequestsTask = Client.GetAsync(urlWithTenant + closedRequestsPath);

            // Neither response is examined until both GETs finish. A transport failure in either
            // one faults the await and propagates from here.
            await Task.WhenAll(getOpenRequestsTask, getClosedRequestsTask).ConfigureAwait(false);
            #endregion

            // Both tasks have already completed, so .Result returns immediately without blocking.
            using (var openRequestsResponse = getOpenRequestsTask.Result)
            using (var closedRequestsResponse = getClosedRequestsTask.Result)
            {
                // Data is returned only when both calls succeed; otherwise the successful
                // response's data is discarded.
                if (openRequestsResponse.IsSuccessStatusCode
                    && closedRequestsResponse.IsSuccessStatusCode)
                {
                    var openRequestsResponseString =
                        await openRequestsResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var openRequests = JsonConvert
                        .DeserializeObject<GeoreportResponseServiceRequests>(openRequestsResponseString,
                            new ExtendedRequestConverter());

                    var closedRequestsResponseString = await closedRequestsResponse.Content.ReadAsStringAsync();
                    var closedRequests = JsonConvert
                        .DeserializeObject<GeoreportResponseServiceRequests>(closedRequestsResponseString,
                            new ExtendedRequestConverter());

                    // A fresh list is built so that the open requests come first and the closed
                    // ones after.
                    var serviceRequests = new GeoreportResponseServiceRequests();
                    serviceRequests.AddRange(openRequests);
                    serviceRequests.AddRange(closedRequests);

                    return serviceRequests;
                }

                // When both calls fail, the open response's error is the one reported.
                if (!openRequestsResponse.IsSuccessStatusCode)
                    throw new GeoreportException(
                        (await openRequestsResponse.Content.ReadAsAsync<GeoreportResponseErrors>())[0].description);

                throw new GeoreportException(
                    (await closedRequestsResponse.Content.ReadAsAsync<GeoreportResponseErrors>())[0].description);
            }
        }

        /// <summary>
        /// Sends a multipart form to requests.json and returns the first entry of the parsed reply.
        /// Any failure status becomes a GeoreportException carrying the first error description.
        /// </summary>
        public async Task<GeoreportResponseServicePostRequest> PostRequestAsync(GeoreportRequestServicePost request, IList<Byte[]> photos)
        {
            using (var content = new MultipartFormDataContent())
            {
                // Mandatory fields
                content.Add(new StringContent(request.service_code), "service_code");
                // The API key travels in the form body here rather than the query string.
                // StringContent rejects null, so a missing key, service_code, locale or
                // description throws before anything is sent.
                content.Add(new StringContent(_apiKey), "api_key");
                content.Add(new StringContent(request.locale), "locale");
                content.Add(new StringContent(request.description), "description");

                #region Optional fields

                // Optional fields are added only when they hold non-whitespace text, so blank
                // values are left out rather than sent empty.
                if (!string.IsNullOrWhiteSpace(request.address_string))
                    content.Add(new StringContent(request.address_string), "address_string");

                // nameof(request.Long).ToLower() yields the field name "long".
                if (!string.IsNullOrWhiteSpace(request.Long))
                    content.Add(new StringContent(request.Long), nameof(request.Long).ToLower());

                if (!string.IsNullOrWhiteSpace(request.lat))
                    content.Add(new StringContent(request.lat), "lat");

                if (!string.IsNullOrWhiteSpace(request.device_id))
                    content.Add(new StringContent(request.device_id), "device_id");

                if (!string.IsNullOrWhiteSpace(request.account_id))
                    content.Add(new StringContent(request.account_id), "account_id");

                if (!string.IsNullOrWhiteSpace(request.first_name))
                    content.Add(new StringContent(request.first_name), "first_name");

                if (!string.IsNullOrWhiteSpace(request.last_name))
                    content.Add(new StringContent(request.last_name), "last_name");

                if (!string.IsNullOrWhiteSpace(request.phone))
                    content.Add(new StringContent(request.phone), "phone");

                if (!string.IsNullOrWhiteSpace(request.email))
                    content.Add(new StringContent(request.email), "email");

                if (!string.IsNullOrWhiteSpace(request.title))
                    content.Add(new StringContent(request.title), "title");

                // Attributes
                var items = request.attributes.Where(kvp => !string.IsNullOrWhiteSpace(kvp.Value));
                // Each attribute with a non-blank value becomes a field named attribute[key]; for
                // example, key 7 with value "yes" is sent as attribute[7]. request.attributes must
                // not be null, because Where throws on a null source.
                foreach (var kvp in items)
                {
                    content.Add(new StringContent(kvp.Value), $"attribute[{kvp.Key}]");
                }

                for (int i = 0; i < photos.Count; i++)
                {
                    // Photos are numbered from 1 after a literal 0: index 0 gives media_01.jpg and
                    // index 9 gives media_010.jpg. The same string serves as both field name and
                    // file name.
                    var filename = $"media_0{i + 1}.jpg";
                    content.Add(new ByteArrayContent(photos[i]), filename, filename);
                }

                #endregion

                // Declared outside the try so the finally block can dispose it whichever branch
                // returns or throws. It stays null if PostAsync itself throws.
                HttpResponseMessage response = null;

                try
                {
                    response = await Client.PostAsync("requests.json", content).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        return (await response.Content.ReadAsAsync<GeoreportResponseServicePost>()
                            .ConfigureAwait(false))[0];
                    }
                    else
                    {
                        throw new GeoreportException((await response.Content
                                .ReadAsAsync<GeoreportResponseErrors>()
                                .ConfigureAwait(false))[0]
                            .description);
                    }
                }
                finally
                {
                    response?.Dispose();
                }
            }
        }

        /// <summary>
        /// GETs accounts/{accountId}/followed with the API key and extensions. It returns the
        /// parsed request list or throws GeoreportException with the first error description.
        /// </summary>
        public async Task<GeoreportResponseServiceRequests> GetFollowedRequestsAsync(string accountId)
        {
            try
            {
                var path = new Flurl.Url("accounts")
                    .AppendPathSegments(accountId, "followed")
                    .SetQueryParam("api_key", _apiKey, NullValueHandling.Remove)
                    .SetQueryParam("extensions", "true", NullValueHandling.Remove);

                using (var response = await Client.GetAsync(path).ConfigureAwait(true))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<GeoreportResponseServiceRequests>(responseString,
                            new ExtendedRequestConverter());

                    }
                    else
                    {
                        throw new GeoreportException((await response.Content
                            .ReadAsAsync<GeoreportResponseErrors>())[0]
                            .description);
                    }
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Same flow as GetFollowedRequestsAsync, but on the account's created path.
        /// </summary>
        public async Task<GeoreportResponseServiceRequests> GetRequestsCreatedByAsync(string accountId)
        {
            try
            {
                var path = new Url("accounts")
                    .AppendPathSegments(accountId, "created")
                    .SetQueryParam("api_key", _apiKey, NullValueHandling.Remove)
                    .SetQueryParam("extensions", "true", NullValueHandling.Remove);

                using (var response = await Client.GetAsync(path).ConfigureAwait(true))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<GeoreportResponseServiceRequests>(responseString,
                            new ExtendedRequestConverter());
                    }
                    else
                    {
                        throw new GeoreportException((await response.Content
                            .ReadAsAsync<GeoreportResponseErrors>())[0]
                            .description);
                    }
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Adds or removes a follower with a PATCH to requests/{id}/followers. It returns true on
        /// success and otherwise throws, so false is never returned.
        /// </summary>
        public async Task<bool> FollowRequestAsync(string serviceRequestId, bool followed, string follower)
        {
            var path = new Url("requests")
                .AppendPathSegments(serviceRequestId, "followers")
                .SetQueryParam("api_key", _apiKey, NullValueHandling.Remove);

            HttpMethod method = new HttpMethod("PATCH");
            var op = followed ? "add" : "remove";
            // A one-operation patch array. For example, followed = true with follower "abc" gives
            // [{"op":"add","path":"","value":"abc"}].
            var content = JsonConvert.SerializeObject(new[] { new { op = op, path = "", value = follower } });
            // The relative Url becomes a relative request URI, which the client resolves against
            // its tenant base address when sending.
            var request = new HttpRequestMessage(method, path)
            {
                Content = new StringContent(content, Encoding.UTF8, "application/json")
            };

            try
            {
                using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }

                    throw new GeoreportException((await response.Content
                            .ReadAsAsync<GeoreportResponseErrors>())[0]
                        .description);
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }
    }
}
