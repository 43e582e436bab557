/*
 * These tests check the app's first runs. A fresh device loads the config, creates its database
 * tables, registers for push with CityCloud and asks for a city code. A typed code selects and
 * stores a tenant, an unknown code leaves the tenant unchanged, and accepting the terms opens the
 * map. Several tests start the app twice on the same device folder, so the second Start shows
 * which choices were persisted.
 */
using System.IO;
using AndroidHost;
using AndroidStandIn;
using BriveRa.Configuration;
using BriveRa.Droid.Managers;
using BriveRa.Tests.Cloud;
using CityCloud;
using Ralvaza.Open311.Models.Notification;
using SQLite;
using Xunit;

namespace BriveRa.Tests.App
{
    /// <summary>The app's first jobs on the device stand-in (started as the host starts it), touched as the host's commands do, against CityCloud.</summary>
    [Collection("Config")]
    public class AppStartTests : AppTests
    {
        public AppStartTests(CloudFixture cloud)
            : base(cloud)
        {
        }

        [Fact]
        public void J0_Start_LoadsConfig_CreatesTables_RegistersForPush_AsksForTheCityCode()
        {
            using (var phone = Start())
            {
                // Every screen dump begins with "== " followed by the activity's name, which is
                // why the tests use StartsWith to know which screen is open.
                Assert.StartsWith("== TenantCodeActivity", phone.Screen());
                Assert.Contains("edittext EditText", phone.Screen());
                var config = ConfigManager.Instance.Config;
                // The four config values are compared as one tuple. The cloud address must be the
                // fixture's, the same one Start passed to the device.
                Assert.Equal(("brive", "Brive", 1, _cloud.App.BaseUrl()), (config.TenantId, config.CityName, config.TermsOfServiceVersion, config.PrinetorCloudBaseUrl));
                var state = _cloud.App.State();
                lock (state.Sync)
                {
                    // The cloud files the installation under the brive tenant, keyed by the
                    // device's Android id. Its handle must be the device's FCM token, with
                    // platform gcm.
                    var installation = state.Tenant("brive").installations[Device.AndroidId];
                    Assert.Equal((Device.FcmToken, NotificationPlatform.gcm), (installation.handle, installation.platform.Value));
                }
            }

            // The app is closed at this point, so the test opens its main.db directly. The count
            // of sqlite_master table entries named Requests or Photos is 2 only when both tables
            // exist.
            using (var db = new SQLiteConnection(Path.Combine(_data, "files", "main.db")))
            {
                Assert.Equal(2, db.ExecuteScalar<int>("select count(*) from sqlite_master where type = ? and name in (?, ?)", "table", "Requests", "Photos"));
            }
        }

        [Fact]
        public void J1_TheTypedCodesTenantIsKept_AndARestartSkipsTheCodeScreen()
        {
            using (var phone = Start())
            {
                // Code 76085 selects the tulle tenant and goes straight on to the terms screen.
                Assert.StartsWith("== AcceptTosActivity", phone.Do("type edittext 76085"));
                Assert.Equal("tulle", TenantHelper.GetTenantId(Device.Application));
            }

            // This second start on the same folder opens on the terms screen, so the stored tenant
            // skips the code screen.
            using (var phone = Start())
            {
                Assert.StartsWith("== AcceptTosActivity", phone.Screen());
            }
        }

        [Fact]
        public void J1_ACodeNoTenantHas_ShowsNotFoundWithRetry()
        {
            using (var phone = Start())
            {
                var screen = phone.Do("type edittext zz999");
                Assert.StartsWith("== TenantCodeActivity", screen);
                Assert.Contains("snackbar: \"Aucune ville ne correspond à ce code.\" [Réessayer]", screen);
                // The unknown code must not replace the brive tenant that the default config
                // names.
                Assert.Equal("brive", TenantHelper.GetTenantId(Device.Application));
            }
        }

        [Fact]
        public void J2_AcceptingTheTermsOpensTheMap_AndARestartDoesNotAskAgain()
        {
            using (var phone = Start())
            {
                phone.Do("type edittext D9307");
                var screen = phone.Do("tap abuttonAccept");
                Assert.StartsWith("== MainActivity", screen);
                Assert.Contains("map_view MapView", screen);
                // "marker 0:" shows that at least one report was placed on the map once the terms
                // were accepted.
                Assert.Contains("marker 0:", screen);
            }

            using (var phone = Start())
            {
                // Restarting goes straight to the map, without the code or terms screens.
                Assert.StartsWith("== MainActivity", phone.Screen());
            }
        }
    }
}
