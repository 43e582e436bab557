/*
 * Wraps a tenant's Georeport service with two in-memory caches: one for the tenant's endpoint
 * settings from the discovery list, kept two hours, and one for service categories of a single
 * locale, kept five minutes. Read calls first resolve a supported locale through the endpoint
 * cache. They then start the request fetch and the category lookup together and join them, so each
 * returned request is mapped to its category by service code. Writes stamp the tenant and current
 * culture onto the outgoing request. A static factory hands out one shared manager per tenant
 * name, so its caches serve every caller of that tenant.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Ralvaza.Open311.Models.Georeport;
using BriveRa.Data;
using BriveRa.Extensions;
using BriveRa.Models;
using BriveRa.Models.Orm;

namespace BriveRa.Managers
{
    public class GeoreportManager
    {
        #region Fields 

        private IGeoreportService _service;
        /// <summary>
        /// Category cache: the list, when it was filled and for which locale; all three are written
        /// together by GetCategoriesAsync and read by GetCategoriesFromCacheAsync.
        /// </summary>
        private List<Open311Category> _cachedCategories;
        private DateTime? _cachedCategoriesLastUpdate = null;
        private string _cachedCategoriesLocale;
        /// <summary>
        /// Per instance, as its timestamp is, so each tenant's manager keeps its own endpoint.
        /// </summary>
        private GeoreportEndpoint _cachedEndpoint;
        /// <summary>
        /// Null until the first successful discovery lookup, which forces the first fetch.
        /// </summary>
        private DateTime? _cachedEndpointLastUpdate = null;

        #endregion


        #region Other

        /// <summary>
        /// Set only in the constructor; used as the discovery key and stamped on outgoing requests.
        /// </summary>
        public readonly string Tenant;

        /// <summary>
        /// Read at call time by the parameterless GetRequestsAsync, so it has to be set before that
        /// call to filter by account.
        /// </summary>
        public string AccountId { get; set; }

        #endregion

        #region Caching durations management

        /// <summary>
        /// Example: categories filled at minute 0 are reused at minute 3 and refetched at minute 6
        /// for the same locale.
        /// </summary>
        private TimeSpan _categoriesCacheDuration = TimeSpan.FromMinutes(5);
        private TimeSpan _endpointCacheDuration = TimeSpan.FromHours(2);

        #endregion

        #region Constructors, Destructors

        /// <summary>
        /// No cache is filled here; the first category or endpoint read triggers the fetch.
        /// </summary>
        public GeoreportManager(string tenant)
        {
            _service = new PrinetorCloudGeoreportService(tenant);
            _cachedCategories = new List<Open311Category>();
            Tenant = tenant;
        }

        #endregion Constructors, Destructors

        #region Categories

        /// <summary>
        /// Refetches when the cache was never filled, is older than five minutes, or holds another
        /// locale, so callers alternating between two locales refetch on every call.
        /// </summary>
        private async Task<List<Open311Category>> GetCategoriesFromCacheAsync(string locale)
        {
            // The cache holds one locale; another locale refills it.
            if ((_cachedCategoriesLastUpdate == null) || (DateTime.Now - _cachedCategoriesLastUpdate > _categoriesCacheDuration) || _cachedCategoriesLocale != locale)
            {
                // The result is not used here: GetCategoriesAsync writes the cache fields itself,
                // and the next line returns them.
                await GetCategoriesAsync(locale);
            }

            return _cachedCategories;
        }

        /// <summary>
        /// Always fetches from the service whatever the cache age, then replaces the cache, so a
        /// direct call also refreshes what later cached reads return.
        /// </summary>
        public async Task<List<Open311Category>> GetCategoriesAsync(string locale)
        {
            // Select is lazy; GroupBy below runs the conversion once and keeps the converted
            // objects, so icon changes made to them reach each category's service list.
            var services = (await _service.GetServicesAsync(locale).ConfigureAwait(false)).Select(s => s.ToOpen311Service());

            var categories = new List<Open311Category>();

            // Categories come out in the order in which each group first appears in the service
            // list.
            foreach (var group in services.GroupBy(service => service.Group))
            {
                // The icon comes from the group's first service only; the others keep their own
                // icons unless the first one is empty.
                string groupIcon = group.First().GroupIcon;
                if (String.IsNullOrEmpty(groupIcon))
                {
                    // The fallback icon is also written onto each service of the group, so the
                    // services and their category agree.
                    groupIcon = "new_query";
                    foreach (Open311Service categoryServiceType in group)
                    {
                        categoryServiceType.GroupIcon = groupIcon;
                    }
                }

                var category = new Open311Category(group.Key, groupIcon) { Services = new List<Open311Service>(group) };

                categories.Add(category);
            }

            _cachedCategories = categories;
            _cachedCategoriesLastUpdate = DateTime.Now;
            _cachedCategoriesLocale = locale;

            return categories;
        }

        /// <summary>
        /// Not cached: each call asks the service for the attribute definitions of one service code
        /// in the given locale and converts each one.
        /// </summary>
        public async Task<List<Open311ServiceAttributeDefinition>> GetServiceDefinitionAsync(string serviceCode, string locale)
        {
            var serviceDefinitionRequestParameters = new GeoreportRequestServiceDefinition()
            {
                tenant = Tenant,
                service_code = serviceCode,
                locale = locale
            };

            GeoreportResponseServiceDefinition serviceDefinition = await _service.GetServiceDefinitionAsync(serviceDefinitionRequestParameters).ConfigureAwait(false);

            return serviceDefinition.attributes.ConvertAll(a => a.ToOpen311ServiceAttributeDefinition());
        }

        #endregion

        #region Requests

        /// <summary>
        /// Wraps the id in a one-element list with no account filter and reuses the list path.
        /// </summary>
        public async Task<GeoreportRequest> GetRequestAsync(string requestId)
        {
            IEnumerable<GeoreportRequest> requests = await GetRequestsAsync(new List<string>() { requestId }).ConfigureAwait(false);
            // Takes the first match; an empty result list gives null.
            return requests?.FirstOrDefault();
        }

        /// <summary>
        /// Both tasks are started by the caller before this is entered, so the request fetch and
        /// the category lookup run at the same time.
        /// </summary>
        private async Task<IEnumerable<GeoreportRequest>> GetRequestsAsync(Task<GeoreportResponseServiceRequests> getRequestsTask, Task<Dictionary<string, Open311Category>> getCategoriesTask)
        {
            // If either task faults, WhenAll throws and nothing is mapped; afterwards Result does
            // not block, since both tasks are complete.
            await Task.WhenAll(getRequestsTask, getCategoriesTask).ConfigureAwait(false);

            // Requests with a null lat or Long are dropped before mapping.
            IEnumerable<GeoreportResponseServiceRequest> responseRequests = getRequestsTask.Result.Where(c => c.lat != null && c.Long != null);
            Dictionary<string, Open311Category> categories = getCategoriesTask.Result;

            // Mapping is deferred: ToGeoreportRequest runs each time the returned sequence is
            // enumerated, against the same categories dictionary.
            return responseRequests?.Select(r => r.ToGeoreportRequest(Tenant, categories));
        }

        /// <summary>
        /// The locale is resolved first because the category lookup needs it; this also loads or
        /// refreshes the endpoint cache and throws if the tenant is not in discovery.
        /// </summary>
        public async Task<IEnumerable<GeoreportRequest>> GetRequestsAsync(List<string> requestIds, string accountId = null)
        {
            var locale = await GetCompatibleLocaleAsync(CultureInfo.CurrentCulture.ToString()).ConfigureAwait(false);

            Task<GeoreportResponseServiceRequests> getRequestsTask = _service.GetRequestsAsync(requestIds, accountId);
            Task<Dictionary<string, Open311Category>> getCategoriesTask = this.GetCategoriesByServiceCodeAsync(locale);

            return await GetRequestsAsync(getRequestsTask, getCategoriesTask).ConfigureAwait(false);
        }

        /// <summary>
        /// Filters by the AccountId property as it stands at call time, unlike the overload that
        /// takes an explicit account id.
        /// </summary>
        public async Task<IEnumerable<GeoreportRequest>> GetRequestsAsync()
        {
            GeoreportRequestServiceRequests requestsParams = new GeoreportRequestServiceRequests()
            {
                tenant = Tenant,
                account_id = AccountId
            };

            var locale = await GetCompatibleLocaleAsync(CultureInfo.CurrentCulture.ToString()).ConfigureAwait(false);

            Task<GeoreportResponseServiceRequests> getRequestsTask = _service.GetRequestsAsync(requestsParams);
            Task<Dictionary<string, Open311Category>> getCategoriesTask = this.GetCategoriesByServiceCodeAsync(locale);

            return await GetRequestsAsync(getRequestsTask, getCategoriesTask).ConfigureAwait(false);
        }

        /// <summary>
        /// Overwrites locale and tenant on the caller's own request object; the locale is the raw
        /// current culture name, not passed through GetCompatibleLocaleAsync as the reads are.
        /// </summary>
        public async Task<GeoreportResponseServicePostRequest> PostRequest(GeoreportRequestServicePost request, IList<byte[]> photos)
        {
            request.locale = CultureInfo.CurrentCulture.ToString();
            request.tenant = Tenant;
            return await this._service.PostRequestAsync(request, photos).ConfigureAwait(false);
        }

        /// <summary>
        /// Flattens the cached categories into a map from service code to category; Dictionary.Add
        /// throws if the same service code sits in two categories.
        /// </summary>
        private async Task<Dictionary<string, Open311Category>> GetCategoriesByServiceCodeAsync(string locale)
        {
            var categoriesByServiceCode = new Dictionary<string, Open311Category>();
            var categories = await this.GetCategoriesFromCacheAsync(locale).ConfigureAwait(false);

            foreach (Open311Category category in categories)
            {
                foreach (Open311Service service in category.Services)
                {
                    categoriesByServiceCode.Add(service.ServiceCode, category);
                }
            }

            return categoriesByServiceCode;
        }

        #endregion Requests

        #region GeoReport Endpoint

        /// <summary>
        ///     Renvoie de manière asynchrone l'endpoint PrinetorCloud du tenant actuel, avec la durée de cache par défaut.
        /// </summary>
        private async Task<GeoreportEndpoint> GetTenantEndpointFromCacheAsync()
        {
            // 1. (Re)fetch current tenant endpoint if none in cache or cache is too old.
            if ((_cachedEndpointLastUpdate == null) || (DateTime.Now - _cachedEndpointLastUpdate > _endpointCacheDuration))
            {
                // The return value is unused: GetTenantEndpointAsync stores the endpoint and its
                // timestamp, which are read back below.
                await GetTenantEndpointAsync().ConfigureAwait(false);
            }

            // 2. Return endpoint from cache
            return _cachedEndpoint;
        }

        /// <summary>
        ///     Récupère l'endpoint du tenant dans la liste des endpoints PrinetorCloud. Lève une exception si le tenant actuel n'y figure pas.
        /// </summary>
        private async Task<GeoreportEndpoint> GetTenantEndpointAsync()
        {
            // Reads the whole discovery list through the static service call and keeps the first
            // endpoint whose tenant_id equals Tenant exactly.
            GeoreportEndpoint endpoint = (from s in (await PrinetorCloudGeoreportService.GetDiscoveryAsync().ConfigureAwait(false)).endpoints where s.tenant_id == Tenant select s).FirstOrDefault();

            if (endpoint == null)
            {
                // The cache fields are left untouched on this path, so the next read tries
                // discovery again.
                throw new ArgumentException("Erreur : le tenant '" + Tenant + "' n'est pas dans la liste fournie par le GET\u00A0Discovery");
            }

            _cachedEndpoint = endpoint;
            _cachedEndpointLastUpdate = DateTime.Now;

            return _cachedEndpoint;
        }

        /// <summary>
        /// Récupère la locale compatible la "plus proche" de la langue fournie, parmi celles supportées par le tenant.
        /// </summary>
        /// <returns>Locale compatible</returns>
        public async Task<string> GetCurrentCompatibleLocaleAsync()
        {
            string currentLocale = CultureInfo.CurrentCulture.ToString();
            return await GetCompatibleLocaleAsync(currentLocale).ConfigureAwait(false);
        }

        /// <summary>
        /// With locales [fr-FR, en-US]: en-US matches exactly; en-GB falls back to the two-letter
        /// prefix en and gets en-US; de-DE, or an empty name from the invariant culture, gets
        /// fr-FR. Comparisons are case-sensitive, and the list must hold at least one locale.
        /// </summary>
        public async Task<string> GetCompatibleLocaleAsync(string locale)
        {
            var locales = (await GetTenantEndpointFromCacheAsync().ConfigureAwait(false)).locales;

            // 1. If no locale is given, use the default one (the first one)
            if (string.IsNullOrWhiteSpace(locale))
            {
                return locales[0];
            }

            // 2. If the current locale is supported, use it directly
            string currentCompatibleLocale = locales.FirstOrDefault(l => l == locale);
            if (!string.IsNullOrWhiteSpace(currentCompatibleLocale))
            {
                return currentCompatibleLocale;
            }

            // 3. It it is not supported, we try to approximate with a compatible one (eg, en-gb matches en-us)
            string lang = locale.Substring(0, 2);
            // Find returns the first locale sharing the two-letter prefix, so the order of the
            // list decides between, say, en-US and en-AU.
            var approximative = locales.Find(l => l.Substring(0, 2) == lang);

            if (!string.IsNullOrEmpty(approximative))
            {
                return approximative;
            }

            // 4. If the language is not supported at all, we use the default one (the first one)

            return locales[0];
        }

        /// <summary>
        /// This and the next setting come from the cached endpoint, so a change on the server can
        /// take up to two hours to show.
        /// </summary>
        public async Task<bool> GetCurrentUserRequestsOnlyFlagAsync()
        {
            return (await GetTenantEndpointFromCacheAsync().ConfigureAwait(false)).current_user_requests_only;
        }

        public async Task<int?> GetClosedRequestDisplayDurationTenantAsync()
        {
            return (await GetTenantEndpointFromCacheAsync().ConfigureAwait(false)).closed_request_display_duration;
        }

        #endregion GeoReport Endpoint

        #region Account & Followed Requests
        /// <summary>
        /// Same join as GetRequestsAsync, with the request list chosen by account: followed
        /// requests here, requests the account created in the next method.
        /// </summary>
        public async Task<IEnumerable<GeoreportRequest>> GetFollowedRequestsAsync(string accountId)
        {
            var locale = await GetCompatibleLocaleAsync(CultureInfo.CurrentCulture.ToString()).ConfigureAwait(false);

            Task<GeoreportResponseServiceRequests> getRequestsTask = _service.GetFollowedRequestsAsync(accountId);
            Task<Dictionary<string, Open311Category>> getCategoriesTask = this.GetCategoriesByServiceCodeAsync(locale);

            return await GetRequestsAsync(getRequestsTask, getCategoriesTask).ConfigureAwait(false);
        }

        public async Task<IEnumerable<GeoreportRequest>> GetRequestsCreatedByAsync(string accountId)
        {
            var locale = await GetCompatibleLocaleAsync(CultureInfo.CurrentCulture.ToString()).ConfigureAwait(false);

            Task<GeoreportResponseServiceRequests> getRequestsTask = _service.GetRequestsCreatedByAsync(accountId);
            Task<Dictionary<string, Open311Category>> getCategoriesTask = this.GetCategoriesByServiceCodeAsync(locale);

            return await GetRequestsAsync(getRequestsTask, getCategoriesTask).ConfigureAwait(false);
        }

        public async Task<bool> FollowRequestAsync(string tenant, string serviceRequestId, bool followed, string follower)
        {
            return await _service.FollowRequestAsync(serviceRequestId, followed, follower).ConfigureAwait(false);
        }

        #endregion Account & Followed Requests
    }

    #region Static factory, to reuse existing instances of GeoreportManager

    /// <summary>
    /// Keeps one manager per tenant string for the life of the process, so category and endpoint
    /// caches are shared; keys compare ordinally and case-sensitively, so differently cased names
    /// get separate managers.
    /// </summary>
    public static class GeoreportManagerFactory
    {
        static readonly Dictionary<string, GeoreportManager> _managers = new Dictionary<string, GeoreportManager>();

        public static GeoreportManager GetTenantGeoreportManager(string tenant)
        {
            if (_managers.ContainsKey(tenant))
            {
                return _managers[tenant];
            }

            var manager = new GeoreportManager(tenant);
            _managers.Add(tenant, manager);

            return manager;
        }
    }

    #endregion Static factory, to reuse existing instances of GeoreportManager
}
