// CityCloud: stands in for the Open311 GeoReport v2 cloud ("PrinetorCloud") with its notification
// registrations, and for Google's web map services (static map, geocoding, place autocomplete/details).
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using Ralvaza.Open311.Models.Georeport;
using Ralvaza.Open311.Models.Notification;

namespace CityCloud
{
    public static class Program
    {
        public static void Main(string[] args) => CityCloudApp.Build(args).Run();
    }

    public static class CityCloudApp
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Builds and starts CityCloud on url (port 0 = a free port); see BaseUrl and State.</summary>
        public static async Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0", string dataFile = null)
        {
            var app = Build(new[] { "--urls", url, "--Logging:LogLevel:Default", "Warning" }, dataFile);
            await app.StartAsync();
            return app;
        }

        public static CloudState State(this WebApplication app) => app.Services.GetRequiredService<CloudState>();

        public static string BaseUrl(this WebApplication app) => app.Urls.First();

        /// <summary>Builds the app (not started). Data: dataFile, else --data FILE, else data.json beside the assembly.</summary>
        public static WebApplication Build(string[] args, string dataFile = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory,
                ApplicationName = typeof(CityCloudApp).Assembly.GetName().Name
            });
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var path = dataFile ?? builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
            var st = CloudState.Load(path);
            builder.Services.AddSingleton(st);
            var app = builder.Build();
            MapOpen311(app, st);
            MapRegistrations(app, st);
            MapGoogle(app, st);
            return app;
        }

        static IResult Json(object o, int status = 200) =>
            Results.Text(JsonConvert.SerializeObject(o, CloudState.Settings), "application/json", Encoding.UTF8, status);

        static IResult Error(int code, string description) =>
            Json(new GeoreportResponseErrors { new GeoreportResponseError { code = code, description = description } }, code);

        /// <summary>
        /// The GeoReport v2 spec picks a city with a jurisdiction_id query parameter; here the
        /// tenant is the first path segment and jurisdiction_id is ignored.
        /// </summary>
        static IResult WithTenant(CloudState st, string tenant, Func<CloudTenant, IResult> f)
        {
            lock (st.Sync)
            {
                var t = st.Tenant(tenant);
                return t == null ? Error(404, $"Unknown tenant '{tenant}'") : f(t);
            }
        }

        static string Q(HttpRequest req, string name) =>
            string.IsNullOrWhiteSpace(req.Query[name]) ? null : req.Query[name].ToString().Trim();

        static List<string> Split(string s) =>
            (s ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        static string Root(HttpRequest req) => $"{req.Scheme}://{req.Host}{req.PathBase}";

        static string MediaUrl(HttpRequest req, CloudTenant t, CloudReport r, string name) =>
            $"{Root(req)}/{t.endpoint.tenant_id}/georeport/v2/media/{Uri.EscapeDataString(r.service_request_id)}/{Uri.EscapeDataString(name)}";

        static GeoreportResponseServiceRequest ToResponse(HttpRequest req, CloudTenant t, CloudReport r, bool extensions, string accountId)
        {
            var media = r.photos.Select(p => MediaUrl(req, t, r, p.Key)).ToList();
            return new GeoreportResponseServiceRequest
            {
                service_request_id = r.service_request_id,
                status = r.status,
                status_notes = r.status_notes,
                service_name = t.L(t.Service(r.service_code)?.service_name, r.locale) ?? r.service_code,
                service_code = r.service_code,
                description = r.description,
                agency_responsible = r.agency_responsible,
                service_notice = r.service_notice,
                requested_datetime = r.requested_datetime,
                updated_datetime = r.updated_datetime,
                expected_datetime = r.expected_datetime,
                address = r.address,
                address_id = r.address_id,
                zipcode = r.zipcode,
                lat = r.lat.ToString("R", Inv),
                Long = r.lng.ToString("R", Inv),
                locale = r.locale ?? t.DefaultLocale,
                media_url = media.FirstOrDefault(),
                extended_attributes = !extensions ? null : new GeoreportResponseExtendedAttribute
                {
                    DetailedStatus = r.detailed_status.ToList(),
                    external_id = r.external_id,
                    followers_count = r.followers.Count,
                    followed = accountId == null ? (bool?)null : r.followers.Contains(accountId),
                    is_creator = accountId == null ? (bool?)null : r.account_id == accountId,
                    media_urls = media,
                    title = r.title
                }
            };
        }

        static IResult Answer(HttpRequest req, CloudTenant t, IEnumerable<CloudReport> reports, string accountId, bool extended = false)
        {
            var ext = extended || string.Equals(Q(req, "extensions"), "true", StringComparison.OrdinalIgnoreCase);
            var list = new GeoreportResponseServiceRequests();
            list.AddRange(reports.OrderByDescending(r => r.requested_datetime).Select(r => ToResponse(req, t, r, ext, accountId)));
            return Json(list);
        }

        static bool TryDate(string s, out DateTime d) =>
            DateTime.TryParse(s, Inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d);

        static void MapOpen311(WebApplication app, CloudState st)
        {
            app.MapGet("/", () => Results.Text("CityCloud: Open311 GeoReport v2 and Google map web services stand-in. Tenants: "
                + string.Join(", ", st.tenants.Select(t => $"{t.endpoint.tenant_id} (code {CloudState.TenantCode(t.endpoint.tenant_id)})"))));

            // The discovery's changeset is today; a conditional GET from after it answers 304 Not Modified, as HTTP servers do.
            app.MapGet("/georeport/v2/discovery.json", (HttpRequest req) =>
            {
                lock (st.Sync)
                {
                    var d = new GeoreportResponseDiscovery { changeset = DateTime.UtcNow.Date, contact = st.contact, key_service = st.key_service };
                    if (req.GetTypedHeaders().IfModifiedSince?.UtcDateTime >= d.changeset)
                        return Results.StatusCode(304);
                    foreach (var t in st.tenants)
                    {
                        t.endpoint.url = $"{Root(req)}/{t.endpoint.tenant_id}/georeport/v2";
                        d.endpoints.Add(t.endpoint);
                    }
                    return Json(d);
                }
            });

            app.MapGet("/{tenant}/georeport/v2/services.json", (string tenant, HttpRequest req) => WithTenant(st, tenant, t =>
            {
                var loc = Q(req, "locale");
                var list = new GeoreportResponseServices();
                list.AddRange(t.services.Select(s => new GeoreportResponseService
                {
                    service_code = s.service_code,
                    service_name = t.L(s.service_name, loc),
                    description = t.L(s.description, loc),
                    metadata = s.metadata,
                    type = s.type,
                    keywords = t.L(s.keywords, loc),
                    group = t.L(s.group, loc),
                    group_icon = s.group_icon,
                    options = s.options
                }));
                return Json(list);
            }));

            app.MapGet("/{tenant}/georeport/v2/services/{code}.json", (string tenant, string code, HttpRequest req) => WithTenant(st, tenant, t =>
            {
                var s = t.Service(code);
                if (s == null)
                    return Error(404, $"Unknown service_code '{code}'");
                var loc = Q(req, "locale");
                var d = new GeoreportResponseServiceDefinition { service_code = s.service_code };
                foreach (var a in s.attributes.OrderBy(a => a.order))
                {
                    var ra = new GeoreportResponseAttributeDefinition
                    {
                        variable = a.variable, code = a.code, datatype = a.datatype, required = a.required, order = a.order,
                        datatype_description = t.L(a.datatype_description, loc), description = t.L(a.description, loc)
                    };
                    ra.values.AddRange((a.values ?? new List<GeoreportAttributeValue>())
                        .Select(v => new GeoreportResponseAttributeValue { key = v.key, name = t.L(v.name, loc) }));
                    d.attributes.Add(ra);
                }
                return Json(d);
            }));

            app.MapGet("/{tenant}/georeport/v2/requests.json", (string tenant, HttpRequest req) => WithTenant(st, tenant, t =>
            {
                string key = Q(req, "api_key"), account = Q(req, "account_id");
                if (key != null && !st.IsValidKey(key))
                    return Error(403, "Invalid api_key");
                if (account != null && key == null)
                    return Error(400, "api_key is required with account_id");
                IEnumerable<CloudReport> list = t.requests;
                if (req.Query.ContainsKey("service_request_id"))
                {
                    var ids = Split(req.Query["service_request_id"]);
                    return Answer(req, t, list.Where(r => ids.Contains(r.service_request_id)), account);
                }
                if (Q(req, "status") != null)
                {
                    var statuses = new List<GeoreportRequestStatus>();
                    foreach (var s in Split(Q(req, "status")))
                    {
                        if (!Enum.TryParse<GeoreportRequestStatus>(s, true, out var v))
                            return Error(400, $"Invalid status '{s}'");
                        statuses.Add(v);
                    }
                    list = list.Where(r => statuses.Contains(r.status));
                }
                if (Q(req, "detailed_statuses") != null)
                {
                    var names = Split(Q(req, "detailed_statuses"));
                    list = list.Where(r => r.detailed_status.Any(d => names.Contains(d.ToString())));
                }
                if (Q(req, "service_code") != null)
                {
                    var codes = Split(Q(req, "service_code"));
                    list = list.Where(r => codes.Contains(r.service_code));
                }
                foreach (var (name, after, field) in new (string, bool, Func<CloudReport, DateTime>)[]
                {
                    ("updated_after", true, r => r.updated_datetime), ("updated_before", false, r => r.updated_datetime),
                    ("start_date", true, r => r.requested_datetime), ("end_date", false, r => r.requested_datetime)
                })
                {
                    if (Q(req, name) == null)
                        continue;
                    if (!TryDate(Q(req, name), out var d))
                        return Error(400, $"Invalid {name} '{Q(req, name)}'");
                    list = after ? list.Where(r => field(r) >= d) : list.Where(r => field(r) <= d);
                }
                // The spec has the server default to about the last 90 days and cap the count when
                // no dates are given; here every report that passes the filters is returned,
                // newest first.
                return Answer(req, t, list.ToList(), account);
            }));

            app.MapGet("/{tenant}/georeport/v2/requests/{id}.json", (string tenant, string id, HttpRequest req) => WithTenant(st, tenant, t =>
            {
                var r = t.Report(id);
                return r == null ? Error(404, $"Unknown service_request_id '{id}'") : Answer(req, t, new[] { r }, Q(req, "account_id"));
            }));

            app.MapPost("/{tenant}/georeport/v2/requests.json", async (string tenant, HttpRequest req) =>
            {
                if (!req.HasFormContentType)
                    return Error(400, "multipart/form-data or form body expected");
                var form = await req.ReadFormAsync();
                var photos = new List<KeyValuePair<string, byte[]>>();
                // The spec passes a photo as media_url, a link; here photos come only from files
                // uploaded in the form, and a media_url field is never read.
                foreach (var f in form.Files)
                {
                    using var ms = new MemoryStream();
                    await f.CopyToAsync(ms);
                    var name = Path.GetFileName(string.IsNullOrWhiteSpace(f.FileName) ? f.Name : f.FileName);
                    if (photos.Any(p => p.Key == name))
                        name = $"{photos.Count + 1:00}_{name}";
                    photos.Add(new KeyValuePair<string, byte[]>(name, ms.ToArray()));
                }
                string F(string n) => string.IsNullOrWhiteSpace(form[n]) ? null : form[n].ToString().Trim();
                return WithTenant(st, tenant, t => PostRequest(req, st, t, F, form, photos));
            });

            app.MapGet("/{tenant}/georeport/v2/media/{id}/{file}", (string tenant, string id, string file) => WithTenant(st, tenant, t =>
            {
                var photo = t.Report(id)?.photos.FirstOrDefault(p => p.Key == file);
                return photo?.Value == null ? Error(404, $"Unknown media '{id}/{file}'") : Results.File(photo.Value.Value, "image/jpeg");
            }));

            app.MapGet("/{tenant}/georeport/v2/accounts/{**rest}", (string tenant, string rest, HttpRequest req) => WithTenant(st, tenant, t =>
            {
                if (!st.IsValidKey(Q(req, "api_key")))
                    return Error(403, "Invalid api_key");
                var cut = (rest ?? "").TrimEnd('/').LastIndexOf('/');
                var account = cut > 0 ? Uri.UnescapeDataString(rest.Substring(0, cut)) : null;
                var kind = cut > 0 ? rest.TrimEnd('/').Substring(cut + 1) : null;
                if (kind == "created")
                    return Answer(req, t, t.requests.Where(r => r.account_id == account).ToList(), account);
                if (kind == "followed")
                    return Answer(req, t, t.requests.Where(r => r.followers.Contains(account)).ToList(), account);
                return Error(404, "Expected accounts/{account_id}/created or accounts/{account_id}/followed");
            }));

            app.MapMethods("/{tenant}/georeport/v2/requests/{id}/followers", new[] { "PATCH" }, async (string tenant, string id, HttpRequest req) =>
            {
                var body = await new StreamReader(req.Body).ReadToEndAsync();
                return WithTenant(st, tenant, t =>
                {
                    if (!st.IsValidKey(Q(req, "api_key")))
                        return Error(403, "Invalid api_key");
                    var r = t.Report(id);
                    if (r == null)
                        return Error(404, $"Unknown service_request_id '{id}'");
                    List<PatchOperation> ops;
                    try { ops = JsonConvert.DeserializeObject<List<PatchOperation>>(body); }
                    catch (JsonException e) { return Error(400, "Invalid JSON patch: " + e.Message); }
                    if (ops == null || ops.Count == 0 || ops.Any(o => string.IsNullOrWhiteSpace(o.value) || (o.op != "add" && o.op != "remove")))
                        return Error(400, "Expected [{\"op\":\"add\"|\"remove\",\"path\":\"\",\"value\":\"<account_id>\"}]");
                    foreach (var o in ops)
                    {
                        if (o.op == "remove")
                            r.followers.Remove(o.value);
                        else if (!r.followers.Contains(o.value))
                            r.followers.Add(o.value);
                    }
                    return Answer(req, t, new[] { r }, ops.Last().value, true);
                });
            });

            // The city's back office: changes a report's status and detailed status (tests, host user).
            app.MapPut("/{tenant}/georeport/v2/requests/{id}.json", async (string tenant, string id, HttpRequest req) =>
            {
                var body = await new StreamReader(req.Body).ReadToEndAsync();
                return WithTenant(st, tenant, t =>
                {
                    GeoreportRequestPutRequest p;
                    try { p = JsonConvert.DeserializeObject<GeoreportRequestPutRequest>(body, CloudState.Settings); }
                    catch (JsonException e) { return Error(400, "Invalid JSON body: " + e.Message); }
                    if (p == null)
                        return Error(400, "A GeoreportRequestPutRequest JSON body is required");
                    if (!st.IsValidKey(p.api_key ?? Q(req, "api_key")))
                        return Error(403, "Invalid api_key");
                    var r = t.Report(id);
                    if (r == null)
                        return Error(404, $"Unknown service_request_id '{id}'");
                    if (p.service_code != null && t.Service(p.service_code) == null)
                        return Error(400, $"Unknown service_code '{p.service_code}'");
                    r.service_code = p.service_code ?? r.service_code;
                    r.status = p.status ?? r.status;
                    if (p.detailed_status?.Count > 0)
                        r.detailed_status = p.detailed_status.ToList();
                    r.status_notes = p.status_note ?? r.status_notes;
                    r.service_notice = p.service_notice ?? r.service_notice;
                    r.agency_responsible = p.agency_responsible ?? r.agency_responsible;
                    r.description = p.description ?? r.description;
                    r.title = p.title ?? r.title;
                    r.external_id = p.external_id ?? r.external_id;
                    r.address = p.address_string ?? r.address;
                    r.zipcode = p.zipcode ?? r.zipcode;
                    if (p.expected_datetime.HasValue)
                        r.expected_datetime = p.expected_datetime.Value.ToUniversalTime();
                    if (p.location?.coordinates?.Length == 2)
                        (r.lng, r.lat) = (p.location.coordinates[0], p.location.coordinates[1]);
                    foreach (var a in p.attributes ?? new List<KeyValuePair<string, string>>())
                        r.attributes[a.Key] = a.Value;
                    r.updated_datetime = DateTime.UtcNow;
                    return Answer(req, t, new[] { r }, null, true);
                });
            });
        }

        static IResult PostRequest(HttpRequest req, CloudState st, CloudTenant t, Func<string, string> F, IFormCollection form,
            List<KeyValuePair<string, byte[]>> photos)
        {
            if (F("api_key") == null)
                return Error(400, "api_key is required");
            if (!st.IsValidKey(F("api_key")))
                return Error(403, "Invalid api_key");
            if (F("service_code") == null)
                return Error(400, "service_code is required");
            var s = t.Service(F("service_code"));
            if (s == null)
                return Error(400, $"Unknown service_code '{F("service_code")}'");
            if (F("description") == null)
                return Error(400, "description is required");

            var attrs = new Dictionary<string, string>();
            foreach (var a in s.attributes.Where(a => a.variable))
            {
                var values = form.Keys.Where(k => k == $"attribute[{a.code}]" || k == $"attribute[{a.code}][]")
                    .SelectMany(k => form[k].ToArray()).Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v.Trim()).ToList();
                if (values.Count == 0)
                {
                    if (a.required)
                        return Error(400, $"attribute[{a.code}] is required");
                    continue;
                }
                var keys = (a.values ?? new List<GeoreportAttributeValue>()).Select(v => v.key).ToList();
                var ok = a.datatype switch
                {
                    GeoreportAttributeType.number => values.All(v => double.TryParse(v, NumberStyles.Float, Inv, out _)),
                    GeoreportAttributeType.datetime => values.All(v => TryDate(v, out _)),
                    GeoreportAttributeType.singlevaluelist => values.Count == 1 && keys.Contains(values[0]),
                    GeoreportAttributeType.multivaluelist => values.SelectMany(v => Split(v)).All(keys.Contains),
                    _ => true
                };
                if (!ok)
                    return Error(400, $"attribute[{a.code}] has an invalid {a.datatype} value '{string.Join(",", values)}'");
                attrs[a.code] = string.Join(",", values);
            }

            double? lat = null, lng = null;
            if (F("lat") != null || F("long") != null)
            {
                if (!double.TryParse(F("lat"), NumberStyles.Float, Inv, out var la) || !double.TryParse(F("long"), NumberStyles.Float, Inv, out var lo))
                    return Error(400, "lat and long must both be numbers");
                (lat, lng) = (la, lo);
            }
            var place = lat.HasValue ? st.Nearest(lat.Value, lng.Value) : st.Search(F("address_string")).FirstOrDefault();
            // The spec accepts lat/long, address_string or address_id as the location; here
            // address_id alone is rejected with 400, and an address_string must match a seeded
            // place.
            if (!lat.HasValue && place == null)
                return Error(400, F("address_string") == null ? "A location is required: lat/long or address_string" : $"Unknown address '{F("address_string")}'");
            var o = s.options;
            var missing = new (GeoreportServiceOption, string[])[]
            {
                (GeoreportServiceOption.RequiresName, new[] { "first_name", "last_name" }),
                (GeoreportServiceOption.RequiresEmail, new[] { "email" }),
                (GeoreportServiceOption.RequiresPhoneNumber, new[] { "phone" }),
                (GeoreportServiceOption.RequiresAccountId, new[] { "account_id" }),
                (GeoreportServiceOption.RequiresCoordinates, new[] { "lat", "long" })
            }.Where(x => o.HasFlag(x.Item1)).SelectMany(x => x.Item2).Where(n => F(n) == null).ToList();
            if (missing.Count > 0)
                return Error(400, $"Service '{s.service_code}' requires {string.Join(", ", missing)}");
            if (o.HasFlag(GeoreportServiceOption.RequiresAttachment) && photos.Count == 0)
                return Error(400, $"Service '{s.service_code}' requires a photo");

            var locale = F("locale") ?? t.DefaultLocale;
            var now = DateTime.UtcNow;
            var r = new CloudReport
            {
                service_request_id = $"{t.id_prefix}-{t.next_id++}",
                service_code = s.service_code,
                status = GeoreportRequestStatus.open,
                detailed_status = new List<GeoreportRequestStatusDetailed> { GeoreportRequestStatusDetailed.Validated },
                status_notes = t.L(s.status_notes, locale),
                service_notice = t.L(s.service_notice, locale),
                agency_responsible = t.L(s.agency_responsible, locale),
                description = F("description"),
                title = F("title"),
                address = F("address_string") ?? place?.Formatted,
                address_id = F("address_id"),
                zipcode = place?.tenant.postcode,
                lat = lat ?? place.lat,
                lng = lng ?? place.lng,
                locale = locale,
                account_id = F("account_id"),
                device_id = F("device_id"),
                first_name = F("first_name"),
                last_name = F("last_name"),
                email = F("email"),
                phone = F("phone"),
                attributes = attrs,
                photos = photos,
                requested_datetime = now,
                updated_datetime = now,
                expected_datetime = now.AddHours(s.number_of_hours_expected > 0 ? s.number_of_hours_expected : 72)
            };
            t.requests.Add(r);
            return Json(new GeoreportResponseServicePost
            {
                new GeoreportResponseServicePostRequest
                {
                    // In the spec a token can later be resolved through tokens/{token}.json; no
                    // such route is mapped here, so this fresh Guid leads nowhere.
                    service_request_id = r.service_request_id, token = Guid.NewGuid().ToString(),
                    service_notice = r.service_notice, account_id = r.account_id
                }
            });
        }

        static void MapRegistrations(WebApplication app, CloudState st)
        {
            const string Base = "/{tenant}/open311/registrations";

            static T Read<T>(string body) where T : class
            {
                try { return JsonConvert.DeserializeObject<T>(body, CloudState.Settings); }
                catch (JsonException) { return null; }
            }

            app.MapGet(Base, (string tenant) => WithTenant(st, tenant, t => Json(t.installations.Values.ToList())));

            app.MapPut(Base, async (string tenant, HttpRequest req) =>
            {
                var d = Read<DeviceInstallationRequest>(await new StreamReader(req.Body).ReadToEndAsync());
                return WithTenant(st, tenant, t =>
                {
                    if (d == null)
                        return Error(400, "A DeviceInstallationRequest JSON body is required");
                    if (!st.IsValidKey(d.api_key))
                        return Error(403, "Invalid api_key");
                    if (string.IsNullOrWhiteSpace(d.installation_id) || string.IsNullOrWhiteSpace(d.handle) || d.platform == null)
                        return Error(400, "installation_id, handle and platform are required");
                    if (!t.installations.TryGetValue(d.installation_id, out var i))
                        t.installations[d.installation_id] = i = new CloudInstallation { installation_id = d.installation_id };
                    i.platform = d.platform;
                    i.handle = d.handle;
                    return Results.NoContent();
                });
            });

            app.MapPut(Base + "/{id}/tags/{tag}", async (string tenant, string id, string tag, HttpRequest req) =>
            {
                var d = Read<NotificationTagRequest>(await new StreamReader(req.Body).ReadToEndAsync());
                return Tags(tenant, id, d?.api_key ?? Q(req, "api_key"), new[] { tag }, false);
            });

            app.MapPut(Base + "/{id}/tags", async (string tenant, string id, HttpRequest req) =>
            {
                var d = Read<NotificationMultipleTagsRequest>(await new StreamReader(req.Body).ReadToEndAsync());
                return d == null ? Error(400, "A NotificationMultipleTagsRequest JSON body is required")
                    : Tags(tenant, id, d.api_key ?? Q(req, "api_key"), d.tags ?? new List<string>(), false);
            });

            app.MapDelete(Base + "/{id}/tags/all", (string tenant, string id, HttpRequest req) =>
                Tags(tenant, id, Q(req, "api_key"), Array.Empty<string>(), true));

            IResult Tags(string tenant, string id, string key, IEnumerable<string> tags, bool clear) => WithTenant(st, tenant, t =>
            {
                if (!st.IsValidKey(key))
                    return Error(403, "Invalid api_key");
                if (!t.installations.TryGetValue(id, out var i))
                    return Error(404, $"Unknown installation '{id}'");
                if (clear)
                    i.tags.Clear();
                foreach (var tag in tags.Where(x => !string.IsNullOrWhiteSpace(x)))
                    i.tags.Add(tag.Trim());
                return Results.NoContent();
            });
        }

        /// <summary>
        /// Google's web services answer REQUEST_DENIED without a valid key, but none of these
        /// routes reads or checks a key parameter.
        /// </summary>
        static void MapGoogle(WebApplication app, CloudState st)
        {
            object Component(string name, string shortName, params string[] types) =>
                new { long_name = name, short_name = shortName, types };

            object Location(CloudPlace p) => new { lat = p.lat, lng = p.lng };

            List<object> Components(CloudPlace p)
            {
                var t = p.tenant;
                var c = new List<object>();
                if (!p.IsLocality)
                {
                    if (!string.IsNullOrWhiteSpace(p.number))
                        c.Add(Component(p.number, p.number, "street_number"));
                    c.Add(Component(p.street, p.street, "route"));
                }
                c.Add(Component(t.city, t.city, "locality", "political"));
                if (t.county != null)
                    c.Add(Component(t.county, t.county, "administrative_area_level_2", "political"));
                if (t.region != null)
                    c.Add(Component(t.region, t.region, "administrative_area_level_1", "political"));
                c.Add(Component(t.country, t.country_code, "country", "political"));
                c.Add(Component(t.postcode, t.postcode, "postal_code"));
                return c;
            }

            string[] Types(CloudPlace p) => p.IsLocality ? new[] { "locality", "political" } : new[] { "street_address" };

            object Result(CloudPlace p)
            {
                var d = p.IsLocality ? 0.05 : 0.0014;
                return new
                {
                    address_components = Components(p),
                    formatted_address = p.Formatted,
                    geometry = new
                    {
                        location = Location(p),
                        location_type = p.IsLocality ? "APPROXIMATE" : "ROOFTOP",
                        viewport = new { northeast = new { lat = p.lat + d, lng = p.lng + d }, southwest = new { lat = p.lat - d, lng = p.lng - d } }
                    },
                    place_id = p.place_id,
                    types = Types(p)
                };
            }

            IResult GeoAnswer(IEnumerable<object> results, string invalid = null)
            {
                var list = results.ToList();
                return Json(new { results = list, status = invalid != null ? "INVALID_REQUEST" : list.Count > 0 ? "OK" : "ZERO_RESULTS", error_message = invalid });
            }

            app.MapGet("/maps/api/staticmap", (HttpRequest req) =>
            {
                var size = (Q(req, "size") ?? "").Split('x');
                var scale = int.TryParse(Q(req, "scale") ?? "1", out var sc) && sc >= 1 && sc <= 4 ? sc : 0;
                // Google's Static Maps API limits size to 640x640 and scale to 1 or 2 for standard
                // use, and it returns map imagery. Here scale may be 1 to 4, each side is capped
                // at 2048 after scaling, and the image is blank, so size=500x400&scale=4 gives
                // 2000x1600.
                if (size.Length != 2 || !int.TryParse(size[0], out var w) || !int.TryParse(size[1], out var h) || w < 1 || h < 1 || scale == 0)
                    return Results.Text("The 'size' parameter (WxH) must be given and valid, and 'scale' 1 to 4.", "text/plain", Encoding.UTF8, 400);
                return Results.File(CloudState.BlankPng(Math.Min(w * scale, 2048), Math.Min(h * scale, 2048)), "image/png");
            });

            app.MapGet("/maps/api/geocode/json", (HttpRequest req) =>
            {
                lock (st.Sync)
                {
                    var latlng = Q(req, "latlng");
                    if (latlng != null)
                    {
                        var parts = latlng.Split(',');
                        if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, Inv, out var lat) || !double.TryParse(parts[1], NumberStyles.Float, Inv, out var lng))
                            return GeoAnswer(Array.Empty<object>(), $"Invalid latlng '{latlng}'");
                        // Google returns several results of different types for a point; here
                        // there are at most two, the nearest street address and then its tenant's
                        // locality.
                        var p = st.Nearest(lat, lng);
                        return GeoAnswer(p == null ? Array.Empty<object>()
                            : new[] { Result(p), Result(st.Places.First(x => x.IsLocality && x.tenant == p.tenant)) });
                    }
                    if (Q(req, "address") != null)
                        return GeoAnswer(st.Search(Q(req, "address")).Take(5).Select(Result));
                    return GeoAnswer(Array.Empty<object>(), "Give 'address' or 'latlng'.");
                }
            });

            app.MapGet("/maps/api/place/autocomplete/json", (HttpRequest req) =>
            {
                lock (st.Sync)
                {
                    if (Q(req, "input") == null)
                        return Json(new { predictions = Array.Empty<object>(), status = "INVALID_REQUEST" });
                    var found = st.Search(Q(req, "input"));
                    // Bias: location=lat,lng or locationbias=point:lat,lng | circle:r@lat,lng | rectangle:s,w|n,e (nearest first).
                    var n = System.Text.RegularExpressions.Regex.Matches(Q(req, "location") ?? Q(req, "locationbias") ?? "", @"-?\d+(\.\d+)?")
                        .Select(m => double.Parse(m.Value, Inv)).ToList();
                    if (n.Count >= 2)
                    {
                        var (la, lo) = n.Count == 4 ? ((n[0] + n[2]) / 2, (n[1] + n[3]) / 2) : (n[^2], n[^1]);
                        found = found.OrderBy(p => CloudState.DistanceKm(la, lo, p.lat, p.lng)).ToList();
                    }
                    var predictions = found.Take(5).Select(p => new
                    {
                        description = p.IsLocality ? p.Formatted : $"{p.Name}, {p.Secondary}",
                        place_id = p.place_id,
                        structured_formatting = new { main_text = p.Name, secondary_text = p.Secondary },
                        types = Types(p)
                    }).ToList();
                    return Json(new { predictions, status = predictions.Count > 0 ? "OK" : "ZERO_RESULTS" });
                }
            });

            app.MapGet("/maps/api/place/details/json", (HttpRequest req) =>
            {
                lock (st.Sync)
                {
                    var id = Q(req, "place_id");
                    if (id == null)
                        return Json(new { status = "INVALID_REQUEST" });
                    var p = st.Places.FirstOrDefault(x => x.place_id == id);
                    if (p == null)
                        return Json(new { status = "NOT_FOUND" });
                    // Google's Place Details returns only the fields named in its fields
                    // parameter; here that parameter is ignored and this fixed set is always
                    // returned.
                    return Json(new
                    {
                        result = new
                        {
                            place_id = p.place_id, name = p.Name, formatted_address = p.Formatted,
                            geometry = new { location = Location(p) }, address_components = Components(p), types = Types(p)
                        },
                        status = "OK"
                    });
                }
            });
        }

        public class PatchOperation
        {
            public string op { get; set; }
            public string path { get; set; }
            public string value { get; set; }
        }
    }
}
