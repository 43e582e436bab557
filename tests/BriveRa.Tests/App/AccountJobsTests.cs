using System;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Widget;
using AndroidHost;
using BriveRa.Tests.Cloud;
using CityCloud;
using Xunit;

namespace BriveRa.Tests.App
{
    /// <summary>The account's jobs on the device stand-in, touched as the host's commands do, against CityCloud.</summary>
    [Collection("Config")]
    public class AccountJobsTests : AppTests
    {
        public AccountJobsTests(CloudFixture cloud)
            : base(cloud)
        {
        }

        /// <summary>A new device on Brive's map, signed in with <paramref name="provider"/> as account <paramref name="id"/>.</summary>
        private Phone SignedIn(string provider, string id, string device = "")
        {
            // The device argument picks a sub-folder of the test's data folder, so a given name
            // always means the same stored device. J15 relies on this to give each provider its
            // own device.
            var phone = OnTheMap(device: device);
            phone.Do("nav navigation_userinformationsfragment");
            phone.Do($"tap {provider}LoginButton");
            // The arguments are the provider, the account id, the e-mail and the name, in that
            // order. J15's profile assertions look for exactly this e-mail and the name "Ana
            // Martin".
            phone.Do($"signin {provider} {id} ana@example.org Ana Martin");
            return phone;
        }

        /// <summary>
        /// The regex captures the index of the marker whose title is "Stationnement gênant". For
        /// example, "marker 4: \"Stationnement gênant\" ..." yields "info 4". Without such a marker
        /// the group is empty and the command is just "info ".
        /// </summary>
        private static string Info(Phone phone) => "info " + Regex.Match(phone.Screen(), "marker (\\d+): \"Stationnement gênant\"").Groups[1].Value;

        private bool Follows(string account)
        {
            var state = _cloud.App.State();
            // The cloud's state is read only while holding state.Sync, the same lock every test in
            // this document takes before touching that state.
            lock (state.Sync)
            {
                return state.Tenant("brive").Report("BRV-1005").followers.Contains(account);
            }
        }

        [Fact]
        public void J11_SignedOutAsksToSignIn_FollowThenUnfollowAcrossARestart()
        {
            using (var phone = OnTheMap())
            {
                phone.Do(Info(phone));
                // While signed out, the follow action only opens a dialog asking the user to sign
                // in. Its positive button goes to the account screen, titled "Mon compte".
                Assert.Contains("\"Connectez-vous pour suivre ce signalement.\"", phone.Do("menu follow_action"));
                Assert.StartsWith("== MainActivity \"Mon compte\"", phone.Do("dialog positive"));
                phone.Do("tap googleLoginButton");
                phone.Do("signin google j11-user ana@example.org Ana Martin");
                // After signing in the app is on the account screen, so the test goes back to the
                // map and reopens the info window before following.
                phone.Do("nav navigation_mapfragment");
                phone.Do(Info(phone));
                phone.Do("menu follow_action");
                Assert.True(Follows("j11-user"));
            }

            // Start() with no device name reuses the folder OnTheMap used. This restarted app
            // therefore still holds the sign-in and the follow made above.
            using (var phone = Start())
            {
                Assert.Contains("labelFollowedBy TextView \"Vous suivez ce signalement.\"", phone.Do(Info(phone)));
                // A second tap on the same menu action unfollows. Both the label and the cloud's
                // follower list must show that.
                Assert.Contains("labelFollowedBy TextView \"Personne ne suit ce signalement.\"", phone.Do("menu follow_action"));
                Assert.False(Follows("j11-user"));
            }
        }

        [Fact]
        public void J13_J14_TheAccountsReportsAreListedUnderTheirGroupsHeading()
        {
            var state = _cloud.App.State();
            lock (state.Sync)
            {
                // The two dates place BRV-1001 under the "Il y a quelques minutes" heading and
                // BRV-1002 under "Hier". Reports not touched here fall under "Plus ancien".
                state.Tenant("brive").Report("BRV-1001").updated_datetime = DateTime.UtcNow;
                state.Tenant("brive").Report("BRV-1002").updated_datetime = DateTime.UtcNow.AddDays(-1);
            }

            // The regex takes each heading or address text up to its first comma. For example, "12
            // Avenue de Paris, 19100 ..." becomes "12 Avenue de Paris", so the expected arrays can
            // list plain street addresses.
            string[] Rows(string screen) => Regex.Matches(screen, "\\s(?:textView|textViewAddress) TextView \"([^,\"]*)").Select(m => m.Groups[1].Value).ToArray();
            using (var phone = SignedIn("google", "demo-user-1"))
            {
                Assert.Equal(new[] { "Il y a quelques minutes", "12 Avenue de Paris", "Plus ancien", "17 Boulevard Anatole France" }, Rows(phone.Do("nav navigation_requestfragment")));
                // Tab 1 is the followed-reports list. It shows the report dated yesterday, whereas
                // tab 0 shows the one dated a few minutes ago.
                Assert.Equal(new[] { "Hier", "5 Rue Toulzac", "Plus ancien", "17 Boulevard Anatole France" }, Rows(phone.Do("tap tabs/1")));
            }
        }

        [Fact]
        public void J15_J16_SignInShowsTheProfileWithItsPhoto_KeptAcrossARestart()
        {
            foreach (var provider in new[] { "google", "twitter" })
            {
                // The third argument names the device folder after the provider. Google's stored
                // session therefore never reaches Twitter's run, and Start(provider) below reopens
                // the matching device.
                using (var phone = SignedIn(provider, provider + "-user", provider))
                {
                    AssertProfile(phone, phone.Screen());
                }

                using (var phone = Start(provider))
                {
                    // After a restart the profile is checked on the profile tab, which must show
                    // the same details as right after sign-in.
                    AssertProfile(phone, phone.Do("nav navigation_userinformationsfragment"));
                }
            }

            void AssertProfile(Phone phone, string screen)
            {
                Assert.Contains("messageMainTextView TextView \"Ana Martin\"", screen);
                // The "(disabled)" suffix shows the e-mail field is locked while an account is
                // signed in. J19 checks that logout removes it.
                Assert.Contains("text_content EditText \"ana@example.org\" (disabled)", screen);
                Assert.Contains("disconnectFromMediaButton Button \"Se déconnecter\"", screen);
                Assert.DoesNotContain("snackbar", screen);
                // The profile photo must have been loaded into the ImageView as a bitmap 96 pixels
                // wide.
                Assert.Equal(96, ((Bitmap)((ImageView)phone.Find("profileImage")).Image).Width);
            }
        }

        [Fact]
        public void J19_LogoutUnlocksTheForm_ForgetsTheAccount_AndTheListsAskToSignIn()
        {
            using (var phone = SignedIn("google", "j19-user"))
            {
                phone.Do("tap disconnectFromMediaButton");
                // Logout only takes effect once the confirmation dialog's positive button is
                // pressed.
                var screen = phone.Do("dialog positive");
                // The e-mail line ending right after the quote, with no "(disabled)", means the
                // field is editable again after logout.
                Assert.Contains("text_content EditText \"ana@example.org\"\n", screen);
                Assert.Contains("googleLoginButton ImageButton", screen);
            }

            // A restart checks that logout was stored: the login button and the sign-in prompts on
            // both list tabs come back.
            using (var phone = Start())
            {
                Assert.Contains("googleLoginButton ImageButton", phone.Do("nav navigation_userinformationsfragment"));
                var mine = phone.Do("nav navigation_requestfragment");
                Assert.Contains("textViewUserNotConnected TextView \"Connectez-vous pour retrouver vos signalements en ligne.\"", mine);
                var followed = phone.Do("tap tabs/1");
                Assert.Contains("user_not_connected TextView \"Connectez-vous pour voir les signalements que vous suivez.\"", followed);
                // The empty lists can still be pulled to reload.
                Assert.Contains("my_requests_swipe_refresh SwipeRefreshLayout\n", mine);
                Assert.Contains("myrequests_swiperefreshlayout SwipeRefreshLayout\n", followed);
            }
        }
    }
}
