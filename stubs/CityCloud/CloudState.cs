// CityCloud's in-memory state: stands in for the data of the Open311 cloud ("PrinetorCloud") and of
// Google's geocoding/places services. Seeded from data.json (dates there are day offsets from now).
using System.Buffers.Binary;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Ralvaza.Open311.Models.Georeport;
using Ralvaza.Open311.Models.Notification;

namespace CityCloud
{
    public class CloudState
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            Converters = { new StringEnumConverter() }
        };

        public string contact { get; set; }
        public string key_service { get; set; }
        public List<string> api_keys { get; set; } = new List<string>();
        public List<CloudTenant> tenants { get; set; } = new List<CloudTenant>();

        [JsonIgnore] public readonly object Sync = new object();
        [JsonIgnore] public List<CloudPlace> Places = new List<CloudPlace>();

        public static CloudState Load(string path)
        {
            var s = JsonConvert.DeserializeObject<CloudState>(File.ReadAllText(path), Settings);
            var now = DateTime.UtcNow;
            foreach (var t in s.tenants)
            {
                if (t.endpoint.formats.Count == 0)
                    t.endpoint.formats.Add(GeoreportResponseMediaType.json);
                foreach (var svc in t.services)
                    svc.metadata = svc.attributes.Count > 0;
                foreach (var r in t.requests)
                {
                    r.requested_datetime = now.AddDays(-r.requested_days_ago);
                    r.updated_datetime = now.AddDays(-r.updated_days_ago);
                    r.expected_datetime = now.AddDays(r.expected_in_days);
                }
                t.next_id = t.requests.Select(r => int.TryParse(r.service_request_id.Split('-').Last(), out var n) ? n : 0)
                    .DefaultIfEmpty(1000).Max() + 1;
                var c = t.endpoint.location?.coordinates;
                t.addresses.Add(new CloudPlace { place_id = "locality-" + t.endpoint.tenant_id, lng = c?[0] ?? 0, lat = c?[1] ?? 0 });
                foreach (var p in t.addresses)
                {
                    p.tenant = t;
                    s.Places.Add(p);
                }
            }
            return s;
        }

        public CloudTenant Tenant(string id) => tenants.FirstOrDefault(t => t.endpoint.tenant_id == id);

        public bool IsValidKey(string key) => !string.IsNullOrEmpty(key) && api_keys.Contains(key);

        public static string TenantCode(string tenantId) =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(tenantId))).Substring(0, 5);

        public static string[] Tokens(string text)
        {
            var sb = new StringBuilder();
            foreach (var ch in (text ?? "").Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                    sb.Append(char.IsLetterOrDigit(ch) ? char.ToLowerInvariant(ch) : ' ');
            return sb.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>Places whose words start with every word of the text, closest fits first.</summary>
        public List<CloudPlace> Search(string text)
        {
            var q = Tokens(text);
            if (q.Length == 0)
                return new List<CloudPlace>();
            // Google's geocoding and autocomplete match far more loosely: here a place matches
            // only when each query word, with accents and case removed, begins some word of its
            // formatted address, and places with fewer extra words come first, so "rue vic" finds
            // "12 Rue Victor Hugo, ..." but "victorhugo" finds nothing.
            return Places.Select(p => (p, t: Tokens(p.Formatted)))
                .Where(x => q.All(w => x.t.Any(pt => pt.StartsWith(w))))
                .OrderBy(x => x.t.Count(pt => !q.Contains(pt)))
                .Select(x => x.p).ToList();
        }

        /// <summary>The nearest street address within maxKm, or null.</summary>
        public CloudPlace Nearest(double lat, double lng, double maxKm = 50)
        {
            // Google's reverse geocoding is not limited to a fixed list; here only the seeded
            // street addresses count, and a point more than maxKm (50 km by default) from all of
            // them gets null.
            return Places.Where(p => !p.IsLocality)
                .Select(p => (p, d: DistanceKm(lat, lng, p.lat, p.lng)))
                .Where(x => x.d <= maxKm).OrderBy(x => x.d).Select(x => x.p).FirstOrDefault();
        }

        public static double DistanceKm(double lat1, double lng1, double lat2, double lng2)
        {
            double R(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(R(lat2 - lat1) / 2), 2)
                    + Math.Cos(R(lat1)) * Math.Cos(R(lat2)) * Math.Pow(Math.Sin(R(lng2 - lng1) / 2), 2);
            return 6371 * 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        /// <summary>A valid blank (light grey) 8-bit greyscale PNG.</summary>
        public static byte[] BlankPng(int width, int height)
        {
            var raw = new byte[(width + 1) * height];
            for (int y = 0; y < height; y++)
                Array.Fill(raw, (byte)0xEE, y * (width + 1) + 1, width);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true))
                zs.Write(raw);
            var ihdr = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(ihdr, width);
            BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), height);
            ihdr[8] = 8;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(b, data.Length);
            s.Write(b);
            var td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(td);
            uint c = 0xFFFFFFFF;
            foreach (var x in td)
            {
                c ^= x;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            BinaryPrimitives.WriteUInt32BigEndian(b, ~c);
            s.Write(b);
        }
    }

    public class CloudTenant
    {
        public GeoreportEndpoint endpoint { get; set; }
        public string id_prefix { get; set; }
        public string city { get; set; }
        public string postcode { get; set; }
        public string county { get; set; }
        public string region { get; set; }
        public string country { get; set; } = "France";
        public string country_code { get; set; } = "FR";
        public List<GeoreportService> services { get; set; } = new List<GeoreportService>();
        public List<CloudPlace> addresses { get; set; } = new List<CloudPlace>();
        public List<CloudReport> requests { get; set; } = new List<CloudReport>();

        [JsonIgnore] public Dictionary<string, CloudInstallation> installations = new Dictionary<string, CloudInstallation>();
        [JsonIgnore] public int next_id;

        public string DefaultLocale => endpoint.locales.FirstOrDefault() ?? "fr-FR";
        public GeoreportService Service(string code) => services.FirstOrDefault(s => s.service_code == code);
        public CloudReport Report(string id) => requests.FirstOrDefault(r => r.service_request_id == id);
        public string L(LocalizedString s, string locale) =>
            s?.GetLocalized(string.IsNullOrWhiteSpace(locale) ? DefaultLocale : locale, DefaultLocale);
    }

    public class CloudPlace
    {
        public string place_id { get; set; }
        public string number { get; set; }
        public string street { get; set; }
        public double lat { get; set; }
        public double lng { get; set; }

        [JsonIgnore] public CloudTenant tenant;
        [JsonIgnore] public bool IsLocality => street == null;
        [JsonIgnore] public string Name => IsLocality ? tenant.city : $"{number} {street}".Trim();
        [JsonIgnore] public string Secondary => IsLocality ? tenant.country : $"{tenant.city}, {tenant.country}";
        [JsonIgnore] public string Formatted => IsLocality
            ? $"{tenant.postcode} {tenant.city}, {tenant.country}"
            : $"{Name}, {tenant.postcode} {tenant.city}, {tenant.country}";
    }

    public class CloudReport
    {
        public string service_request_id { get; set; }
        public string service_code { get; set; }
        public GeoreportRequestStatus status { get; set; }
        public List<GeoreportRequestStatusDetailed> detailed_status { get; set; } = new List<GeoreportRequestStatusDetailed>();
        public string status_notes { get; set; }
        public string description { get; set; }
        public string title { get; set; }
        public string agency_responsible { get; set; }
        public string service_notice { get; set; }
        public string external_id { get; set; }
        public string address { get; set; }
        public string address_id { get; set; }
        public string zipcode { get; set; }
        public double lat { get; set; }
        [JsonProperty("long")] public double lng { get; set; }
        public string locale { get; set; }
        public string account_id { get; set; }
        public string device_id { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public Dictionary<string, string> attributes { get; set; } = new Dictionary<string, string>();
        public List<string> followers { get; set; } = new List<string>();
        public double requested_days_ago { get; set; }
        public double updated_days_ago { get; set; }
        public double expected_in_days { get; set; }

        [JsonIgnore] public DateTime requested_datetime;
        [JsonIgnore] public DateTime updated_datetime;
        [JsonIgnore] public DateTime expected_datetime;
        /// <summary>Photos received with the report, by file name, in order.</summary>
        [JsonIgnore] public List<KeyValuePair<string, byte[]>> photos = new List<KeyValuePair<string, byte[]>>();
    }

    public class CloudInstallation
    {
        public string installation_id { get; set; }
        public NotificationPlatform? platform { get; set; }
        public string handle { get; set; }
        public SortedSet<string> tags { get; set; } = new SortedSet<string>();
    }
}
