/*
 * These tests cover the new-report form. The tests check that a complete report reaches CityCloud,
 * is stored on the device and opens from the user's list. They also check that a report is still
 * kept when its map picture fails, that the camera waits for its permission, that the form's own
 * checks keep it open, and that profile details prefill the form. Most tests reach the form
 * through StartOnPotholeForm, which starts at AppTests.OnTheMap. Some read the cloud's state under
 * state.Sync, or the device's main.db after the phone is closed.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AndroidHost;
using BriveRa.Configuration;
using BriveRa.Tests.Cloud;
using CityCloud;
using SQLite;
using Xunit;

namespace BriveRa.Tests.App
{
    /// <summary>The new-report form (J9) and the contact details it takes (J20), on the device stand-in against CityCloud.</summary>
    [Collection("Config")]
    public class NewRequestTests : AppTests
    {
        public NewRequestTests(CloudFixture cloud)
            : base(cloud)
        {
        }

        /// <summary>Starts on Brive's map and opens the pothole form at the map's centre.</summary>
        private Phone StartOnPotholeForm()
        {
            var phone = OnTheMap();
            // The map's target marker opens the category list. Item 0 expands the first category,
            // and child 0 0 picks its first service, which must be the pothole form.
            phone.Do("tap target_marker");
            phone.Do("item listview_service_categories 0");
            Assert.StartsWith("== NewRequestActivity \"Nid-de-poule\"", phone.Do("child listview_service_categories 0 0"));
            return phone;
        }

        [Fact]
        public void J9_ASentReportReachesCityCloudAndTheDevice_AndOpensFromMyRequests()
        {
            // The data folder is created here because the gallery file is written before any phone
            // has started in it. The image is a blank 64 by 48 PNG.
            var gallery = Path.Combine(Directory.CreateDirectory(_data).FullName, "gallery.png");
            File.WriteAllBytes(gallery, CloudState.BlankPng(64, 48));
            string id;
            using (var phone = StartOnPotholeForm())
            {
                // The commands are checked against the held report below. Text "12" in the first
                // text_content ends up as the depth attribute, and spinner item 2 as lane
                // "sidewalk". Then the contact details are filled in, kept for later, and a photo
                // is taken from the gallery file through picker option 1.
                foreach (var command in new[]
                {
                    "type request_description Trou devant la poste", "type text_content 12", "item spinner_list 2", "type informationFieldFirstName Ana",
                    "type informationFieldLastName Martin", "type informationFieldEmail ana@example.org", "tap checkbox_save_infos", "tap buttonAddPhoto", "dialog 1",
                    "result ok " + gallery,
                })
                {
                    phone.Do(command);
                }

                var map = phone.Do("tap sendButton");
                Assert.StartsWith("== MainActivity", map);
                // Sending returns to the map with a confirmation snackbar, and the new report
                // already shows as a marker with its title and description.
                Assert.Contains("snackbar: \"Votre signalement a bien été envoyé.\" [Voir]", map);
                Assert.Contains("\"Nid-de-poule\" \"Trou devant la poste\"", map);

                var state = _cloud.App.State();
                lock (state.Sync)
                {
                    // Single requires exactly one report with this description. The id it carries
                    // is kept for the database check after the phone is closed.
                    var held = state.Tenant("brive").requests.Single(r => r.description == "Trou devant la poste");
                    id = held.service_request_id;
                    Assert.Equal(("pothole", "12", "sidewalk", "Ana", "Martin", "ana@example.org", 1), (held.service_code, held.attributes["depth"], held.attributes["lane"],
                        held.first_name, held.last_name, held.email, held.photos.Count));
                    // The address is derived from the form's point, the centre of the map the form
                    // was opened at.
                    Assert.Equal("5 Rue Toulzac, 19100 Brive-la-Gaillarde, France", held.address);
                }

                phone.Do("nav navigation_requestfragment");
                // The report is at position 1 because the list begins with a heading row, as J13's
                // rows show.
                var details = phone.Do("item my_requests_recycle_view 1");
                Assert.StartsWith("== RequestDetailsActivity", details);
                Assert.Contains("labelDescription TextView \"Trou devant la poste\"", details);
                // screenshot_02 is the report's map picture as kept on the device.
                Assert.Contains("screenshot_02 ImageView", details);
                Assert.DoesNotContain("crash:", details);

                phone.Do("back");
                // Because checkbox_save_infos was ticked, the contact details also fill the
                // profile.
                Assert.Contains("text_content EditText \"Ana\"", phone.Do("nav navigation_userinformationsfragment"));
            }

            using (var db = new SQLiteConnection(Path.Combine(_data, "files", "main.db")))
            {
                // The device's row for the sent report must point to a map picture file that
                // exists.
                Assert.True(File.Exists(db.ExecuteScalar<string>("select ScreenshotPath from Requests where ServiceRequestId = ?", id)));
            }
        }

        [Fact]
        public void J9_AReportWhoseMapPictureFailed_IsStillKeptOnTheDevice_AndOpensFromMyRequests()
        {
            using (var phone = OnTheMap())
            {
                // Nothing listens there: the static map of the form cannot be downloaded.
                ConfigManager.Instance.Config.GoogleApisBaseUrl = "http://127.0.0.1:9";
                // The loopback address set just above makes the form's static map fail, so the
                // form opens with an error snackbar.
                phone.Do("tap target_marker");
                phone.Do("item listview_service_categories 0");
                // The form still opens despite the failed map, and the commands below fill it
                // without any contact details or photo.
                Assert.Contains("snackbar: \"Impossible de charger la carte du lieu.\"", phone.Do("child listview_service_categories 0 0"));
                foreach (var command in new[] { "type request_description Trou sans carte", "type text_content 8", "item spinner_list 1" })
                {
                    phone.Do(command);
                }

                Assert.Contains("snackbar: \"Votre signalement a bien été envoyé.\" [Voir]", phone.Do("tap sendButton"));
                phone.Do("nav navigation_requestfragment");
                // The report without a picture must still be listed and open without crashing.
                var details = phone.Do("item my_requests_recycle_view 1");
                Assert.Contains("labelDescription TextView \"Trou sans carte\"", details);
                Assert.DoesNotContain("crash:", details);
            }
        }

        [Fact]
        public void J9_TheCameraWaitsForItsPermission_ThenOpensOnce()
        {
            using (var phone = StartOnPotholeForm())
            {
                phone.Do("tap buttonAddPhoto");
                // Option 0 asks for the camera, but while the permission dialog is pending, no
                // capture intent may leave the app.
                Assert.DoesNotContain("outside: android.media.action.IMAGE_CAPTURE", phone.Do("dialog 0"));
                // Granting the permission must send exactly one capture intent; Single fails on
                // zero or two.
                Assert.Single(Regex.Matches(phone.Do("dialog positive"), "outside: android.media.action.IMAGE_CAPTURE"));
            }
        }

        [Fact]
        public void NewRequest_Mistakes_ShowTheFormsOwnMessage_AndTheFormStays()
        {
            using (var phone = StartOnPotholeForm())
            {
                // An empty description is refused with a toast, and the form stays open.
                var empty = phone.Do("tap sendButton");
                Assert.StartsWith("== NewRequestActivity", empty);
                Assert.Contains("toast: \"Veuillez décrire le problème.\"", empty);

                phone.Do("type request_description Trou");
                // A malformed e-mail is likewise refused, even though a description is now given.
                phone.Do("type informationFieldEmail pas-un-mail");
                var badEmail = phone.Do("tap sendButton");
                Assert.StartsWith("== NewRequestActivity", badEmail);
                Assert.Contains("toast: \"Veuillez saisir une adresse e-mail valide.\"", badEmail);
            }
        }

        [Fact]
        public void J20_ProfileDetailsFillTheForm_AndABadEmailIsNotKept()
        {
            using (var phone = StartOnPotholeForm())
            {
                // Back leaves the form for the map, so the profile edited next is the one the
                // reopened form reads.
                phone.Do("back");
                phone.Do("nav navigation_userinformationsfragment");
                phone.Do("type fieldFirstName Lou");
                phone.Do("type fieldLastName Roche");
                phone.Do("type fieldEmail lou@example");
                // The e-mail check runs after the e-mail field, so its snackbar shows on the
                // screen returned by typing the phone number.
                Assert.Contains("snackbar: \"L’adresse e-mail n’est pas valide.\"", phone.Do("type fieldPhone 0555000111"));

                // Leaving the profile asks to save it; the answer comes once the profile has left.
                Assert.Contains("dialog: \"\" \"Enregistrer vos informations ?\"", phone.Do("nav navigation_mapfragment"));
                // The dialog's answer arrives once the profile screen has gone, and it must not
                // crash the app.
                Assert.DoesNotContain("crash:", phone.Do("dialog positive"));
                phone.Do("tap target_marker");
                phone.Do("item listview_service_categories 0");
                var form = phone.Do("child listview_service_categories 0 0");
                // First and last name come from the profile into the form.
                Assert.Contains("informationFieldFirstName InformationFieldView\n    text_title TextView \"Prénom\"\n    text_content EditText \"Lou\"", form);
                Assert.Contains("informationFieldLastName InformationFieldView\n    text_title TextView \"Nom\"\n    text_content EditText \"Roche\"", form);
                // The e-mail field stays empty because the invalid address was not saved.
                Assert.Contains("informationFieldEmail InformationFieldView\n    text_title TextView \"E-mail\"\n    text_content EditText \"\"", form);
            }
        }
    }
}
