/*
 * Tests pin down how the Open311 models behave: localized text lookup with fallbacks, parsing of
 * status and format strings, a bounding box taken from a stored GeoJSON polygon, and JSON round
 * trips. Each test builds its models directly, and no state is shared.
 */
namespace BriveRa.Tests.Models
{
    using System;
    using System.Collections.Generic;
    using GeoJSON.Net.Geometry;
    using Newtonsoft.Json;
    using Ralvaza.Open311.Models;
    using Ralvaza.Open311.Models.Georeport;
    using Xunit;

    public class ModelsTests
    {
        /// <summary>
        /// Each row holds texts, target culture, fallback culture and the expected string, and
        /// feeds both localized-string types.
        /// </summary>
        public static IEnumerable<object[]> LocalizedCases()
        {
            var texts = new Dictionary<string, string> { ["fr-FR"] = "Voirie", ["en"] = "Roads" };
            yield return new object[] { texts, "fr-FR", "de-DE", "Voirie" }; // exact culture
            yield return new object[] { texts, "en-GB", "fr-FR", "Roads" }; // two-letter prefix as a key
            yield return new object[] { texts, "fr-CA", "en", "Voirie" }; // another region of the same language
            yield return new object[] { texts, "de-DE", "en-US", "Roads" }; // default culture
            yield return new object[] { new Dictionary<string, string> { ["it-IT"] = "Strade" }, "de-DE", null, "Strade" }; // first entry
            yield return new object[] { new Dictionary<string, string>(), "fr-FR", "en", string.Empty }; // empty
        }

        [Theory]
        [MemberData(nameof(LocalizedCases))]
        public void GetLocalized_FollowsTargetThenDefaultThenFirstEntry(Dictionary<string, string> texts, string target, string fallback, string expected)
        {
            // The DTO gets the entries through its constructor and the model through Add, so one
            // expectation checks that both lookups agree.
            var dto = new LocalizedStringDTO(texts);
            var model = new LocalizedString();
            foreach (var kv in texts)
            {
                model.Add(kv.Key, kv.Value);
            }

            // For "fr-CA" no key matches exactly, so the "fr-FR" entry is expected to win by
            // language before the fallback "en" is tried.
            Assert.Equal(expected, dto.GetLocalized(target, fallback));
            Assert.Equal(expected, model.GetLocalized(target, fallback));
        }

        [Theory]
        [InlineData("OPEN", GeoreportRequestStatus.open)]
        [InlineData("closed", GeoreportRequestStatus.closed)]
        [InlineData("pending", null)]
        [InlineData("", null)]
        public void GetRequestStatus_IgnoresCaseAndDropsUnknownText(string text, GeoreportRequestStatus? expected)
        {
            // Status text matches regardless of case, and unknown or empty text is expected to
            // yield null rather than throw.
            Assert.Equal(expected, new GeoreportRequestServiceRequests { status = text }.GetRequestStatus());
        }

        [Fact]
        public void GetResponseFormat_EmptyIsXmlAndUnknownThrows()
        {
            // With no ext set, the format is xml, and ext matches regardless of case.
            Assert.Equal(GeoreportResponseFormat.xml, new GeoreportRequestServices().GetResponseFormat());
            Assert.Equal(GeoreportResponseFormat.json, new GeoreportRequestServices { ext = "JSON" }.GetResponseFormat());
            Assert.Equal(GeoreportResponseFormat.xml, new GeoreportRequestDiscovery().GetResponseFormat());
            // Unlike status parsing, an unrecognised extension throws.
            Assert.Throws<InvalidOperationException>(() => new GeoreportRequestServices { ext = "yaml" }.GetResponseFormat());
            Assert.Throws<InvalidOperationException>(() => new GeoreportRequestDiscovery { ext = "csv" }.GetResponseFormat());
        }

        [Fact]
        public void BoundingBox_ComesFromTheOuterRingOfTheStoredGeoJson()
        {
            // The second ring lies far outside the first, so the box changes if it is counted.
            var json = "{\"Name\":\"Centre\",\"Polygon\":{\"type\":\"Polygon\",\"coordinates\":[[[2,48],[3,49],[2.5,47],[2,48]],[[9,9],[10,10],[9,10]]]}}";
            var area = JsonConvert.DeserializeObject<GeographicArea>(json);

            // The order is minimum x, minimum y, maximum x, maximum y, taken over the outer ring's
            // points only.
            Assert.Equal(new[] { 2.0, 47.0, 3.0, 49.0 }, area.BoundingBox);
            Assert.Equal(area.BoundingBox, JsonConvert.DeserializeObject<GeographicArea>(JsonConvert.SerializeObject(area)).BoundingBox);
            // A missing polygon, or an outer ring with no positions, gives an empty array.
            Assert.Empty(new GeographicArea().BoundingBox);
            Assert.Empty(new GeographicArea { Polygon = new Polygon(new[] { new LineString(new IPosition[0]) }) }.BoundingBox);
        }

        [Fact]
        public void WireModels_RoundTripTheirFieldsThroughJson()
        {
            var createdOn = new DateTime(2026, 3, 1, 8, 30, 0, DateTimeKind.Utc);
            // Calling ToUniversalTime makes the check independent of the machine's time zone.
            var backup = JsonConvert.DeserializeObject<GeoreportServicesDefinitionBackupDTO>("{\"CreatedOn\":\"2026-03-01T08:30:00Z\"}");
            Assert.Equal(createdOn, backup.CreatedOn.Value.ToUniversalTime());

            var response = new GeoreportResponseServiceRequest { extended_attributes = new GeoreportResponseExtendedAttribute() };
            // An unset count still appears in the output as 0.
            Assert.Contains("\"followers_count\":0", JsonConvert.SerializeObject(response));

            var tagRequest = new Ralvaza.Open311.Models.Notification.NotificationTagRequest { tenant = "brive", tag = "BRV-1001" };
            Assert.Contains("\"tag\":\"BRV-1001\"", JsonConvert.SerializeObject(tagRequest));
        }
    }
}
