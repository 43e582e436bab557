/*
 * These tests cover the jobs after the first start: legal texts, the info tab, map markers and
 * zoom, location, address search, info windows, push registration and messages, and deep links.
 * Each test reaches its screen through AppTests.Start or OnTheMap, sends command strings and
 * matches the returned screen dumps. Some tests also change CityCloud's data through its HTTP API,
 * or read it under state.Sync. Others reach into the running app: the factory's static dictionary
 * of managers through reflection, and MainApplication.Current's request repository.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AndroidHost;
using AndroidStandIn;
using BriveRa.Droid;
using BriveRa.Managers;
using BriveRa.Tests.Cloud;
using CityCloud;
using Ralvaza.Open311.Models.Georeport;
using Xunit;

namespace BriveRa.Tests.App
{
    /// <summary>The jobs after the start (J3-J8, J10, J21-J23) on the device stand-in, touched as the host's commands do, against CityCloud.</summary>
    [Collection("Config")]
    public class DeviceJobsTests : AppTests
    {
        public DeviceJobsTests(CloudFixture cloud)
            : base(cloud)
        {
        }

        /// <summary>
        /// The pattern puts snippet right after the opening quote of a marker's second quoted text.
        /// For example, "marker 2: \"Éclairage public en panne\" \"Le lampadaire clignote...\""
        /// with snippet "Le lampadaire" gives 2. If no marker matches, int.Parse gets an empty
        /// string and throws.
        /// </summary>
        private static int Marker(string screen, string snippet) => int.Parse(Regex.Match(screen, "marker (\\d+): \"[^\"]*\" \"" + snippet).Groups[1].Value);

        /// <summary>The city changes BRV-1005's detailed status and note (CityCloud's PUT of a request's status).</summary>
        private void PutStatus(string detailed, string note)
        {
            using (var client = new HttpClient())
            {
                // The JSON is built by string interpolation with no escaping, so detailed and note
                // must not contain quotes or backslashes. The status is always "open", and
                // detailed_status is sent as a one-element array.
                var body = $"{{\"api_key\":\"citycloud-demo-key\",\"status\":\"open\",\"detailed_status\":[\"{detailed}\"],\"status_note\":\"{note}\"}}";
                // .Result blocks until the PUT completes. EnsureSuccessStatusCode throws on any
                // non-2xx reply, which fails the test at this point.
                client.PutAsync($"{_cloud.App.BaseUrl()}/brive/georeport/v2/requests/BRV-1005.json", new StringContent(body, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
            }
        }

        [Fact]
        public void J3_TermsAndPrivacyName_TheCityAndTheDpo_AndLegalNoticesShowTheirText()
        {
            using (var phone = Start())
            {
                phone.Do("type edittext D9307");
                // Both documents must name the city and its data protection officer's address, and
                // back must return to the terms screen each time.
                foreach (var button in new[] { "abuttonShowTermOfUse", "abuttonShowPrivacyPolicy" })
                {
                    var screen = phone.Do("tap " + button);
                    Assert.Contains("ville de Brive", screen);
                    Assert.Contains("dpo@brive.example", screen);
                    Assert.StartsWith("== AcceptTosActivity", phone.Do("back"));
                }

                phone.Do("tap abuttonAccept");
                phone.Do("dialog positive");
                // The legal notices sit two screens deep: info tab, then "apropos", then the legal
                // notices row, then the about row, which shows its text in a WebView.
                phone.Do("nav navigation_infosfragment");
                phone.Do("tap apropos");
                phone.Do("tap tableRowLegalNotices");
                Assert.Contains("webView WebView \"Mentions légales Application de signalement citoyen de la ville.\"", phone.Do("tap tableRowAbout"));
                Assert.StartsWith("== LegalNoticesActivity", phone.Do("back"));
            }
        }

        [Fact]
        public void J4_TheInfoTabShowsTheTenant_AndAboutTheVersion()
        {
            // Code 76085 selects the tulle tenant, so the info tab must show "tulle" rather than
            // Brive's id.
            using (var phone = OnTheMap(code: "76085"))
            {
                var screen = phone.Do("nav navigation_infosfragment");
                Assert.StartsWith("== MainActivity \"BriveRa\"", screen);
                Assert.Contains("TextView \"tulle\"", screen);
                Assert.Contains("textViewVersion TextView \"1.0.1\"", phone.Do("tap apropos"));
            }
        }

        [Fact]
        public void J5_AConfiguredLinkOpensTheBrowser_AnUnconfiguredRowIsHidden()
        {
            using (var phone = OnTheMap())
            {
                var screen = phone.Do("nav navigation_infosfragment");
                // A network with no configured link has no row at all. A configured one hands a
                // VIEW intent with its address to the outside, which the dump reports as an
                // "outside:" line.
                Assert.DoesNotContain("facebook", screen);
                Assert.Contains("outside: android.intent.action.VIEW https://twitter.com/brive_example", phone.Do("tap twitter"));
            }
        }

        [Fact]
        public void J6_TheTenantsReportsAreMarkers_NoneBelowZoom10_AndAnUnreachableCloudAsksToRetry()
        {
            using (var phone = OnTheMap())
            {
                var screen = phone.Screen();
                // Two known Brive reports must be markers. The two absent texts belong to reports
                // that must not appear as markers on this map.
                Assert.Contains("\"Nid-de-poule profond devant le numéro 12.\"", screen);
                Assert.Contains("\"Branche cassée au-dessus du trottoir.\"", screen);
                Assert.DoesNotContain("Plaque d'égout", screen);
                Assert.DoesNotContain("Tulle", screen);
                // At zoom 9, one step below the threshold, the map must show no markers at all.
                Assert.DoesNotContain("marker 0:", phone.Do("camera 45.1589 1.5335 9"));
            }

            // A restart is a new process on a phone: the core's per-tenant managers, and the address each keeps, go with it.
            var managers = (IDictionary)typeof(GeoreportManagerFactory).GetField("_managers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Clearing the dictionary makes the next Start create a fresh manager that takes its
            // address from the unreachable cloud argument.
            managers.Clear();
            try
            {
                // Port 9 on the loopback address is used where no listener is expected, so the
                // download fails and the retry snackbar appears.
                using (var phone = Start(cloud: "http://127.0.0.1:9"))
                {
                    Assert.Contains("snackbar: \"Impossible de télécharger les signalements.\" [Réessayer]", phone.Screen());
                }
            }
            finally
            {
                // This second clear, inside finally, makes sure later tests do not reuse a manager
                // bound to the unreachable address.
                managers.Clear();
            }
        }

        [Fact]
        public void J7_MyLocationCentresTheMap_AndADeniedPermissionAsksToEnableIt()
        {
            using (var phone = OnTheMap())
            {
                // The location is set first and the camera then moved away, so the camera
                // returning to (45.16,1.53) shows that my_location recentred the map.
                phone.Do("location 45.16 1.53");
                phone.Do("camera 45.1 1.6 15");
                Assert.Contains("map_view MapView camera (45.16,1.53)", phone.Do("tap my_location"));
            }

            // The fix comes after the map screen that asked for it was replaced by another tab and a new map.
            Directory.Delete(_data, true);
            // The data folder was deleted just before this, so OnTheMap starts a fresh device and
            // asks for the code, the terms and the permission again.
            using (var phone = OnTheMap())
            {
                phone.Do("nav navigation_requestfragment");
                phone.Do("nav navigation_mapfragment");
                Assert.DoesNotContain("crash:", phone.Do("location 45.15 1.52"));
                phone.Do("camera 45.1 1.6 15");
                Assert.Contains("map_view MapView camera (45.15,1.52)", phone.Do("tap my_location"));
            }

            Directory.Delete(_data, true);
            // When the location permission is refused, the map shows a snackbar asking for
            // location to be enabled.
            using (var phone = OnTheMap(permission: "negative"))
            {
                Assert.Contains("snackbar: \"Activez la localisation pour situer votre signalement.\" [Réessayer]", phone.Screen());
            }
        }

        [Fact]
        public void J8_ATypedStreetsSuggestionMovesTheMap_AndTheBarShowsTheCentresAddress()
        {
            using (var phone = OnTheMap())
            {
                // The suggestion's text has no postcode. That way the bar's later text, which
                // includes "19100", can only come from looking up the address of the new map
                // centre.
                Assert.Contains("suggestionText TextView \"8 Rue de la République, Brive-la-Gaillarde, France\"", phone.Do("type address_bar_text Rue de la Rép"));
                var screen = phone.Do("item address_bar_text 0");
                // Choosing suggestion 0 moves the camera to that street's point.
                Assert.Contains("map_view MapView camera (45.1596,1.5344)", screen);
                Assert.Contains("address_bar_text DelayAutoCompleteTextView \"8 Rue de la République, 19100 Brive-la-Gaillarde, France\"", screen);
            }
        }

        [Fact]
        public void J10_AMarkersInfoWindowShowsTheReport_InFrench()
        {
            using (var phone = OnTheMap())
            {
                // Marker finds BRV-1002 by the start of its description, the same text J23 shows
                // for that report.
                var screen = phone.Do("info " + Marker(phone.Screen(), "Le lampadaire"));
                DateTime requested;
                var state = _cloud.App.State();
                lock (state.Sync)
                {
                    // The date is converted to local time before formatting because the label is
                    // checked against it in local time. It is read under the cloud's lock.
                    requested = state.Tenant("brive").Report("BRV-1002").requested_datetime.ToLocalTime();
                }

                Assert.Contains("labelService TextView \"Éclairage public en panne\"", screen);
                Assert.Contains("labelStatus TextView \"En cours d’examen (mis à jour le", screen);
                // Only the date part is checked, in the fr-FR long date pattern ("D"). The time
                // after " à " is left out of the check.
                Assert.Contains("labelDate TextView \"Signalé le " + requested.ToString("D", new CultureInfo("fr-FR")) + " à ", screen);
                Assert.Contains("label_address TextView \"5 Rue Toulzac, 19100 Brive-la-Gaillarde, France\"", screen);
                Assert.Contains("labelFollowedBy TextView \"Suivi par 2 personnes.\"", screen);
            }
        }

        [Fact]
        public void J21_CloudHoldsTheInstallationForTheTenantStoredAtStart()
        {
            // This first run only stores the tulle tenant and then closes.
            using (var phone = Start())
            {
                phone.Do("type edittext 76085");
            }

            // Push registration at the second start must use the stored tenant, so the
            // installation is expected under tulle rather than brive.
            using (Start())
            {
                var state = _cloud.App.State();
                lock (state.Sync)
                {
                    Assert.Equal(Device.FcmToken, state.Tenant("tulle").installations[Device.AndroidId].handle);
                }
            }
        }

        [Fact]
        public void J22_APushSyncsTheStoredReport_AsASnackbarInFrontOrANotificationBehind_EachOpeningTheNewStatus()
        {
            using (var phone = OnTheMap())
            {
                // The repository of the running app holds the device's stored copies of reports,
                // which pushes are expected to update.
                var repository = MainApplication.Current.RequestRepository;
                // The device's copies of reports the map downloaded, with their map picture as the device keeps one.
                foreach (var id in new[] { "BRV-1005", "BRV-1002" })
                {
                    // Task.Run(...).Result blocks the test until brive's manager has fetched the
                    // report from the cloud.
                    var copy = Task.Run(() => GeoreportManagerFactory.GetTenantGeoreportManager("brive").GetRequestAsync(id)).Result;
                    copy.ScreenshotPath = Path.Combine(_data, "map.png");
                    Task.Run(() => repository.SaveItemAsync(copy, true)).Wait();
                }

                // This changes BRV-1005 in the shared cloud. The finally block below puts a
                // WorkReceipt status and note back even if an assertion fails.
                PutStatus("WorkInProgress", "Verbalisations en cours.");
                try
                {
                    // A push that names no report changes nothing and does not stop the app, nor does its snackbar's action.
                    phone.Do("push message-kind=5 message-args=[\"Stationnement\"]");
                    // The snackbar from that push is tapped, and the app must still be on the main
                    // screen.
                    Assert.StartsWith("== MainActivity", phone.Do("snackbar"));
                    var push = "push message-kind=5 message-args=[\"Stationnement\"] request-id=BRV-1005";
                    Assert.Contains("snackbar: \"Un de vos signalements a changé.\" [Voir]", phone.Do(push));
                    // The stored copy must already carry the new detailed status when the snackbar
                    // shows.
                    Assert.Equal(GeoreportRequestStatusDetailedDTO.WorkInProgress, Task.Run(() => repository.FindBy(r => r.ServiceRequestId == "BRV-1005")).Result.DetailedStatus);
                    // The snackbar's "Voir" action opens the report with its new status label.
                    Assert.Contains("labelStatus TextView \"En cours (mis à jour le", phone.Do("snackbar"));

                    phone.Do("back");
                    // The second back leaves no activity, so the next pushes arrive while the app
                    // is closed.
                    Assert.Equal("(no activity: the app is closed)", phone.Do("back"));
                    // Another report's notification came first: the newest one's tap opens the newest report.
                    phone.Do("push message-kind=5 message-args=[\"Éclairage\"] request-id=BRV-1002");
                    // With the app closed, the push becomes a notification. Index 0 is the newest
                    // one, BRV-1005's, which was pushed after BRV-1002's.
                    Assert.Contains("notification 0: \"BriveRa\" \"Stationnement\"", phone.Do(push));
                    // Tapping that notification opens BRV-1005 and shows the status note sent by
                    // PutStatus.
                    Assert.Contains("label_status_notes TextView \"Verbalisations en cours.\"", phone.Do("notification 0"));
                    Assert.Empty(Device.Crashes);
                }
                finally
                {
                    PutStatus("WorkReceipt", "Contrôles renforcés programmés.");
                }
            }
        }

        [Fact]
        public void J23_ALinkOpensTheReportsDetails()
        {
            using (var phone = OnTheMap())
            {
                var screen = phone.Do("link brivera://BRV-1002");
                Assert.StartsWith("== RequestDetailsActivity", screen);
                Assert.Contains("labelDescription TextView \"Le lampadaire clignote toute la nuit.\"", screen);

                phone.Do("back");
                // An id the cloud does not hold leaves the app on the main screen without
                // crashing.
                var unknown = phone.Do("link brivera://BRV-9999");
                Assert.StartsWith("== MainActivity", unknown);
                Assert.DoesNotContain("crash:", unknown);
            }
        }
    }
}
