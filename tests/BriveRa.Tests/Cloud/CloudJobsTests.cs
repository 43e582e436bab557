/*
 * Runs the tenant lookup, Open311 georeport, notification and geocoding managers against an
 * in-process CityCloud server, and checks both what the managers return and what the server
 * recorded. CloudFixture starts the server once for the whole Config collection and points the
 * global ConfigManager settings at its loopback address, so every manager call in these tests
 * reaches that server. Tests read the server's CloudState only through InState, which holds the
 * state's Sync lock during the read. Each test that posts or follows uses its own account or
 * follower id, so per-user lookups ending in Single() see only that test's requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BriveRa.Common.Exceptions;
using BriveRa.Configuration;
using BriveRa.Data;
using BriveRa.Data.Repository;
using BriveRa.Exceptions;
using BriveRa.Managers;
using BriveRa.Models;
using BriveRa.Models.Geo;
using BriveRa.Models.Orm;
using CityCloud;
using Microsoft.AspNetCore.Builder;
using Ralvaza.Open311.Models;
using Ralvaza.Open311.Models.Georeport;
using Ralvaza.Open311.Models.Notification;
using SQLite;
using Xunit;

namespace BriveRa.Tests.Cloud
{
    /// <summary>CityCloud on a free loopback port, with the core's settings pointing at it.</summary>
    public class CloudFixture : IAsyncLifetime
    {
        /// <summary>
        /// Set in InitializeAsync and used by every test through the collection fixture; it is null
        /// until xUnit has run InitializeAsync.
        /// </summary>
        public WebApplication App { get; private set; }

        public async Task InitializeAsync()
        {
            // The server must be running before the config is built, because both base URLs are
            // read from the started app.
            App = await CityCloudApp.StartAsync();
            // Replaces the process-wide configuration, so every manager built afterwards talks to
            // this server. The API key must match the one the server checks, as the PUT body in
            // the synchronisation test also shows.
            ConfigManager.Instance.Config = new Config
            {
                TenantType = TenantKindDTO.Production, PrinetorCloudApiKey = "citycloud-demo-key", TenantId = "brive",
                PrinetorCloudBaseUrl = App.BaseUrl(), GoogleApisBaseUrl = App.BaseUrl()
            };
        }

        /// <summary>
        /// Stops the server once, after the last test of the collection has run.
        /// </summary>
        public async Task DisposeAsync() => await App.DisposeAsync();
    }

    /// <summary>Every test class that sets ConfigManager.Instance.Config belongs here (no parallel runs).</summary>
    [CollectionDefinition("Config")]
    public class ConfigCollection : ICollectionFixture<CloudFixture>
    {
    }

    /// <summary>
    /// Shares the single CloudFixture instance and runs serially with every other class that
    /// changes ConfigManager.Instance.Config.
    /// </summary>
    [Collection("Config")]
    public class CloudJobsTests
    {
        /// <summary>
        /// Exposes a file-backed sqlite-net connection to the repositories, which take an ISqlite
        /// rather than a raw connection.
        /// </summary>
        private class FileSqlite : ISqlite
        {
            public SQLiteAsyncConnection Connection { get; set; }
        }

        private readonly CloudFixture _cloud;
        /// <summary>
        /// Looked up through the factory on each access instead of being stored, so it always uses
        /// the tenant id "brive".
        /// </summary>
        private GeoreportManager Brive => GeoreportManagerFactory.GetTenantGeoreportManager("brive");

        public CloudJobsTests(CloudFixture cloud)
        {
            _cloud = cloud;
        }

        /// <summary>
        /// Runs the read while holding the state's Sync lock, so the read is serialised with any
        /// other code that takes the same lock.
        /// </summary>
        private T InState<T>(Func<CloudState, T> read)
        {
            var st = _cloud.App.State();
            lock (st.Sync)
            {
                return read(st);
            }
        }

        private async Task<string> PostPotholeAsync(string accountId, params byte[][] photos)
        {
            // Fills in a valid pothole request: coordinates passed as strings, contact details,
            // and the two attributes below, which the server's checks expect.
            var post = new GeoreportRequestServicePost { service_code = "pothole", description = "Trou profond", lat = "45.15906", Long = "1.53384",
                account_id = accountId, first_name = "Lou", last_name = "Roche", email = "lou@example.org", phone = "0555123456" };
            post.attributes.Add(new KeyValuePair<string, string>("depth", "12"));
            post.attributes.Add(new KeyValuePair<string, string>("lane", "sidewalk"));
            // Only the id assigned by the server is returned; callers use it to find the stored
            // report and their own copy.
            return (await Brive.PostRequest(post, photos)).service_request_id;
        }

        [Theory]
        [InlineData("D9307", "brive")]
        [InlineData("76085", "tulle")]
        [InlineData("d9307", "brive")]
        public async Task FindTenantByCode_FindsTheDiscoveredTenantOfTheCode(string code, string tenant)
        {
            // Checks that the case data agrees with the server's own code for the tenant.
            // Upper-casing the input lets the lowercase "d9307" row match too, so the lookup on
            // the next line must not depend on case.
            Assert.Equal(CloudState.TenantCode(tenant), code.ToUpperInvariant());
            Assert.Equal(tenant, await MultiTenantsManager.FindTenantByCodeAsync(code));
        }

        [Fact]
        public async Task FindTenantByCode_RejectsUnknownAndMalformedCodes()
        {
            // "D9308" has the right length but belongs to no tenant. The next two lines use four
            // and six characters and fail as malformed instead. A blank code is treated as missing
            // and raises ArgumentNullException.
            await Assert.ThrowsAsync<TenantCodeNotFoundException>(() => MultiTenantsManager.FindTenantByCodeAsync("D9308"));
            await Assert.ThrowsAsync<InvalidTenantCodeException>(() => MultiTenantsManager.FindTenantByCodeAsync("D930"));
            await Assert.ThrowsAsync<InvalidTenantCodeException>(() => MultiTenantsManager.FindTenantByCodeAsync("D93070"));
            await Assert.ThrowsAsync<ArgumentNullException>(() => MultiTenantsManager.FindTenantByCodeAsync(" "));
        }

        [Fact]
        public async Task Categories_GroupTheServicesAndDefinitionsListTheAttributes()
        {
            var categories = await Brive.GetCategoriesAsync("en-US");
            // Both the category order and the "en-US" names come from the server.
            Assert.Equal(new[] { "Roads and parking", "Cleanliness", "Green spaces", "Safety", "Other" }, categories.Select(c => c.Name));
            var roads = categories[0];
            // The icon belongs to the category, so all three road services share "roads_parkings".
            Assert.Equal(new[] { "roads_parkings:pothole", "roads_parkings:street-light", "roads_parkings:parking" }, roads.Services.Select(s => $"{roads.Icon}:{s.ServiceCode}"));
            // The street-light service asks for an e-mail address, which the validation rules
            // elsewhere rely on.
            Assert.Equal(("Street light out", Open311ServiceOption.RequiresEmail), (roads.Services[1].ServiceName, roads.Services[1].Options));

            var attributes = await Brive.GetServiceDefinitionAsync("pothole", "fr-FR");
            Assert.Equal(new[] { "depth", "lane", "noticed" }, attributes.Select(a => a.Code));
            // The second attribute, "lane", is a required single-value list, and its French label
            // comes from the "fr-FR" locale.
            Assert.Equal((Open311ServiceAttributeType.Singlevaluelist, true, "Emplacement"), (attributes[1].Datatype, attributes[1].Required, attributes[1].Description));
            Assert.Equal(new[] { "roadway", "sidewalk", "cycle_lane" }, attributes[1].Values.Select(v => v.Key));
            // An unknown service code raises an exception here, whereas an unknown request id
            // below gives null.
            await Assert.ThrowsAsync<GeoreportException>(() => Brive.GetServiceDefinitionAsync("nope", "fr-FR"));
        }

        [Fact]
        public async Task GetRequests_GivesOpenAndRecentlyClosedWithTheirDetailedStatus()
        {
            // ToDictionary would throw on a repeated id, so this line also checks that ids are
            // unique.
            var requests = (await Brive.GetRequestsAsync()).ToDictionary(r => r.ServiceRequestId);
            Assert.Contains("BRV-1001", requests.Keys);
            Assert.DoesNotContain("BRV-1007", requests.Keys);
            Assert.Equal((GeoreportRequestStatusDTO.Pending, GeoreportRequestStatusDetailedDTO.WorkInProgress, "cleaning"),
                (requests["BRV-1003"].Status, requests["BRV-1003"].DetailedStatus, requests["BRV-1003"].Icon));
            Assert.Equal((GeoreportRequestStatusDTO.Closed, GeoreportRequestStatusDetailedDTO.WorkPerformed, "brive"),
                (requests["BRV-1006"].Status, requests["BRV-1006"].DetailedStatus, requests["BRV-1006"].Tenant));
            // Asking for a missing request returns null instead of throwing.
            Assert.Null(await Brive.GetRequestAsync("BRV-9999"));
        }

        [Fact]
        public async Task TenantManagers_KeepTheirOwnEndpointAndRequests()
        {
            var brive = new GeoreportManager("brive");
            var tulle = new GeoreportManager("tulle");
            // The calls alternate brive, tulle, brive. The third call still gives 7, which shows
            // that asking Tulle for its value (14) does not change what the Brive manager reports.
            Assert.Equal(new int?[] { 7, 14, 7 }, new[] { await brive.GetClosedRequestDisplayDurationTenantAsync(),
                await tulle.GetClosedRequestDisplayDurationTenantAsync(), await brive.GetClosedRequestDisplayDurationTenantAsync() });

            // The service is built for "brive", but the tenant field of the query decides which
            // tenant's requests come back; every id returned carries Tulle's "TUL-" prefix.
            var tulleRequests = await new PrinetorCloudGeoreportService("brive").GetRequestsAsync(new GeoreportRequestServiceRequests { tenant = "tulle" });
            Assert.NotEmpty(tulleRequests);
            Assert.All(tulleRequests, r => Assert.StartsWith("TUL-", r.service_request_id));
        }

        [Fact]
        public async Task PostRequest_SendsAttributesContactPlaceAndPhoto()
        {
            // Makes 600 bytes that do not repeat a simple pattern: the byte cast keeps the low 8
            // bits, so i = 40 gives 280, which becomes 24. The download at the end must match
            // every byte.
            var photo = Enumerable.Range(0, 600).Select(i => (byte)(i * 7)).ToArray();
            var id = await PostPotholeAsync("poster-1", photo);

            var mine = (await Brive.GetRequestsCreatedByAsync("poster-1")).Single();
            // A freshly posted request comes back as Validated and is marked as created by the
            // poster's account.
            Assert.Equal((id, GeoreportRequestStatusDetailedDTO.Validated, true, "Trou profond"), (mine.ServiceRequestId, mine.DetailedStatus, mine.IsCreator, mine.Description));
            var held = InState(st => st.Tenant("brive").Report(id));
            Assert.Equal(("12", "sidewalk"), (held.attributes["depth"], held.attributes["lane"]));
            Assert.Equal(("Lou", "Roche", "lou@example.org", "0555123456"), (held.first_name, held.last_name, held.email, held.phone));
            // The address is filled in by the server, and the string coordinates are stored as
            // doubles.
            Assert.Equal(("5 Rue Toulzac, 19100 Brive-la-Gaillarde, France", 45.15906, 1.53384), (held.address, held.lat, held.lng));
            using (var client = new HttpClient())
            {
                // Downloads the only photo from the URL the server gave and compares it byte for
                // byte.
                Assert.Equal(photo, await client.GetByteArrayAsync(mine.PhotosUrls.Single()));
            }
        }

        [Fact]
        public async Task PostRequest_RefusedByTheServerThrowsGeoreportException()
        {
            // No attributes or contact details are given, so the required "depth" attribute is
            // missing.
            var post = new GeoreportRequestServicePost { service_code = "pothole", description = "Trou", lat = "45.159", Long = "1.533" };
            var e = await Assert.ThrowsAsync<GeoreportException>(() => Brive.PostRequest(post, new List<byte[]>()));
            // The server's refusal text is passed through unchanged as the exception message.
            Assert.Equal("attribute[depth] is required", e.Message);
        }

        [Fact]
        public async Task FollowRequest_AddsThenRemovesItFromTheFollowedList()
        {
            // Both following and unfollowing report true. Between them, the request must appear in
            // the follower's list and among the server's followers.
            Assert.True(await Brive.FollowRequestAsync("brive", "BRV-1004", true, "follower-1"));
            var followed = (await Brive.GetFollowedRequestsAsync("follower-1")).Single();
            Assert.Equal(("BRV-1004", true), (followed.ServiceRequestId, followed.Followed));
            Assert.Contains("follower-1", InState(st => st.Tenant("brive").Report("BRV-1004").followers.ToList()));

            Assert.True(await Brive.FollowRequestAsync("brive", "BRV-1004", false, "follower-1"));
            // After unfollowing, the follower's list is empty again.
            Assert.Empty(await Brive.GetFollowedRequestsAsync("follower-1"));
        }

        [Fact]
        public async Task SynchronizeLocalsWithRemotes_TakesTheStatusSetByTheCity()
        {
            var id = await PostPotholeAsync("poster-2");
            // A unique temporary file, so concurrent or repeated runs never share a database.
            var path = Path.Combine(Path.GetTempPath(), $"briveRa-{Guid.NewGuid():N}.db3");
            var sqlite = new FileSqlite { Connection = new SQLiteAsyncConnection(path, true) };
            try
            {
                var repository = new RequestRepository(sqlite);
                await repository.CreateTableAsync();
                // The local copy records the state at posting time (Pending, Validated), so the
                // sync result must come from the server.
                await repository.SaveItemAsync(new GeoreportRequest { ServiceRequestId = id, Tenant = "brive", Status = GeoreportRequestStatusDTO.Pending, DetailedStatus = GeoreportRequestStatusDetailedDTO.Validated }, true);
                using (var client = new HttpClient())
                {
                    // Closes the request on the server as a city worker would, using the API key
                    // the server checks and a status note that must reach the local copy.
                    var body = "{\"api_key\":\"citycloud-demo-key\",\"status\":\"closed\",\"detailed_status\":[\"WorkPerformed\"],\"status_note\":\"Rebouché\"}";
                    var put = await client.PutAsync($"{_cloud.App.BaseUrl()}/brive/georeport/v2/requests/{id}.json", new StringContent(body, Encoding.UTF8, "application/json"));
                    put.EnsureSuccessStatusCode();
                }

                // The repository holds only this one request, so the sync returns exactly one
                // merged entry. The next line rereads it to check that the merge was also saved.
                var merged = (await GeoreportRequestManager.SynchronizeLocalsWithRemotes(repository)).Single();
                var stored = await repository.FindBy(r => r.ServiceRequestId == id);
                foreach (var r in new[] { merged, stored })
                {
                    Assert.Equal((GeoreportRequestStatusDTO.Closed, GeoreportRequestStatusDetailedDTO.WorkPerformed, "Rebouché"), (r.Status, r.DetailedStatus, r.StatusNotes));
                }
            }
            finally
            {
                // The connection is closed first so that the database file is released before it
                // is deleted; this runs even when an assertion fails.
                await sqlite.Connection.CloseAsync();
                File.Delete(path);
            }
        }

        [Fact]
        public async Task Notifications_RegisterTheInstallationThenEmptyItsTags()
        {
            var manager = NotificationManager.Instance;
            // The device id and platform must be set before RegisterAsync, because the server keys
            // installations by that device id ("device-1" below).
            manager.Initialize("device-1", NotificationPlatform.gcm);
            await manager.RegisterAsync("brive", "handle-1");
            await manager.SubscribeToTags("brive", new List<string> { "BRV-1001", "BRV-1002" });
            var installation = InState(st => st.Tenant("brive").installations["device-1"]);
            // The tag count is read under the state lock, like every other read of server state.
            Assert.Equal(("handle-1", NotificationPlatform.gcm, 2), (installation.handle, installation.platform, InState(st => installation.tags.Count)));

            await manager.UnsubscribeToAllTagsAsync("brive");
            // Counts the tags of the installation object fetched before the unsubscribe, again
            // under the lock.
            Assert.Equal(0, InState(st => installation.tags.Count));
        }

        [Fact]
        public async Task Geocoding_SuggestsAddressesAndFindsTheNearestOne()
        {
            var geocoding = new GeocodingManager(new GoogleGeocodingService());
            // The partial text "avenue de par" must be enough for the first suggestion to come
            // back fully split into number, road, city, postcode and country.
            var suggestion = (await geocoding.SuggestAddresses("avenue de par")).Suggestions.First();
            Assert.Equal(("12", "Avenue de Paris", "Brive-la-Gaillarde", "19100", "FR"),
                (suggestion.HouseNumber, suggestion.Road, suggestion.City, suggestion.Postcode, suggestion.CountryCode));

            // Reverse geocodes a point close to the posted pothole and expects the same address
            // the server stored for it. The location is rounded to five decimals because the
            // returned doubles are compared exactly.
            var address = await geocoding.ReverseGeocodeAsync(new GeoCoordinate(45.1590, 1.5337), CancellationToken.None);
            Assert.Equal(("5 Rue Toulzac, 19100 Brive-la-Gaillarde, France", 45.15905, 1.53385),
                (address.Formatted, Math.Round(address.Location.Latitude, 5), Math.Round(address.Location.Longitude, 5)));
        }
    }
}
