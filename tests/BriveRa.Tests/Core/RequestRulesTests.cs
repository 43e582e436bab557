/*
 * Checks the pure request rules in GeoreportRequestManager, the wire converters and Tools:
 * grouping by modification date, merging a local request with its remote copy, and turning Open311
 * JSON into GeoreportRequest objects. Other tests check request equality, coordinate equality and
 * distance, and how a just-sent request is stored. None of these tests touch a server or database;
 * the inputs are built in memory or parsed from the Wire string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriveRa.Converters;
using BriveRa.Exceptions;
using BriveRa.Extensions;
using BriveRa.Managers;
using BriveRa.Models;
using BriveRa.Models.Geo;
using BriveRa.Models.Orm;
using BriveRa.Utils;
using Newtonsoft.Json;
using Ralvaza.Open311.Models.Georeport;
using Xunit;

namespace BriveRa.Tests.Core
{
    public class RequestRulesTests
    {
        /// <summary>
        /// Builds a request with only an id and modification time, the two fields the grouping
        /// uses.
        /// </summary>
        private static GeoreportRequest At(string id, DateTime updated) => new GeoreportRequest { ServiceRequestId = id, UpdatedDatetime = updated };

        [Fact]
        public void GroupByModificationDate_SplitsByThresholdsNewestFirst()
        {
            // "now" is read once so that every offset below is measured from the same moment.
            var now = DateTime.Now;
            // Eleven minutes ago is too old for the recent group, yet it can fall before midnight
            // when the test runs just after 00:00; the assertions below allow for both cases.
            var todayTime = now.AddMinutes(-11);
            var all = new List<GeoreportRequest>
            {
                At("recent-old", now.AddMinutes(-5)), At("recent-new", now.AddMinutes(-1)),
                At("today", todayTime), At("yesterday", DateTime.Today.AddHours(-12)),
                At("midnight", DateTime.Today.AddDays(-1)), At("older", DateTime.Today.AddDays(-30))
            };

            // Sorts the requests into four groups and returns them through out parameters, each
            // ordered newest first.
            GeoreportRequestManager.GroupByModificationDate(all, out var recent, out var today, out var yesterday, out var older);

            // Requests one and five minutes old are both recent, the newer one listed first.
            Assert.Equal(new[] { "recent-new", "recent-old" }, recent.Select(r => r.ServiceRequestId));
            Assert.Equal(todayTime > DateTime.Today ? new[] { "today" } : new string[0], today.Select(r => r.ServiceRequestId));
            // Run at 00:05, "today" is 23:54 of the previous day, so it lands in yesterday ahead
            // of noon ("yesterday"), being newer.
            Assert.Equal(todayTime > DateTime.Today ? new[] { "yesterday" } : new[] { "today", "yesterday" }, yesterday.Select(r => r.ServiceRequestId));
            // Exactly midnight at the start of yesterday already counts as older, so that boundary
            // belongs to the older group.
            Assert.Equal(new[] { "midnight", "older" }, older.Select(r => r.ServiceRequestId));
            Assert.Throws<ArgumentNullException>(() => GeoreportRequestManager.GroupByModificationDate(null, out _, out _, out _, out _));
        }

        [Fact]
        public void MergeLocalWithRemote_KeepsLocalIdentityAndTakesRemoteState()
        {
            // The local copy holds the identity and display fields the device keeps: Id, id,
            // category, icon, screenshot, tenant and locale.
            var local = new GeoreportRequest
            {
                Id = 7, ServiceRequestId = "42", Category = "Voirie", Icon = "roads_parkings", ScreenshotPath = "/map.png",
                Tenant = "brive", Locale = "fr-FR", Status = GeoreportRequestStatusDTO.Pending, Description = "old"
            };
            // The remote copy differs in every field, so each assertion shows which side a field
            // was taken from.
            var remote = new GeoreportRequest
            {
                ServiceRequestId = "other", Category = "x", Icon = "y", Tenant = "tulle", Locale = "en-US",
                Status = GeoreportRequestStatusDTO.Closed, DetailedStatus = GeoreportRequestStatusDetailedDTO.WorkPerformed,
                Description = "new", UpdatedDatetime = new DateTime(2024, 5, 1), FollowersCount = 3, Followed = true, Latitude = 45.1f
            };

            var merged = GeoreportRequestManager.MergeLocalWithRemote(local, remote);

            // Identity and display fields stay as they were locally, even though the remote copy
            // gives other values.
            Assert.Equal((7, "42", "Voirie", "roads_parkings", "/map.png", "brive", "fr-FR"),
                (merged.Id, merged.ServiceRequestId, merged.Category, merged.Icon, merged.ScreenshotPath, merged.Tenant, merged.Locale));
            // Status, text, dates, follower data and position all come from the remote copy.
            Assert.Equal((GeoreportRequestStatusDTO.Closed, GeoreportRequestStatusDetailedDTO.WorkPerformed, "new", new DateTime(2024, 5, 1), 3, (bool?)true, 45.1f),
                (merged.Status, merged.DetailedStatus, merged.Description, merged.UpdatedDatetime, merged.FollowersCount, merged.Followed, merged.Latitude));
            // The merged result is marked as local.
            Assert.True(merged.IsLocal);
        }

        /// <summary>
        /// Four wire requests. The first names a known service, gives longitude as a number and
        /// lists two detailed statuses. The second uses an unknown code and an uppercase status.
        /// The third has no name, expected date or extended data. The fourth has a non-numeric
        /// latitude.
        /// </summary>
        private const string Wire = @"[
{""service_request_id"":""1"",""status"":""open"",""service_name"":""Nid de poule"",""service_code"":""S1"",""description"":""trou"",
 ""requested_datetime"":""2024-05-01T08:00:00Z"",""updated_datetime"":""2024-05-02T08:00:00Z"",""expected_datetime"":""2024-05-09T08:00:00Z"",
 ""lat"":""45.15"",""long"":1.53,""extended_attributes"":{""followers_count"":2,""followed"":true,""detailed_status"":""WorkInProgress,Validated"",""media_urls"":[""http://m/1.jpg""]}},
{""service_request_id"":""2"",""status"":""closed"",""service_name"":""Autre"",""service_code"":""ZZ"",
 ""requested_datetime"":""2024-05-01T08:00:00Z"",""updated_datetime"":""2024-05-02T08:00:00Z"",""expected_datetime"":""2024-05-09T08:00:00Z"",
 ""lat"":""45.15"",""long"":""1.53"",""extended_attributes"":{""detailed_status"":""REJECTED""}},
{""service_request_id"":""3"",""status"":""open"",""service_code"":""S1"",
 ""requested_datetime"":""2024-05-01T08:00:00Z"",""updated_datetime"":""2024-05-02T08:00:00Z"",
 ""lat"":""45.15"",""long"":""1.53"",""extended_attributes"":{}},
{""service_request_id"":""4"",""status"":""open"",""service_code"":""S1"",
 ""requested_datetime"":""2024-05-01T08:00:00Z"",""updated_datetime"":""2024-05-02T08:00:00Z"",
 ""lat"":""nord"",""long"":""1.53"",""extended_attributes"":{}}
]";

        /// <summary>
        /// Maps service code to category; only "S1" is known, so "ZZ" must take the fallback path.
        /// </summary>
        private static Dictionary<string, Open311Category> Categories()
        {
            var category = new Open311Category("Voirie", "roads_parkings");
            category.Services.Add(new Open311Service { ServiceCode = "S1", ServiceName = "Chaussée abîmée" });
            return new Dictionary<string, Open311Category> { { "S1", category } };
        }

        [Fact]
        public void ToGeoreportRequest_TakesCategoryIconAndDetailedStatusFromTheWire()
        {
            // ExtendedRequestConverter is needed to read extended_attributes, including the
            // comma-separated detailed_status, into typed values.
            var wire = JsonConvert.DeserializeObject<GeoreportResponseServiceRequests>(Wire, new ExtendedRequestConverter());

            var known = wire[0].ToGeoreportRequest("brive", Categories());
            var unknown = wire[1].ToGeoreportRequest("brive", Categories());

            // "WorkInProgress,Validated" becomes a two-item list, and an absent detailed_status
            // stays null rather than empty.
            Assert.Equal(new[] { GeoreportRequestStatusDetailed.WorkInProgress, GeoreportRequestStatusDetailed.Validated }, wire[0].extended_attributes.DetailedStatus);
            Assert.Null(wire[2].extended_attributes.DetailedStatus);
            // A known code takes icon, category and service name from the map; "open" becomes
            // Pending, and the first detailed status listed is the one kept.
            Assert.Equal(("roads_parkings", "Voirie", "Chaussée abîmée", GeoreportRequestStatusDTO.Pending, GeoreportRequestStatusDetailedDTO.WorkInProgress),
                (known.Icon, known.Category, known.ServiceName, known.Status, known.DetailedStatus));
            // The UTC timestamp is converted to local time, and the numeric longitude 1.53 becomes
            // a float.
            Assert.Equal((2, true, 1.53f, new DateTime(2024, 5, 2, 8, 0, 0, DateTimeKind.Utc).ToLocalTime(), "http://m/1.jpg"),
                (known.FollowersCount, known.Followed, known.Longitude, known.UpdatedDatetime, known.PhotosUrls.Single()));
            // An unknown code gets the "new_query" icon and uses the wire service_name "Autre" as
            // both category and name; "REJECTED" is matched whatever its case.
            Assert.Equal(("new_query", "Autre", "Autre", GeoreportRequestStatusDTO.Closed, GeoreportRequestStatusDetailedDTO.Rejected),
                (unknown.Icon, unknown.Category, unknown.ServiceName, unknown.Status, unknown.DetailedStatus));
            // A missing expected_datetime gives default(DateTime) instead of an error.
            Assert.Equal(default(DateTime), wire[2].ToGeoreportRequest("brive", Categories()).ExpectedDatetime);
            // A latitude that cannot be parsed throws, and the exception carries the request id
            // ("4") so the caller can tell which request failed.
            var badPlace = Assert.Throws<GeoreportRequestConversionException>(() => wire[3].ToGeoreportRequest("brive", Categories()));
            Assert.Equal("4", badPlace.RequestId);
        }

        [Fact]
        public void EqualRequestsAndCoordinates_HashAlikeAndLieNoDistanceApart()
        {
            // The two requests share an id but differ in description.
            var online = new[] { new GeoreportRequest { ServiceRequestId = "BRV-1001", Description = "Trou" } };
            var local = new[] { new GeoreportRequest { ServiceRequestId = "BRV-1001", Description = "Trou profond" } };
            // Except is empty, so the comparer treats requests with the same id as equal
            // regardless of description.
            Assert.Empty(online.Except(local, new GeoreportRequestComparer()));

            var place = new GeoCoordinate(45.1598, 1.5335);
            // Two coordinates with the same values hash alike and are equal, so the set keeps one
            // entry.
            Assert.Single(new HashSet<GeoCoordinate> { place, new GeoCoordinate(45.1598, 1.5335) });
            Assert.Equal(0, place.DistanceTo(new GeoCoordinate(45.1598, 1.5335)));
        }

        [Fact]
        public void NewlySentRequest_IsStoredAsPending()
        {
            // A post as sent from the device, before the server has answered.
            var post = new GeoreportRequestServicePost { service_code = "S1", description = "trou", lat = "45.15", Long = "1.53", tenant = "brive" };
            var response = new GeoreportResponseServicePostRequest { service_request_id = "99", service_notice = "Merci" };

            // Combines the post, the server's reply, the service and an icon into the stored
            // request.
            var request = Tools.ToGeoreportRequest(post, response, new Open311Service { Group = "Voirie", ServiceName = "Chaussée" }, "roads_parkings");

            Assert.Equal(GeoreportRequestStatusDTO.Pending, request.Status);
            Assert.Equal(GeoreportRequestStatusDetailedDTO.OpenSubmitted, request.DetailedStatus);
            // The id comes from the reply, tenant and position from the post, category from the
            // service Group, and the service notice becomes the status notes.
            Assert.Equal(("99", "brive", "Voirie", 45.15f, "Merci"), (request.ServiceRequestId, request.Tenant, request.Category, request.Latitude, request.StatusNotes));
        }
    }
}
