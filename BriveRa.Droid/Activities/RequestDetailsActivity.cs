/*
 * Shows the details of one georeport request and lets a signed-in user follow or unfollow it.
 * OnCreate loads the request in one of two ways. A local request is fetched from the device
 * repository by id, and a remote one is deserialized from JSON passed in the intent. It then fills
 * the labels, the photo grid and the map image. The follow count and the followed flag are kept in
 * fields, and the menu icon and the "followed by" label are redrawn from them. FollowRequestAsync
 * flips that state before calling the tenant's georeport manager and flips it back if the call
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Icu.Text;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Snackbar;
using BriveRa.Models.Geo;
using BriveRa.Data.Repository;
using BriveRa.Droid.Managers;
using BriveRa.Droid.Utils;
using BriveRa.Managers;
using BriveRa.Models.Orm;
using Newtonsoft.Json;
using Uri = Android.Net.Uri;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using BriveRa.Droid.Extensions;

namespace BriveRa.Droid.Activities
{
    [Android.App.Activity(Label = "", Theme = "@style/AppTheme.NoActionBar",
        ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class RequestDetailsActivity : AppCompatActivity
    {
        /// <summary>
        /// Intent extra keys: a flag telling whether the request is stored on the device, and then
        /// either its id (local) or its JSON (remote).
        /// </summary>
        public static readonly string BundleKeyIsRequestLocal = "isRequestLocale";
        public static readonly string BundleKeyRequestId = "requestId";
        public static readonly string BundleKeyRequest = "request";
        private bool _followed;
        private int _followersCount;
        private GeoreportManager _georeportManager;

        /// <summary>
        /// Parallel to _photoCellIds: index i of both arrays belongs to the i-th photo in the grid.
        /// </summary>
        private readonly int[] _imageViewIds =
            { Resource.Id.screenshot_01, Resource.Id.screenshot_02, Resource.Id.screenshot_03, Resource.Id.screenshot_04 };

        private readonly int[] _photoCellIds =
            { Resource.Id.cell_01, Resource.Id.cell_02, Resource.Id.cell_03, Resource.Id.cell_04 };

        public const int PhotoGridCellSizeInDp = 130;
        private Android.Views.IMenu _menu;
        private View _coordinator;
        private bool _isRequestLocal;

        /// <summary>
        /// Created lazily on first use from the tenant id of this context, then reused for the life
        /// of the activity.
        /// </summary>
        private GeoreportManager GeoreportManager
        {
            get
            {
                if (_georeportManager == null)
                {
                    string tenantId = TenantHelper.GetTenantId(this);
                    _georeportManager = GeoreportManagerFactory.GetTenantGeoreportManager(tenantId);
                }
                return _georeportManager;
            }
        }

        private GeoreportRequest _request;

        [System.Obsolete]
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_requestdetails);

            // Set Toolbar as the Activity's app bar (ActionBar)
            _coordinator = FindViewById(Resource.Id.coordinator_layout);
            var toolbar = (Toolbar)FindViewById(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            // Defaults to true, so an intent without this extra is treated as a local request and
            // must carry a request id.
            _isRequestLocal = Intent.GetBooleanExtra(BundleKeyIsRequestLocal, true);

            if (_isRequestLocal)
            {
                string requestId = Intent.GetStringExtra(BundleKeyRequestId);
                RequestRepository repository = MainApplication.Current.RequestRepository;
                _request = await repository.FindBy(r => r.ServiceRequestId == requestId);
            }
            else
            {
                string requestToJson = Intent.GetStringExtra(BundleKeyRequest);
                _request = JsonConvert.DeserializeObject<GeoreportRequest>(requestToJson);
            }

            // A push that names no request stored on the device has no details to show.
            if (_request == null)
            {
                Finish();
                return;
            }

            // A null Followed value counts as not followed. These two fields are the working copy
            // that the follow toggling changes.
            _followed = _request.Followed ?? false;
            _followersCount = _request.FollowersCount;
            SetFollowedByInformation();
            // _menu may still be null here; OnCreateOptionsMenu reads _followed itself when it
            // builds the icon.
            UpdateFollowButton();
            Title = _request.Category;

            // The request's icon name must be a key of this map, because the dictionary indexer
            // throws for a missing key.
            var drawableId = MainApplication.Current.DrawableIdByIconName[_request.Icon];
            FindViewById<ImageView>(Resource.Id.ImageViewCategory).SetImageResource(drawableId);

            string statusFormat = Resources.GetString(Resource.String.request_status_arguments);
            string status = _request.DetailedStatus.ToFriendlyString(Resources);
            // The status format gets the friendly status text and the update time in the general
            // short "g" pattern.
            string statusText = string.Format(statusFormat, status, _request.UpdatedDatetime.ToString("g"));
            FindViewById<TextView>(Resource.Id.labelStatus).Text = statusText;

            string service = _request.ServiceName;
            // The external id is appended in parentheses, so service "Roads" with id "A12" shows
            // as "Roads (A12)".
            if (!string.IsNullOrWhiteSpace(_request.ExternalId))
                service += $" ({_request.ExternalId})";
            FindViewById<TextView>(Resource.Id.labelService).Text = service;

            string dateFormat = Resources.GetString(Resource.String.request_date_arguments);
            // The long date ("D") and short time ("t") are formatted separately and passed to the
            // resource format as two arguments.
            string datePart = _request.RequestedDatetime.ToString("D");
            string timePart = _request.RequestedDatetime.ToString("t");
            string dateText = string.Format(dateFormat, datePart, timePart);
            FindViewById<TextView>(Resource.Id.labelDate).Text = dateText;

            FindViewById<TextView>(Resource.Id.label_address).Text = _request.Address;
            FindViewById<TextView>(Resource.Id.labelDescription).Text = _request.Description;

            var photosPath = new List<string>();

            // Local photos come from the photo repository and are sorted by their Order field
            // before their file paths are taken. Remote requests use the URL list carried in the
            // request.
            if (_isRequestLocal)
            {
                var photos = await MainApplication.Current.PhotoRepository.FindByAsync(p =>
                    p.RequestId == _request.ServiceRequestId);
                if (photos.Any())
                {
                    var orderedPhotos = photos.OrderBy(p => p.Order);
                    photosPath = orderedPhotos.Select(p => p.Path).ToList();
                }
            }
            else
                photosPath = _request.PhotosUrls;

            // Each path i shows cell i and loads into image view i, matching the two id arrays.
            if (photosPath.Any())
            {
                FindViewById<TextView>(Resource.Id.labelNoPhotos).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.photo_grid).Visibility = ViewStates.Visible;
                // The 130 dp cell size is converted to pixels and used for both width and height,
                // with center crop, so every photo fills a square cell.
                var cellSize = Tools.ToPixel(PhotoGridCellSizeInDp);
                for (int i = 0; i < photosPath.Count; i++)
                {
                    FindViewById(_photoCellIds[i]).Visibility = ViewStates.Visible;
                    var imageView = FindViewById<ImageView>(_imageViewIds[i]);
                    // Local files load through the shared Picasso instance. Remote URLs are loaded
                    // by a new Picasso built with an OkHttp3 downloader for each photo.
                    if (_isRequestLocal)
                    {
                        Square.Picasso.Picasso.Get()
                            .Load(new Java.IO.File(photosPath[i]))
                            .Resize(cellSize, cellSize)
                            .CenterCrop()
                            .Into(imageView);
                    }
                    else
                    {
                        var client = new Square.Picasso.OkHttp3Downloader(this);
                        Square.Picasso.Picasso.Get().LoggingEnabled = true;
                        new Square.Picasso.Picasso.Builder(this)
                            .LoggingEnabled(true)
                            .Downloader(client)
                            .Build()
                            .Load(photosPath[i])
                            .Resize(cellSize, cellSize)
                            .CenterCrop()
                            .Into(imageView);
                    }
                }
            }
            else
            {
                FindViewById(Resource.Id.photo_grid).Visibility = ViewStates.Gone;
                FindViewById<TextView>(Resource.Id.labelNoPhotos).Visibility = ViewStates.Visible;
            }

            FindViewById<TextView>(Resource.Id.label_status_notes).Text = _request.StatusNotes;

            // Put screenshot; a stored request sent while its map could not be downloaded has none
            // and gets a static map as a remote one does.
            if (_isRequestLocal && _request.ScreenshotPath != null)
                FindViewById<ImageView>(Resource.Id.imageview_map).SetImageURI(Uri.FromFile(new Java.IO.File(_request.ScreenshotPath)));
            else
            {
                // The map width is taken from the display size in pixels. The height is 216 dp
                // converted to pixels.
                Android.Views.Display display = WindowManager.DefaultDisplay;
                var size = new Android.Graphics.Point();
                
                display.GetSize(size);
                int screenWidth = size.X;
                screenWidth -= 48;
                
                int screenHeight = Tools.ToPixel(216.0f);

                GeoCoordinate location = new GeoCoordinate(_request.Latitude, _request.Longitude);
                try
                {
                    // Fetches a static map at zoom 17 centred on the request's coordinates, then
                    // draws the category icon onto it. If either step fails, only a snackbar is
                    // shown and the map view keeps whatever it held.
                    Bitmap map = await new GoogleStaticMapService(this).GetMap(location, screenWidth, screenHeight, 17.0f);
                    Bitmap bmpWithIcon = Tools.AddIconToMap(this, map, _request.Icon, _isRequestLocal);
                    this.FindViewById<ImageView>(Resource.Id.imageview_map).SetImageBitmap(bmpWithIcon);
                }
                catch (Exception)
                {
                    Snackbar.Make(_coordinator, Resource.String.snack_generic_issue, Snackbar.LengthLong).Show();
                }

            }
        }

        /// <summary>
        /// Clears the menu and adds only the follow item, so UpdateFollowButton can find it at
        /// index 0. Its icon reflects _followed at the time the menu is built.
        /// </summary>
        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            _menu = menu;
            menu.Clear();
            var follow = menu.Add(0, Resource.Id.follow_action, 0, Resource.String.follow);
            follow.SetIcon(_followed ? Resource.Drawable.eye_closed_icon_white : Resource.Drawable.eye_icon_white);
            follow.SetShowAsAction(ShowAsAction.IfRoom);
            base.OnPrepareOptionsMenu(menu);
            return true;
        }

        /// <summary>
        /// The foreground receiver is registered on resume and unregistered on pause, so it is
        /// active only while this activity is visible. It gets the coordinator view.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            MainApplication.Current.RegisterForegroundBroadcastReceiver(this, _coordinator);
        }

        protected override void OnPause()
        {
            base.OnPause();
            MainApplication.Current.UnregisterForegroundBroadcastReceiver();
        }

        /// <summary>
        /// Starts the async handler without awaiting it and reports the item as handled straight
        /// away; the follow call finishes later.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            OnOptionsItemSelectedAsync(item);
            return true;
        }

        public async Task OnOptionsItemSelectedAsync(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The up arrow closes this activity.
                case Android.Resource.Id.Home:
                    Finish();
                    break;
                case Resource.Id.share_action:
                    ShareRequest();
                    break;
                case Resource.Id.follow_action:
                    await FollowRequestAsync();
                    break;
            }
        }

        /// <summary>
        /// Picks the text from the count and from whether the user is a follower. For example,
        /// followed with a count of 3 gives "you and 2 others", with "s" because 2 &gt; 1. Not
        /// followed with a count of 1 gives 1 person, with no "s". A count of 0 always shows the
        /// "no one" string.
        /// </summary>
        private void SetFollowedByInformation()
        {
            var label = FindViewById<TextView>(Resource.Id.labelFollowedBy);
            if (_followersCount == 0)
            {
                label.Text = GetString(Resource.String.request_details_noone_followed_by);
                return;
            }

            if (_followed)
            {
                if (_followersCount == 1)
                {
                    label.Text = GetString(Resource.String.request_details_followed_by_you);
                    return;
                }

                string pluralPart = (_followersCount - 1) > 1 ? "s" : "";
                label.Text = string.Format(GetString(Resource.String.request_details_followed_by_you_and_other_plural), _followersCount - 1, pluralPart);
            }
            else
            {
                string pluralPart = _followersCount > 1 ? "s" : "";
                label.Text = string.Format(GetString(Resource.String.request_details_followed_by_n_person_plural), _followersCount, pluralPart);
            }
        }

        private void ShareRequest()
        {
        }

        private async Task FollowRequestAsync()
        {
            // Without an account profile provider the user is asked to sign in. OK sets
            // OpenMyInformation and closes this screen; Cancel leaves everything unchanged.
            if (MainApplication.Current.AccountManager.CurrentAccountProfileProvider == null)
            {
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle(Resource.String.information);
                alert.SetMessage(Resource.String.being_authenticated_needed_error_web);
                alert.SetPositiveButton(Resource.String.ok, (senderAlert, args) =>
                {
                    MainApplication.Current.OpenMyInformation = true;
                    Finish();
                });
                alert.SetNegativeButton(Resource.String.cancel, (senderAlert, args) =>
                {
                    // do nothing
                });

                alert.Create().Show();
                return;
            }

            // The toggle happens first, so the label, the icon and the value sent to the server
            // already reflect the requested state.
            UpdateFollowingStatus();
            string profileId = MainApplication.Current.AccountManager.CurrentAccountProfileProvider?.GetAccountProfile()
                .Id;

            try
            {
                string tenantId = TenantHelper.GetTenantId(this);
                // The device copy is updated only when the server call returns true and the
                // request is local. Remote requests are never written to the repository.
                if (await GeoreportManager.FollowRequestAsync(tenantId, _request.ServiceRequestId, _followed, profileId) && _isRequestLocal)
                {
                    RequestRepository repository = MainApplication.Current.RequestRepository;
                    _request.Followed = _followed;
                    _request.FollowersCount = _followersCount;
                    await repository.Update(_request).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                Snackbar.Make(_coordinator, Resource.String.request_details_follow_error,
                    Snackbar.LengthLong).Show();
                // Reverts the earlier toggle with no success snackbar, which restores both the
                // flag and the count.
                UpdateFollowingStatus(silent: true);
            }
        }

        /// <summary>
        /// Flips _followed and moves the count to match. For example, not followed with count 2
        /// becomes followed with count 3 and shows a success snackbar. The reverse case drops the
        /// count back to 2. The "followed by" label is then redrawn.
        /// </summary>
        private void UpdateFollowingStatus(bool silent = false)
        {
            _followed = !_followed;
            UpdateFollowButton();
            if (_followed)
            {
                _followersCount++;
                if (!silent)
                    Snackbar.Make(_coordinator, Resource.String.request_details_followed_success, Snackbar.LengthShort).Show();
            }
            else
                _followersCount--;
            SetFollowedByInformation();
        }

        private void UpdateFollowButton()
        {
            var drawableId = _followed
                ? Resource.Drawable.eye_closed_icon_white
                : Resource.Drawable.eye_icon_white;
            // Does nothing until the options menu exists, because _menu is set only in
            // OnCreateOptionsMenu.
            _menu?.GetItem(0)?.SetIcon(drawableId);
        }
    }
}
