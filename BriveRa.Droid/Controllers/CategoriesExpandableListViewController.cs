/*
 * Drives a popup that lists service categories in an expandable list and reports which service the
 * user picks. The constructor wires the list, its adapter and the close button inside the given
 * container, and resolves a georeport manager from the activity's tenant id. ShowPopup and
 * HidePopup toggle the container's visibility and raise PopupOpened and PopupClosed. A child click
 * reloads the categories from the manager, then either offers login through a snackbar or closes
 * the popup and raises ServiceSelected with the group and child positions.
 */
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using BriveRa.Droid.Fragments;
using BriveRa.Droid.Managers;
using BriveRa.Managers;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Snackbar;
using System;
using System.Collections.Generic;

namespace BriveRa.Droid.Controllers
{
    public class ServiceSelectedEventArgs : EventArgs
    {
        public readonly int CategoryIndex;
        public readonly int ServiceIndex;

        public ServiceSelectedEventArgs(int categoryIndex, int serviceIndex)
        {
            CategoryIndex = categoryIndex;
            ServiceIndex = serviceIndex;
        }
    }

    public class CategoriesExpandableListViewController
    {
        private readonly ExpandableListView _listview;
        private readonly CategoriesExpandableListViewAdapter _adapter;
        private readonly ViewGroup _popupCategories;
        private readonly GeoreportManager _georeportManager;
        private readonly View _baseMenu;
        private readonly AndroidX.Fragment.App.FragmentActivity _activity;
        /// <summary>
        /// Group position of the last expanded group, or null before any expansion; CollapseAll
        /// does not clear it.
        /// </summary>
        private int? _openGroupIndex;

        public event EventHandler<ServiceSelectedEventArgs> ServiceSelected;
        public event EventHandler PopupOpened;
        public event EventHandler PopupClosed;

        /// <summary>
        /// HidePopup sets Invisible rather than Gone, so the container keeps its layout space; only
        /// Visible counts as shown.
        /// </summary>
        public bool IsPopupShown => _popupCategories.Visibility == ViewStates.Visible;

        public CategoriesExpandableListViewController(Android.Content.Context context, ViewGroup container, AndroidX.Fragment.App.FragmentActivity activity)
        {
            _popupCategories = container;
            _listview = container.FindViewById<ExpandableListView>(Resource.Id.listview_service_categories);
            _listview.Divider = null;
            _listview.SetFooterDividersEnabled(false);
            _listview.SetHeaderDividersEnabled(false);
            _adapter = new CategoriesExpandableListViewAdapter(context);
            _listview.SetAdapter(_adapter);
            _listview.SetGroupIndicator(null);
            _listview.Clickable = true;
            _listview.GroupExpand += OnGroupExpanded;
            _listview.ChildClick += OnServiceSelected;

            var closeButton = container.FindViewById<ImageButton>(Resource.Id.close_imgButton);
            closeButton.Click += OnCloseButtonTouched;

            _activity = activity;
            this._baseMenu = _activity.FindViewById(Resource.Id.navigation_bar);
            // The tenant id picks which georeport manager supplies the categories looked up when a
            // service is clicked.
            var tenantId = TenantHelper.GetTenantId(_activity);
            _georeportManager = GeoreportManagerFactory.GetTenantGeoreportManager(tenantId);
        }

        public void ShowPopup()
        {
            CollapseAll();
            _popupCategories.Visibility = ViewStates.Visible;
            PopupOpened?.Invoke(this, new EventArgs());
        }

        public void HidePopup()
        {
            _popupCategories.Visibility = ViewStates.Invisible;
            PopupClosed?.Invoke(this, new EventArgs());
        }

        public void ReloadCategories(IList<BriveRa.Models.Open311Category> categories)
        {
            _adapter.SetCategories(categories);
        }

        private async void OnServiceSelected(object sender, ExpandableListView.ChildClickEventArgs e)
        {
            // Stays empty when no profile provider is set, which counts as not logged in for the
            // account check below.
            var account = String.Empty;

            var profile = MainApplication.Current.AccountManager.CurrentAccountProfileProvider;
            if (profile != null)
            {
                account = profile.GetAccountProfile().Id;
            }

            // ConfigureAwait(false) lets the continuation run off the UI thread, which is why the
            // view work further down is posted with RunOnUiThread.
            var currentLocale = await _georeportManager.GetCurrentCompatibleLocaleAsync().ConfigureAwait(false);

            // The click positions index into the list fetched here, so it must be in the same
            // order as the list the adapter displays; e.g. GroupPosition 2 and ChildPosition 0
            // pick the first service of the third category.
            var category = (await _georeportManager.GetCategoriesAsync(currentLocale).ConfigureAwait(false))[e.GroupPosition];

            var serviceSelected = category.Services[e.ChildPosition];

            _activity.RunOnUiThread(() =>
            {
                // A service flagged RequiresAccount is blocked only when account is empty;
                // otherwise the popup closes and ServiceSelected fires.
                if (serviceSelected.Options.HasFlag(BriveRa.Models.Open311ServiceOption.RequiresAccount) && string.IsNullOrEmpty(account))
                {
                    //Show SnackBar and proposés de se connecter
                    Snackbar snackbar = Snackbar.Make(this._baseMenu, Resource.String.require_account, Snackbar.LengthLong);

                    snackbar.SetAction(Resource.String.login, v =>
                    {
                        // The login action swaps the user information fragment into the frame
                        // container and selects the matching bottom navigation item so the bar
                        // matches the new screen.
                        _activity.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.frame_container, new UserInformationFragment()).Commit();

                        var bottomNavigation = (BottomNavigationView)_activity.FindViewById(Resource.Id.navigation_bar);
                        bottomNavigation.SelectedItemId = Resource.Id.navigation_userinformationsfragment;
                    }
                    );

                    snackbar.Show();
                }
                else
                {
                    HidePopup();
                    if (ServiceSelected != null)
                    {
                        var serviceSelectedArgs = new ServiceSelectedEventArgs(e.GroupPosition, e.ChildPosition);
                        ServiceSelected.Invoke(this, serviceSelectedArgs);
                    }
                }
            });
        }

        private void OnCloseButtonTouched(object sender, EventArgs e)
        {
            HidePopup();
            PopupClosed?.Invoke(this, e);
        }

        public void CollapseAll()
        {
            int groupCount = _adapter.GroupCount;
            for (var i = 0; i < groupCount; i++)
            {
                _listview.CollapseGroup(i);
            }
        }

        public void OnGroupExpanded(object sender, ExpandableListView.GroupExpandEventArgs e)
        {
            if (_openGroupIndex == e.GroupPosition)
                return;

            // Example: with group 1 recorded, expanding group 4 collapses group 1 and records 4,
            // so this handler keeps at most one group open.
            var listView = sender as ExpandableListView;
            if (_openGroupIndex.HasValue)
                listView.CollapseGroup(_openGroupIndex.Value);

            _openGroupIndex = e.GroupPosition;
        }
    }
}
