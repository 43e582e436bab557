/*
 * Loads the current account's service requests into a pull-to-refresh list, or those stored on the
 * device when signed out or when synchronisation fails. UpdateRequests runs once when the host
 * activity is created and again on each swipe. Each run synchronises the local repository, merges
 * in the requests the server reports for the account, then rebuilds the list on the UI thread. The
 * shared _requests list is replaced by each load and extended in place by MergeOnlineRequests.
 * Tapping a row opens the details activity, and the sign-in button swaps in the user information
 * fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using BriveRa.Data.Repository;
using BriveRa.Droid.Activities;
using BriveRa.Droid.Adapters;
using BriveRa.Droid.Managers;
using BriveRa.Managers;
using Newtonsoft.Json;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using BriveRa.Authentication.Common;
using BriveRa.Models.Orm;
using AndroidX.SwipeRefreshLayout.Widget;
using OperationCanceledException = System.OperationCanceledException;
using ProgressDialog = Android.App.ProgressDialog;
using Exception = System.Exception;
using Google.Android.Material.Snackbar;
using Google.Android.Material.BottomNavigation;

namespace BriveRa.Droid.Fragments
{
    public class MyRequestsFragment : Fragment
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        private View _root;
        private SwipeRefreshLayout _refreshLayout;
        private RecyclerView _recycleView;
        private TextView _textViewEmpty;
        /// <summary>
        /// List bound to the adapter; reassigned by each load and appended to by
        /// MergeOnlineRequests, so the merge depends on the repository returning a list that
        /// accepts Add.
        /// </summary>
        private IList<GeoreportRequest> _requests;
        private IAccountProfileProvider _accountProfile;
        private GeoreportManager _georeportManager;
        private string _tenant;
        private string _accountId;
        private Button _connect;
        private TextView _userNotConnected;
        private RequestRepository _requestRepository;
        /// <summary>
        /// Bottom navigation bar of the host activity, used as the Snackbar anchor and handed to
        /// the foreground receiver registration; it is looked up in OnCreate so it exists before
        /// any load can report an error.
        /// </summary>
        private View _baseMenu;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The tenant read from the activity selects the tenant-specific georeport manager that
            // MergeOnlineRequests queries.
            _tenant = TenantHelper.GetTenantId(Activity);
            _georeportManager = GeoreportManagerFactory.GetTenantGeoreportManager(_tenant);
            _requestRepository = MainApplication.Current.RequestRepository;
            _baseMenu = Activity.FindViewById(Resource.Id.navigation_bar);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _root = inflater.Inflate(Resource.Layout.fragment_my_requests, container, false);
            _refreshLayout = _root.FindViewById<SwipeRefreshLayout>(Resource.Id.my_requests_swipe_refresh);
            _refreshLayout.SetColorSchemeResources(Resource.Color.primaryColor);
            _refreshLayout.Refresh += SwipeRefreshLayout_Refresh;
            _recycleView = _root.FindViewById<RecyclerView>(Resource.Id.my_requests_recycle_view);
            _recycleView.HasFixedSize = true;
            _textViewEmpty = _root.FindViewById<TextView>(Resource.Id.my_requests_text_empty);

            _userNotConnected = _root.FindViewById<TextView>(Resource.Id.textViewUserNotConnected);
            _userNotConnected.Text = GetString(Resource.String.action_required_sign_in);
            _connect = _root.FindViewById<Button>(Resource.Id.buttonFlaotingConnect);
            _connect.Click += OnConnectButtonClicked;
            // Shown only by UpdateRequests when no account profile exists; nothing in this class
            // hides it again afterwards.
            _connect.Visibility = ViewStates.Gone;
            return _root;
        }

        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Initial load; because this callback is async void, it returns to Android before the
            // load finishes.
            await UpdateRequests();
        }

        private async Task UpdateRequests()
        {
            //Bool indiquant qui'il faut uniquement récupérer les demandes locales ou non.
            bool getOnlyLocalRequests = false;

            // The spinner stays on for the whole load, including the fallback read.
            _refreshLayout.Refreshing = true;

            // The account id is read before the synchronisation, so every load, the first included,
            // synchronises with the signed-in account.
            try
            {
                //Récupère le profile de l'utilisateur si connecté.
                _accountProfile = MainApplication.Current.AccountManager.CurrentAccountProfileProvider;
                // When signed out this is null, so the synchronisation is called with a null
                // account id and no merge follows.
                _accountId = _accountProfile?.GetAccountProfile().Id;

                //Synchronise les demandes du device avec celles en ligne.
                _requests = await GeoreportRequestManager.SynchronizeLocalsWithRemotes(_requestRepository, _accountId);

                if (_accountProfile != null)
                {

                    //Ajoute les demandes en ligne aux demandes locales..
                    await MergeOnlineRequests(_accountId);
                }
                else
                {
                    _userNotConnected.Visibility = ViewStates.Visible;
                    _connect.Visibility = ViewStates.Visible;
                }
            }
            catch (Exception e)
            {
                //Peut arriver si la synchro est échouée. On tentera de prendre les demandes locales.
                getOnlyLocalRequests = true;
                Log.Error(e, "Erreur lors de la synchronisation des des demandes en ligne et des demandes  locales.");
                Snackbar.Make(_baseMenu, Resource.String.error_conection_lost, Snackbar.LengthLong).Show();
            }

            // If this read also fails, _requests keeps the list it last held: the synchronised
            // list, the previous load's list, or null on the first load.
            if (getOnlyLocalRequests)
            {
                try
                {
                    _requests = await MainApplication.Current.RequestRepository.FindAll();
                }
                catch (Exception e)
                {
                    Log.Error(e, "Erreur lors de la requete des demandes locales.");
                    Snackbar.Make(_baseMenu, Resource.String.request_load_failure, Snackbar.LengthLong).Show();
                }
            }

            // Activity is null once the fragment is detached, and then the view update is skipped
            // entirely.
            Activity?.RunOnUiThread(() =>
            {
                // A null list and an empty list are treated the same; pull-to-refresh stays on, so
                // the view can reload, and a later non-empty load shows the list again.
                if (_requests == null || _requests?.Count == 0)
                {
                    _recycleView.Visibility = ViewStates.Gone;
                    _textViewEmpty.Visibility = ViewStates.Visible;
                    _textViewEmpty.Text = GetString(Resource.String.my_requests_empty_message);
                }
                else
                {
                    _recycleView.Visibility = ViewStates.Visible;
                    _textViewEmpty.Visibility = ViewStates.Gone;
                    // A new layout manager and adapter are built on every load, so each refresh
                    // rebinds the whole list rather than notifying an existing adapter.
                    var layoutManager = new LinearLayoutManager(Context);
                    _recycleView.SetLayoutManager(layoutManager);

                    // Create an adapter for the RecyclerView, and pass it the
                    // data set (_requests) to manage
                    var adapter = new MyRequestsRecycleViewAdapter(Context);
                    adapter.SetRequests(_requests);
                    // The click handler is attached to each new adapter, so rows always open the
                    // details of the list currently bound.
                    adapter.RequestClicked += OnRequestClicked;
                    _recycleView.SetAdapter(adapter);
                }
            });
            _refreshLayout.Refreshing = false;
        }

        /// <summary>
        /// Ajoute les demandes en lignes aux demandes locales.
        /// </summary>
        private async Task MergeOnlineRequests(string accountId)
        {
            // From the list we get from the server, we check if we already
            // have them in the list. If not, we add them to it.
            var onlineRequests =
                (await _georeportManager.GetRequestsCreatedByAsync(accountId).ConfigureAwait(false))
                .ToList();
            // Matching is by ServiceRequestId only: with local ids {A, B} and online ids {B, C},
            // only C is appended, giving {A, B, C}. A repeated online id is appended once, because
            // the second lookup finds the first. Any exception here propagates to UpdateRequests,
            // which then falls back to the local requests.
            foreach (var request in onlineRequests)
            {
                var req = _requests.FirstOrDefault(res =>
                    res.ServiceRequestId == request.ServiceRequestId);
                if (req == null)
                {
                    _requests.Add(request);
                }
            }
        }

        private void OnConnectButtonClicked(object sender, EventArgs e)
        {
            // Replaces the content of the activity's main frame, not this fragment's tab panel.
            Activity.SupportFragmentManager
                .BeginTransaction()
                .Replace(
                    Resource.Id.frame_container,
                    new UserInformationFragment()
                   )
                .Commit();

            var bottomNavigation =
                (BottomNavigationView)Activity
                    .FindViewById(Resource.Id.navigation_bar);

            // Selecting the matching bottom-navigation item keeps the bar in step with the
            // fragment just shown.
            bottomNavigation.SelectedItemId =
                Resource.Id.navigation_userinformationsfragment;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Registered on resume and unregistered on pause, so the receiver is active only while
            // this fragment is in the foreground.
            MainApplication.Current.RegisterForegroundBroadcastReceiver(Activity, _baseMenu);
        }

        public override void OnPause()
        {
            base.OnPause();

            if (_refreshLayout != null)
            {
                // Stops the spinner and its animation while the fragment is not in the foreground.
                _refreshLayout.Refreshing = false;
                _refreshLayout.ClearAnimation();
            }

            MainApplication.Current.UnregisterForegroundBroadcastReceiver();
        }

        private void OnRequestClicked(object sender, RequestClickEventArgs e)
        {
            GeoreportRequest request = e.Request;

            var intent = new Intent(Context,
                    typeof(RequestDetailsActivity));
            intent.PutExtra(RequestDetailsActivity.BundleKeyRequestId,
                request.ServiceRequestId);

            // Local requests pass only their id. Remote ones also carry a false local flag and the
            // whole request serialised as JSON.
            if (!request.IsLocal)
            {
                intent.PutExtra(RequestDetailsActivity.BundleKeyIsRequestLocal, false);

                var serializedRequest = JsonConvert
                    .SerializeObject(request);
                intent.PutExtra(RequestDetailsActivity.BundleKeyRequest,
                    serializedRequest);
            }

            StartActivity(intent);
        }

        private async void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            await UpdateRequests();
            // UpdateRequests already clears the spinner; this clears it again after the awaited
            // load completes.
            _refreshLayout.Refreshing = false;
        }
    }
}
