/*
 * Shows the requests the signed-in account follows in a pull-to-refresh list, or a prompt to
 * connect when no account profile is available. OnCreate resolves the tenant and its georeport
 * manager, and OnCreateView wires the views. UpdateRequests runs from OnActivityCreated and on
 * each swipe: it fetches the list and rebuilds the adapter on the UI thread. Tapping a request
 * opens the details activity with the request passed as JSON, and the connect button switches to
 * the user information screen. The foreground broadcast receiver is registered only while the
 * fragment is resumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.Fragment.App;
using AndroidX.SwipeRefreshLayout.Widget;
using BriveRa.Authentication.Common;
using BriveRa.Droid.Adapters;
using BriveRa.Droid.Activities;
using BriveRa.Droid.Managers;
using BriveRa.Managers;
using BriveRa.Models.Orm;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Snackbar;
using LinearLayoutManager = AndroidX.RecyclerView.Widget.LinearLayoutManager;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;
using NLog;
using Newtonsoft.Json;

namespace BriveRa.Droid.Fragments
{

	public class FollowedRequestsFragment : AndroidX.Fragment.App.Fragment
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		private View _root;
		private SwipeRefreshLayout _refreshLayout;
		private RecyclerView _recycleView;
		private TextView _textViewEmpty;
		/// <summary>
		/// Holds the last list fetched. When a later fetch fails or no account provider is found,
		/// it is left as it was, so the UI shows the previous result.
		/// </summary>
		private IList<GeoreportRequest> _requests;
		private GeoreportManager _georeportManager;
		private string _tenant;
		private IAccountProfileProvider _accountProvider;
		private string _accountId;
		private Button _connect;
		private TextView _userNotConnected;
		private View _baseMenu;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// La mise en place du gestionnaire est rapide donc pas de problème à le faire sur le UI thread
			_tenant = TenantHelper.GetTenantId(Activity);
			// The manager is chosen per tenant, so the tenant id from TenantHelper must be
			// resolved first.
			_georeportManager = GeoreportManagerFactory.GetTenantGeoreportManager(_tenant);

			// This is the activity's container, not a view of this fragment; it anchors the error
			// Snackbar and is handed to the broadcast receiver registration.
			_baseMenu = Activity.FindViewById(Resource.Id.frame_container);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			_root = inflater.Inflate(Resource.Layout.fragment_followed_requests, container, attachToRoot: false);

			_refreshLayout = _root.FindViewById<SwipeRefreshLayout>(Resource.Id.myrequests_swiperefreshlayout);
			_refreshLayout.SetColorSchemeResources(Resource.Color.refresh_progress_2);
			// Each pull runs SwipeRefreshLayout_Refresh, which reloads through UpdateRequests.
			_refreshLayout.Refresh += SwipeRefreshLayout_Refresh;

			_recycleView = _root.FindViewById<RecyclerView>(Resource.Id.myrequests_recyclerview);
			_recycleView.HasFixedSize = true;
			_textViewEmpty = _root.FindViewById<TextView>(Resource.Id.myrequests_textview_empty);

			_userNotConnected = _root.FindViewById<TextView>(Resource.Id.user_not_connected);
			_userNotConnected.Text = GetString(Resource.String.user_not_connected);
			_connect = _root.FindViewById<Button>(Resource.Id.button_connection);
			_connect.Click += OnConnectButtonClicked;
			// The button stays hidden until UpdateRequests finds no account provider.
			_connect.Visibility = ViewStates.Gone;

			return _root;
		}

		public override async void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			// This lifecycle override is async void, so the base call completes first and the
			// fetch then runs without the framework waiting on it.
			await UpdateRequests();
		}

		private async Task UpdateRequests()
		{
			// The spinner is turned on before the fetch and turned off in the UI-thread block at
			// the end, which runs after both success and failure.
			_refreshLayout.Refreshing = true;
			try
			{
				// The provider is read again on every update, so a login made between refreshes is
				// picked up by the next pull.
				_accountProvider = MainApplication.Current.AccountManager.CurrentAccountProfileProvider;
				if (_accountProvider != null)
				{
					_accountId = _accountProvider.GetAccountProfile().Id;
					// Because of ConfigureAwait(false), the rest of this method may resume off the
					// UI thread, which is why the list update below goes through RunOnUiThread.
					IEnumerable<GeoreportRequest> result = await _georeportManager.GetFollowedRequestsAsync(_accountId).ConfigureAwait(false);
					_requests = result.ToList();
				}
				else 
				{
					_userNotConnected.Visibility = ViewStates.Visible;
					_connect.Visibility = ViewStates.Visible;
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Erreur lors de la requete des des demandes suivies.");
				Activity?.RunOnUiThread(() => Snackbar.Make(_baseMenu, Resource.String.download_error, BaseTransientBottomBar.LengthLong).Show());
			}
			// Activity is null once the fragment is detached; the list is then left untouched.
			Activity?.RunOnUiThread(() =>
				{
					// An empty or null list shows the empty view; swipe refresh stays on, so the
					// user can pull again, and a later non-empty load shows the list again.
					if (_requests == null || _requests.Count == 0)
					{
						_recycleView.Visibility = ViewStates.Gone;
						_textViewEmpty.Visibility = ViewStates.Visible;
						_textViewEmpty.Text = GetString(Resource.String.emptyview_followed_request);
					}
					else
					{
						_recycleView.Visibility = ViewStates.Visible;
						_textViewEmpty.Visibility = ViewStates.Gone;
						// Every successful non-empty load builds a new layout manager and adapter,
						// replacing the previous ones along with their click subscription.
						LinearLayoutManager layoutManager = new LinearLayoutManager(this.Context);
						_recycleView.SetLayoutManager(layoutManager);
						var adapter = new MyRequestsRecycleViewAdapter(base.Context);
						adapter.SetRequests(_requests);
						adapter.RequestClicked += OnRequestClicked;
						_recycleView.SetAdapter(adapter);
					}
					_refreshLayout.Refreshing = false;
				});
		}

		private void OnConnectButtonClicked(object sender, EventArgs e)
		{
			// Replaces whatever fragment occupies frame_container, then selects the matching
			// bottom-navigation item so the bar agrees with the screen shown.
			Activity.SupportFragmentManager.BeginTransaction()
			.Replace(Resource.Id.frame_container, new UserInformationFragment())
			.Commit();
			Activity.FindViewById<BottomNavigationView>(Resource.Id.navigation_bar).SelectedItemId = Resource.Id.navigation_userinformationsfragment;
		}

		public override void OnResume()
		{
			base.OnResume();
			// Enregistrement pour message inter-fragment.
			MainApplication.Current.RegisterForegroundBroadcastReceiver(Activity, _baseMenu);
		}

		public override void OnPause()
		{
			base.OnPause();
			if (_refreshLayout != null)
			{
				_refreshLayout.Refreshing = false;
				_refreshLayout.ClearAnimation(); // on se défile précipitamment...
			}
			// Pairs with the registration made in OnResume.
			MainApplication.Current.UnregisterForegroundBroadcastReceiver();
		}
		
		private void OnRequestClicked(object sender, RequestClickEventArgs e)
		{
			GeoreportRequest request = e.Request;
			Intent intentDetail = new Intent(Context, typeof(RequestDetailsActivity));
			intentDetail.PutExtra(RequestDetailsActivity.BundleKeyRequestId, request.ServiceRequestId);
			// The whole request travels as JSON alongside its id, and the local flag set to false
			// marks it as a request from the server.
			string requestJson = JsonConvert.SerializeObject(request);
			intentDetail.PutExtra(RequestDetailsActivity.BundleKeyRequest, requestJson);
			intentDetail.PutExtra(RequestDetailsActivity.BundleKeyIsRequestLocal, false);
			StartActivity(intentDetail);
		}

		private async void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
		{
			await UpdateRequests();
			((MyRequestsRecycleViewAdapter)_recycleView.GetAdapter()).SetRequests(_requests);
			_refreshLayout.Refreshing = false;
		}
	}
}
