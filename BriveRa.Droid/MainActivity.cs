/*
 * Entry activity of the app, also opened by view links that use the app's URL scheme. OnCreate
 * first compares the terms-of-service version stored in shared preferences with the one in the
 * loaded configuration. If the stored one is older, it hands off to AcceptTosActivity, passing on
 * any link data, and finishes. Otherwise it builds the toolbar and bottom navigation, shows the
 * map, and opens request details when the launch intent carries a request id or a link. Tabs swap
 * the fragment tagged "currentFragment", which OnActivityResult looks up to pass location-settings
 * results to the map, and back presses go to BackButtonPressed subscribers when there are any.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using BriveRa.Droid.Activities;
using BriveRa.Droid.Fragments;
using BriveRa.Droid.Fragments.MapFragment;
using BriveRa.Droid.Managers;
using BriveRa.Droid.Models;
using BriveRa.Droid.Utils;
using BriveRa.Managers;
using BriveRa.Models;
using Google.Android.Material.BottomNavigation;
using Newtonsoft.Json;
using Xamarin.Essentials;
using static Android.App.ActionBar;
using Platform = Xamarin.Essentials.Platform;
using Result = Android.App.Result;
using Log = Android.Util.Log;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace BriveRa.Droid
{
    /// <summary>
    /// Main activity.
    /// </summary>
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, Icon = "@drawable/application_icon", DataScheme = "@string/url_scheme")]
    [Activity(
        Label = "@string/app_name",
        Icon = "@drawable/application_icon",
        Theme = "@style/SplashTheme",
        NoHistory = false,
        Exported = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.AdjustPan | SoftInput.StateAlwaysHidden
    )]
    public class MainActivity : AppCompatActivity, IBackButtonWatchable
    {
        private static readonly string Tag = "MainActivity";

        // While any handler is attached, OnBackPressed raises this event instead of the default
        // back behaviour, so subscribers must detach once they no longer want to intercept back
        // presses.
        public event System.EventHandler BackButtonPressed;

        /// <summary>
        /// Handle creation of this Activity.
        /// </summary>
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            // Gives Xamarin.Essentials the current activity before any of its APIs are used.
            Platform.Init(this, bundle);

            // Suppression du splashscreen
            SetTheme(Resource.Style.PostSplashTheme);

            //Check if ToS have been accepted
            string tosPreferenceName = Resources.GetString(Resource.String.tos_preference_name);
            ISharedPreferences preferences = GetSharedPreferences(tosPreferenceName, FileCreationMode.Private);
            string acceptedVersionKey = Resources.GetString(Resource.String.tos_preference_acceptedVersion);
            // A missing preference reads as 0, so on a first launch the terms screen is shown
            // whenever the configured version is above 0.
            int tosAcceptedVersion = preferences.GetInt(acceptedVersionKey, 0);
            int tosCurrentVersion = Configuration.ConfigManager.Instance.Config.TermsOfServiceVersion;

            if (tosAcceptedVersion < tosCurrentVersion)
            {
                Intent acceptTosActivityIntent = new Intent(this, typeof(AcceptTosActivity));
                // When the activity is reopened from recent apps its original intent comes back,
                // so link data is forwarded only on a fresh launch and an old link is not
                // replayed.
                if (!Intent.Flags.HasFlag(ActivityFlags.LaunchedFromHistory))
                {
                    acceptTosActivityIntent.SetData(this.Intent.Data);
                }
                // NewTask with ClearTask clears this task, so back from the terms screen cannot
                // return to this activity; Finish ends this instance as well.
                acceptTosActivityIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                StartActivity(acceptTosActivityIntent);
                Finish();
            }
            else
            {
                // Set the view from the assets.
                SetContentView(Resource.Layout.Main);

                var toolbar = (AndroidX.AppCompat.Widget.Toolbar) FindViewById(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);

                // Bottom navigation creation 
                var bottomView = (BottomNavigationView)FindViewById(Resource.Id.navigation_bar);
                bottomView.LabelVisibilityMode = Google.Android.Material.BottomNavigation.LabelVisibilityMode.LabelVisibilityLabeled;
                bottomView.NavigationItemSelected += BottomNavigation_NavigationItemSelected;

                Log.Info(Tag, "Placement du Fragment MapFragment");
                // Every fragment placed through SetCurrentFragment gets the tag that
                // OnActivityResult searches for.
                SetCurrentFragment(new MapFragment());

                if (!Intent.Flags.HasFlag(ActivityFlags.LaunchedFromHistory))
                {
                    var requestId = Intent.GetStringExtra(RequestDetailsActivity.BundleKeyRequestId);
                    var isRequestLocal = Intent.GetBooleanExtra(RequestDetailsActivity.BundleKeyIsRequestLocal, false);
                    // The id extra and the link are checked separately, so an intent that carries
                    // both starts two detail screens.
                    if (requestId != null)
                    {
                        ShowIncomingRequestDetails(requestId, isRequestLocal);
                    }

                    if (Intent.Data?.EncodedAuthority != null)
                    {
                        Log.Info(Tag, "On lance cette Activity depuis un lien externe => affichage du détail d'une demande");
                        ShowIncomingRequestDetails(Intent.Data.EncodedAuthority, isRequestLocal);
                    }
                }
            }
        }

        public override void OnBackPressed()
        {
            if (this.BackButtonPressed != null)
            {
                this.BackButtonPressed(this, new System.EventArgs());
                return;
            }
            base.OnBackPressed();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only the location-settings request is forwarded, and only when the map is the
            // current fragment; any other code goes no further than the base call.
            if (requestCode == Constants.LocationSettingsIntentRequestCode)
            {
                var currentFragment = this.SupportFragmentManager.FindFragmentByTag("currentFragment");
                if (currentFragment is MapFragment)
                {
                    var mapFragment = currentFragment as MapFragment;
                    // The result enum is cast to its integer code, which the map fragment's
                    // OnActivityResult takes.
                    mapFragment.OnActivityResult(requestCode, (int)resultCode, data);
                }
            }
        }

        /// <summary>
        /// Place le fragment courant dans le conteneur dédié
        /// à l'aide de FragmentManager/FragmentTransaction.
        /// </summary>
        private void SetCurrentFragment(Fragment fragment)
        {
            // Replace drops the fragment that was in frame_container, so each tab switch builds
            // its fragment anew.
            SupportFragmentManager
                .BeginTransaction()
                .Replace(Resource.Id.frame_container, fragment, "currentFragment")
                .Commit();
        }

        /// <summary>
        /// Handles menu item selection : it will replace the current fragment
        /// by the selected one.
        /// </summary>
        void BottomNavigation_NavigationItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs e)
        {
            IMenuItem item = e.Item;
            // Reselecting the tab that is already shown does nothing, which keeps that fragment
            // and its state.
            if (item.IsChecked)
            {
                return;
            }

            Fragment selectedFragment = null;
            // An item id matching no case leaves selectedFragment null: the title still changes
            // and the keyboard is still hidden, but the shown fragment stays.
            switch (item.ItemId)
            {
                case Resource.Id.navigation_mapfragment:
                    selectedFragment = new MapFragment();
                    break;
                case Resource.Id.navigation_requestfragment:
                    selectedFragment = new RequestsTabsFragment();
                    break;
                case Resource.Id.navigation_userinformationsfragment:
                    selectedFragment = new UserInformationFragment();
                    break;
                case Resource.Id.navigation_infosfragment:
                    selectedFragment = new InfoFragment();
                    break;
            }

            // Changement du titre de l'appli
            Title = item.TitleFormatted.ToString();


            // Hides a keyboard left open by the previous screen, using whichever view currently
            // has focus.
            Tools.HideKeyboard(this.CurrentFocus);
            if (selectedFragment != null)
            {
                SetCurrentFragment(selectedFragment);
            }
        }

        // Being async void, it lets OnCreate carry on at once, and its caller cannot observe
        // failures, which is why the fetch below catches its own exceptions.
        async void ShowIncomingRequestDetails(string requestId, bool isRequestLocal)
        {
            var requestDetailsIntent = new Intent(this, typeof(RequestDetailsActivity));
            requestDetailsIntent.PutExtra(RequestDetailsActivity.BundleKeyIsRequestLocal, isRequestLocal);

            // A local request is passed by id alone for RequestDetailsActivity to load, while a
            // remote one is fetched from the tenant's georeport manager and passed whole.
            if (isRequestLocal)
            {
                requestDetailsIntent.PutExtra(RequestDetailsActivity.BundleKeyRequestId, requestId);
            }
            else
            {
                var tenantId = TenantHelper.GetTenantId(this);
                var georeportManager = GeoreportManagerFactory.GetTenantGeoreportManager(tenantId);
                // Awaited, so the UI thread does not block; a failure or an unknown id opens
                // nothing.
                BriveRa.Models.Orm.GeoreportRequest request = null;
                try
                {
                    request = await georeportManager.GetRequestAsync(requestId);
                }
                catch (System.Exception e)
                {
                    Log.Error(Tag, e.Message);
                }
                if (request == null)
                    return;
                // Sent as a JSON string because the intent extra carries text, not the object.
                var serializedRequest = JsonConvert.SerializeObject(request);

                requestDetailsIntent.PutExtra(RequestDetailsActivity.BundleKeyRequest, serializedRequest);
            }

            StartActivity(requestDetailsIntent);
        }
    }
}
