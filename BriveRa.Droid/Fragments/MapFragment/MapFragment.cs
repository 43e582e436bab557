/*
 * Runs the main map screen: a map with one marker per service request, an address search bar with
 * suggestions, a fixed target marker that opens a category popup, and the user's location.
 * RequestsDownloader events store online requests in _onlineRequests, and SynchronizeMarkers
 * merges them with locally stored requests into _mapMarkers. OnCameraChange clears that list when
 * the zoom drops below MarkersMinZoomVisibility and refills it when it is empty. Tapping the
 * target starts a reverse geocode of the map centre and loads categories; choosing a service
 * awaits that geocode and opens NewRequestActivity, whose result adds a local marker. The map's
 * own handlers are wired in OnMapReady, and the fragment forwards its lifecycle calls to the
 * MapView.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using Android.Gms.Location;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Refractored.Controls;
using Square.Picasso;
using Xamarin.Essentials;
using NLog.Fluent;
using static Google.Android.Material.BottomNavigation.BottomNavigationView;
using Google.Android.Material.Snackbar;

using BriveRa.Droid.Models;
using Ralvaza.Open311.Models.Georeport;
using BriveRa.Droid.Adapters;
using BriveRa.Droid.Controls;
using BriveRa.Extensions;
using BriveRa.Managers;
using BriveRa.Models;
using BriveRa.Models.Geo;
using BriveRa.Models.Orm;
using BriveRa.Utils;
using BriveRa.Droid.Utils;
using Tools = BriveRa.Droid.Utils.Tools;
using BriveRa.Configuration;
using Java.Util;
using AndroidX.CoordinatorLayout.Widget;
using static Android.Provider.Telephony;
using Android.Content.Res;

using Google.Android.Material.Dialog;
using BriveRa.Data.Repository;
using Google.Android.Material.Navigation;
using Google.Android.Material.AppBar;
using Google.Android.Material.BottomNavigation;
using NLog;
using BriveRa.Droid.Managers;
using BriveRa.Droid.Models.Markers;
using BriveRa.Droid.Activities;
using BriveRa.Droid.Extensions;
using Android.Graphics.Drawables;
using Android.Gms.Extensions;
using Newtonsoft.Json;
using BriveRa.Droid.Controllers;
using Location = Android.Locations.Location;
using Address = BriveRa.Models.Address;
using LocationRequest = Android.Gms.Location.LocationRequest;
using BriveRa.Droid.Services;
using Android.Webkit;

using AndroidApp = Android.App.Application;
using Xamarin.Auth;


namespace BriveRa.Droid.Fragments.MapFragment
{
    public class MapFragment : AndroidX.Fragment.App.Fragment, GoogleMap.IOnMarkerClickListener, GoogleMap.IOnMyLocationButtonClickListener, IOnMapReadyCallback
    {
        /// <summary>
        /// Returns true, so the map does not run its default marker handling. The camera move and
        /// the info window below replace it.
        /// </summary>
        public bool OnMarkerClick(Marker marker)
        {
            Log.Info("Marqueur touché:\u00A0{0} {1}", marker.Title, marker.Snippet);

            // Only one info window is kept open: a previous, different marker has its window
            // hidden first. Tapping the same marker again leaves its window alone.
            if (_lastOpenedMarker != null)
            {
                Log.Info("Un marqueur a été cliqué auparavant.");
                if (!_lastOpenedMarker.Equals(marker))
                {
                    _lastOpenedMarker.HideInfoWindow();
                }
            }

            Log.Info("Assignation :\u00A0_lastOpenedMarker = marker;");
            _lastOpenedMarker = marker;

            // Moves the camera so that the marker ends a quarter of the map height away from the
            // centre, on the side it was already on, leaving room for the info window. With a
            // height of 2000 and the marker at y 1500, the new centre is the point at y 1000, and
            // the marker settles at 1500 (three quarters down).
            int mapHeight = _root.Height;
            Point pastilleAbsolutePosition = _map.Projection.ToScreenLocation(marker.Position);
            Point targetPosition = new Point(pastilleAbsolutePosition);
            if (pastilleAbsolutePosition.Y > mapHeight / 2)
            {
                targetPosition.Y -= mapHeight / 4;
            }
            else
            {
                int barHeight = Tools.ToPixel(48);
                targetPosition.Y += (mapHeight - barHeight) / 4;
            }

            Log.Info("Animation de la caméra pour placer la pastille en dessous ou au dessus " +
                      "du marqueur central.");
            _map.AnimateCamera(CameraUpdateFactory.NewLatLng(_map.Projection.FromScreenLocation(targetPosition)));

            Log.Info("Ouverture de la popup du marqueur");
            marker.ShowInfoWindow();

            return true;
        }

        /// <summary>
        /// The tapped info window is matched to its RequestMarker through the map marker Id. A
        /// window with no match does nothing.
        /// </summary>
        private void OnMarkerPopupClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var clickedMarker = _mapMarkers.FirstOrDefault(m => m.Marker.Id == e.Marker.Id);
            if (clickedMarker != null)
            {
                var intent = new Intent(Context, typeof(RequestDetailsActivity));
                // A local request is passed by id, so RequestDetailsActivity reads it again from
                // storage. An online request is passed whole as JSON, with the local flag set to
                // false.
                if (clickedMarker is LocalMarker)
                {
                    intent.PutExtra(RequestDetailsActivity.BundleKeyIsRequestLocal, true);
                    intent.PutExtra(RequestDetailsActivity.BundleKeyRequestId, clickedMarker.RequestId);
                }
                else
                {
                    string requestJson = JsonConvert.SerializeObject(clickedMarker.Request);
                    intent.PutExtra(RequestDetailsActivity.BundleKeyRequest, requestJson);
                    intent.PutExtra(RequestDetailsActivity.BundleKeyIsRequestLocal, false);
                }
                StartActivity(intent);
            }
        }

        /// <summary>
        /// The reverse geocode starts before the categories load. OnServiceSelected later awaits
        /// _reverseGeocodeTask, so the address is often ready by the time a service is picked.
        /// </summary>
        private void OnTargetMarkerTapped(object sender, EventArgs e)
        {
            StartCameraTargetReverseGeocoding();
            _snackbar?.Dismiss();
            // The address bar stays hidden and the progress bar stays shown until the categories
            // load. On failure, ReloadCategories brings the address bar back itself.
            _addressBar.Visibility = ViewStates.Invisible;
            _progressBar.Visibility = ViewStates.Visible;
            Tools.HideKeyboard(Activity.CurrentFocus);
            // Categories load on a pool thread, and the popup is shown back on the UI thread.
            // Because ReloadCategories rethrows, a failure skips ShowPopup.
            ThreadPool.QueueUserWorkItem(async _ =>
            {
                try
                {
                    await ReloadCategories();
                    Activity.RunOnUiThread(
                        delegate
                        {
                            _progressBar.Visibility = ViewStates.Gone;
                            _popupCategoriesController.ShowPopup();
                        }
                    );
                }
                catch (Exception)
                {
                    // Nothing to do here. The user has been alerted by the "ReloadCategories()".
                }
            });
        }

        /// <summary>
        /// Starting camera position, read once from configuration when the fragment is constructed.
        /// OnMapReady moves the camera there at zoom 15 before any saved or device location is
        /// used.
        /// </summary>
        public readonly LatLng FallbackPosition = new LatLng(
            ConfigManager.Instance.Config.CityHallLatitude,
            ConfigManager.Instance.Config.CityHallLongitude);

        /// <summary>
        /// Zoom threshold for request markers. A download is drawn only when the zoom is strictly
        /// above 10, and a camera change clears the markers only when the zoom is strictly below
        /// 10, so exactly 10 does neither.
        /// </summary>
        public readonly float MarkersMinZoomVisibility = 10f;

        /// <summary>
        /// The last online list from RequestsDownloader. It starts empty, so a sync before the
        /// first download shows local requests only.
        /// </summary>
        private IEnumerable<GeoreportRequest> _onlineRequests = Enumerable.Empty<GeoreportRequest>();

        /// <summary>
        /// Rebuilds the request markers: local requests first, then online ones. Online requests
        /// are skipped when only the current user's requests are wanted.
        /// </summary>
        private async Task SynchronizeMarkers()
        {
            try
            {
                // While this flag is true, OnRequestDownloadSucceeded drops incoming downloads and
                // OnCameraChange does not clear the markers. The finally block resets it on every
                // exit path, the early returns included.
                _isUpdatingMarkers = true;

                // On sauvegarde les demandes locales, et on les compare aux demandes en ligne qui ont été téléchargées mais qui ne
                // sont pas encore sur la carte parce qu'on n'a pas encore mis à jour les marqueurs avec les nouvelles demandes.
                var requestRepository = MainApplication.Current.RequestRepository;
                List<GeoreportRequest> updatedRequests;
                try
                {
                    // The user id is null when there is no account profile provider; it is passed
                    // on to SynchronizeLocalsWithRemotes as it is.
                    string userId = MainApplication.Current.AccountManager.CurrentAccountProfileProvider?.GetAccountProfile().Id;
                    updatedRequests = await GeoreportRequestManager.SynchronizeLocalsWithRemotes(requestRepository, userId);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Erreur lors de la synchronisation des des demandes en ligne et des demandes " +
                              " locales.");
                    // If the local and online lists can't be merged, no marker is added or
                    // removed.
                    return;
                }

                // The merged requests are drawn as LocalMarker instances.
                AddOrUpdateMarkers(updatedRequests, true);

                // Resumes on the UI thread, where the marker calls below must run.
                var currentUserRequestsOnlyFlag = await _georeportManager
                                                .GetCurrentUserRequestsOnlyFlagAsync();
                // With this flag set, online markers already on the map are left as they are; they
                // are neither removed nor refreshed.
                if (currentUserRequestsOnlyFlag)
                {
                    return;
                }

                // On supprime de la carte les demandes en ligne qui ne font plus partie des demandes téléchargées.
                var onlineRequests = _onlineRequests.Except(updatedRequests, new GeoreportRequestComparer());

                // Every OnlineMarker whose request is no longer in the filtered online list is
                // taken off the map and out of _mapMarkers. ToList takes a copy first, because the
                // loop body removes items from _mapMarkers.
                foreach (var markerToRemove in _mapMarkers.OfType<OnlineMarker>().Where(
                                                                m => !onlineRequests.Contains(m.Request, new GeoreportRequestComparer())).ToList())
                {
                    markerToRemove.Marker.Remove();
                    _mapMarkers.Remove(markerToRemove);
                }

                // Puis, on les affiche.
                AddOrUpdateMarkers(onlineRequests, false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Erreur lors de la synchronisation des marqueurs");
            }
            finally
            {
                _isUpdatingMarkers = false;
            }
        }

        /// <summary>
        /// Draws a round marker filled with the given colour, with the category icon scaled into
        /// the middle. Both sizes go through Tools.ToPixel; if they come out as 72 and 42 pixels,
        /// the icon is drawn at offset (72 - 42) / 2 = 15 on each axis.
        /// </summary>
        private Bitmap BuildMarkerIcon(string iconName, Color color)
        {
            // The icon name must be a key of DrawableIdByIconNameMini. The lookup indexes the
            // dictionary directly, with no fallback icon.
            int iconDrawableId = MainApplication.Current.DrawableIdByIconNameMini[iconName];
            Bitmap iconBitmap = BitmapFactory.DecodeResource(Resources, iconDrawableId);

            int outSize = Tools.ToPixel(24);
            Bitmap markerBitmap = Bitmap.CreateBitmap(outSize, outSize, Bitmap.Config.Argb8888);

            var canvas = new Canvas(markerBitmap);

            var paint = new Paint();
            // A paint with no colour set draws in opaque black. Adding the filter colour to black
            // gives that colour for the oval. The same paint, filter included, is reused for the
            // icon bitmap, so the colour is added to the icon's pixels too.
            var colorFilter = new PorterDuffColorFilter(color, PorterDuff.Mode.Add);
            paint.SetColorFilter(colorFilter);
            paint.AntiAlias = true;
            canvas.DrawOval(new RectF(0, 0, outSize, outSize), paint);

            int innerSize = Tools.ToPixel(14);
            int left = (outSize - innerSize) / 2;
            int top = (outSize - innerSize) / 2;

            Bitmap resizedIconBitmap = Bitmap.CreateScaledBitmap(iconBitmap, innerSize, innerSize, false);
            canvas.DrawBitmap(resizedIconBitmap, left, top, paint);

            return markerBitmap;
        }

        /// <summary>
        /// Caches one bitmap per combination of icon name, local flag and colour. For icon name
        /// "tree", local and primary, the key is "treeLocalProcessed"; for online and secondary it
        /// is just "tree".
        /// </summary>
        private Bitmap GetMarkerIcon(string iconName, bool isLocal, bool colorPrimary)
        {
            string cacheKey = $"{iconName}{(isLocal ? "Local" : "")}{(colorPrimary ? "Processed" : "")}";
            if ( _iconsCache.ContainsKey(cacheKey) )
                return _iconsCache[cacheKey];

            // Local markers use the markerOnlineUser colour pair and online markers use the
            // markerOnline pair. colorPrimary picks the first colour of the pair.
            int colorResID;
            if ( isLocal )
            {
                colorResID = colorPrimary ? Resource.Color.markerOnlineUserPrimaryColor : Resource.Color.markerOnlineUserSecondaryColor;
            }
            else
            {
                colorResID = colorPrimary ? Resource.Color.markerOnlinePrimaryColor : Resource.Color.markerOnlineSecondaryColor;
            }

            // Resolving the colour uses Activity, so this must run while the fragment is attached.
            Color iconColor = new Color(ContextCompat.GetColor(Activity, colorResID));
            Bitmap result = BuildMarkerIcon(iconName, iconColor);
            // The cache is never emptied after OnCreate creates it, so the bitmaps live as long as
            // the fragment.
            _iconsCache.Add(cacheKey, result);
            return result;
        }

        /// <summary>
        /// Adds one marker per request not yet shown. For a request already shown, only the request
        /// object is swapped, and the icon changes only when the status becomes WorkInProgress.
        /// </summary>
        private void AddOrUpdateMarkers(IEnumerable<GeoreportRequest> requests, bool isLocal)
        {
            foreach ( var request in requests )
            {
                // On recherche si le marqueur existe déjà sur la carte.
                var alreadyOpenedMarker = _mapMarkers.FirstOrDefault(m => ( m.RequestId == request.ServiceRequestId ));
                if (alreadyOpenedMarker == null)
                {
                    // WorkInProgress selects the primary colour. Every other status uses the secondary
                    // colour.
                    bool colorPrimary = request.DetailedStatus == GeoreportRequestStatusDetailedDTO.WorkInProgress;
                    // The icon is built from the request's own icon name, passed straight to
                    // GetMarkerIcon.
                    Bitmap markerIcon = GetMarkerIcon(request.Icon, isLocal, colorPrimary);
                    var markerOptions = new MarkerOptions()
                        .SetPosition(new LatLng(request.Latitude, request.Longitude)) // position
                        .SetTitle(request.ServiceName) // titre
                        .SetSnippet(request.Description) // description
                        .SetIcon(BitmapDescriptorFactory.FromBitmap(markerIcon)) // icone
                        .Flat(true);

                    var marker = _map.AddMarker(markerOptions);
                    RequestMarker requestMarker;
                    if (isLocal)
                    {
                        requestMarker = new LocalMarker(marker, request);
                    }
                    else
                    {
                        requestMarker = new OnlineMarker(marker, request);
                    }
                    _mapMarkers.Add(requestMarker);
                }
                else
                {
                    // Only the change into WorkInProgress repaints the icon. A marker already drawn in
                    // the primary colour keeps it, even if the status later leaves WorkInProgress.
                    if ( request.DetailedStatus == GeoreportRequestStatusDetailedDTO.WorkInProgress
                         && alreadyOpenedMarker.Request.DetailedStatus != GeoreportRequestStatusDetailedDTO.WorkInProgress)
                    {
                        Bitmap markerIcon = GetMarkerIcon(request.Icon, isLocal, true);
                        // The new icon takes its local or online colour from the isLocal argument
                        // of this call, not from the kind of the existing marker.
                        alreadyOpenedMarker.Marker.SetIcon(BitmapDescriptorFactory.FromBitmap(markerIcon));
                    }
                    // The request is swapped after the status check, because the check compares
                    // against the old request's status.
                    alreadyOpenedMarker.Request = request;
                }
            }
        }

        /// <summary>
        /// Clears every request marker from the map and the list. The next camera change with the
        /// list empty, once the first download has been drawn, runs SynchronizeMarkers again.
        /// </summary>
        private void RemoveAllRequestMarkers()
        {
            foreach ( var requestMarker in _mapMarkers )
            {
                requestMarker.Marker.Remove();
            }
            _mapMarkers.Clear();
        }

        /// <summary>
        /// Null until OnMapReady runs; methods that can run before that check it.
        /// </summary>
        private GoogleMap _map;
        private List<RequestMarker> _mapMarkers;
        private bool _isUpdatingMarkers;
        /// <summary>
        /// Set only after a download has been drawn with the zoom above the threshold. Until then,
        /// OnCameraChange does not start a sync on its own.
        /// </summary>
        private bool _initialRequestDownloadDone;

        private Dictionary<string, Bitmap> _iconsCache;
        private RequestsDownloader _requestsDownloader;

        /// <summary>
        /// The marker whose info window was opened last, so that OnMarkerClick can close it when
        /// another marker is tapped.
        /// </summary>
        private Marker _lastOpenedMarker;

        // Location services and location update
        private GeoreportManager _georeportManager;
        private GeocodingManager _geocodingManager;
        /// <summary>
        /// True between a successful RequestLocationUpdatesAsync and StopLocationUpdate. It keeps
        /// at most one update request open and lets StopLocationUpdate skip when there is none.
        /// </summary>
        private bool _requestingLocationUpdates;
        private FusedLocationProviderClient _fusedLocationClient;
        private SettingsClient _settingsClient;
        private LocationRequest _locationRequest;
        private LocationSettingsRequest _locationSettingsRequest;
        private UpdateLocationCallback _locationCallback;
        private View _root;
        private ViewGroup _addressBar;
        private ViewGroup _popupCategories;
        private ViewGroup _progressBar;
        private DelayAutoCompleteTextView _autoCompleteTextView;
        private MapView _mapView;
        private GeoAutoCompleteAdapter _textViewAdapter;
        private Snackbar _snackbar;
        /// <summary>
        /// NLog logger named after this class; used for all the diagnostics below.
        /// </summary>
        private readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // A result from NewRequestActivity, started by OnServiceSelected with
            // NewRequestIntentRequestCode.
            if ( requestCode == Constants.NewRequestIntentRequestCode )
            {
                if ( resultCode == (int)Result.Ok )
                {
                    // With the new request's id, the snackbar offers a link to it and a marker is
                    // added right away, without waiting for the next sync. Without extras, only a
                    // plain confirmation is shown.
                    if ( data != null && data.Extras != null )
                    {
                        string requestId = data.Extras.GetString(Constants.BundleKeyRequestId);
                        ShowSnackbarForNewRequestSent(requestId);

                        var requestRepository = MainApplication.Current.RequestRepository;
                        // The created request is read back from the local repository by its id.
                        // Its marker is local and uses the secondary colour, whatever its status.
                        var createdRequest = await requestRepository
                            .FindBy(r => r.ServiceRequestId == requestId);

                        var marker = _map.AddMarker(new MarkerOptions()
                            .SetPosition(new LatLng(createdRequest.Latitude, createdRequest.Longitude)) // position
                            .SetTitle(createdRequest.ServiceName) // titre
                            .SetSnippet(createdRequest.Description) // description
                            .SetIcon(BitmapDescriptorFactory.FromBitmap(GetMarkerIcon(createdRequest.Icon, true, false))) // icone
                            .Flat(true));
                        _mapMarkers.Add(new LocalMarker(marker, createdRequest));
                    }
                    else
                    {
                        Snackbar.Make(_baseMenu, Resources.GetString(Resource.String.request_created),
                                                  Snackbar.LengthLong).Show();
                    }
                }
            }
            else if ( requestCode == Constants.LocationSettingsIntentRequestCode )
            {
                switch ( resultCode )
                {
                    case (int)Result.Ok:
                        Log.Info("L'utilisateur a accepté le changement des paramètres de localisation.");

                        // The map may still be null if this result arrives before OnMapReady. In
                        // that case the location is shown later, through OnMapReady.
                        if ( _map != null )
                        {
                            EnableGoogleMapMyLocation();
                            await UpdateUserLocationOnMapAsync();
                        }
                        break;
                    // Any other result code is ignored.
                    case (int)Result.Canceled:
                        Log.Info("L'utilisateur a refusé le changement des paramètres de localisation.");
                        ShowLocationSnackBar();
                        break;
                }
            }
        }

        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if ( requestCode == Constants.LocationPermissionRequestCode )
            {
                // An empty grantResults array means the request was interrupted, and it is handled
                // as a refusal.
                if ( grantResults.Length > 0 && grantResults[0] == Permission.Granted )
                {
                    EnableGoogleMapMyLocation();
                    await UpdateUserLocationOnMapAsync();
                }
                else
                {
                    ShowLocationSnackBar();
                }
            }
        }

        private void AddressSearchBarTextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // An empty search text starts a new suggestion session, so the next queries get a new
            // session token. Every change, including the empty text, is passed on to the filter.
            if ( !e.Text.Any() )
            {
                _textViewAdapter.GoogleFilter.ResetSession();
            }

            _textViewAdapter.GoogleFilter.InvokeFilter((Java.Lang.ICharSequence)e.Text);
        }

        private void OnRequestDownloadSucceeded(object o, OnlineRequestsDownloadedEventArgs e)
        {
            // A download that arrives while markers are being rebuilt is dropped completely,
            // _onlineRequests included. The next download carries the newer list.
            if ( _isUpdatingMarkers)
                return;

            _onlineRequests = e.Requests;
            
            // The zoom check and the sync run on the UI thread, because both use the map.
            Activity.RunOnUiThread(async () =>
                {
                    if ( _map.CameraPosition.Zoom > MarkersMinZoomVisibility )
                    {
                        await SynchronizeMarkers();
                        _initialRequestDownloadDone = true;
                    }
                }
            );
        }

        private void OnRequestDownloadFailed(object o, EventArgs e)
        {
            // The downloader is stopped, so one failure leads to a single snackbar. Retry restarts
            // the downloader and redraws the markers from the stored lists.
            _requestsDownloader.Stop();

            Activity.RunOnUiThread(
                delegate
                {
                    var snackbar = Snackbar
                                   .Make(_baseMenu, Resources.GetString(Resource.String.unable_to_download_requests),
                                         Snackbar.LengthIndefinite);
                    snackbar.SetAction(Resources.GetString(Resource.String.retry), async v =>
                    {
                        _requestsDownloader.Start();
                        await SynchronizeMarkers();
                    });
                    _snackbar = snackbar;
                    _snackbar.Show();
                }
            );
        }

        /// <summary>
        /// Receives the single requested update. The fix is saved in the MainApplication statics
        /// that InitialCameraView reads, and updates are stopped even when the location is null.
        /// </summary>
        private void OnLocationUpdated(object e, Location location)
        {
            if ( location != null )
            {
                Log.Info("Localisation effectivement mise à jour.");

                MainApplication.LastLatitude = location.Latitude;
                MainApplication.LastLongitude = location.Longitude;
            }
            
            StopLocationUpdate();
            // The camera is moved through UpdateUserLocationOnMapAsync, which asks the fused
            // client again for the last known location instead of using this object.
            Activity.RunOnUiThread(async () => await UpdateUserLocationOnMapAsync());
        }

        /// <summary>
        /// Récupère les détails d'une adresse Google.
        /// </summary>
        /// <param name="sender">L'instance du controle ayant déclenché l'appel à cette méthode.</param>
        /// <param name="e">Contient la position de l'élément sélectionné dans la liste de suggestion.</param>
        /// <remarks>
        /// https://developers.google.com/maps/documentation/places/android-sdk/place-details
        /// </remarks>
        private void OnSuggestionSelected(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Runs on a pool thread because TasksClass.Await blocks until the place lookup
            // completes. Only the id and coordinates of the place are requested.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Address selectedAddress = _textViewAdapter[e.Position];
                var placeFields = new List<Google.Places.Place.Field>
                { Google.Places.Place.Field.Id, Google.Places.Place.Field.LatLng };
                var request = Google.Places.FetchPlaceRequest.InvokeBuilder(
                    selectedAddress.PlaceId,
                    placeFields)
                    .SetSessionToken(_textViewAdapter.GoogleFilter.SessionToken)
                    .Build();

                Android.Gms.Tasks.Task task = _placesClient.FetchPlace(request);
                Android.Gms.Tasks.TasksClass.Await(task);
                Google.Places.FetchPlaceResponse response = (Google.Places.FetchPlaceResponse)task.Result;

                _textViewAdapter.GoogleFilter.ResetSession();

                Activity.RunOnUiThread(
                    delegate
                    {
                        var autoCompleteTextView = (DelayAutoCompleteTextView)sender;
                        // Completion is switched off while the text is set, so that the new text
                        // does not open the suggestion list again.
                        autoCompleteTextView.CompletionDisabled = true;
                        autoCompleteTextView.Text = selectedAddress.FormattedByService;
                        autoCompleteTextView.CompletionDisabled = false;
                        var latLng = response.Place.LatLng;
                        // The camera move raises OnCameraChange, which reverse geocodes the new
                        // centre and writes that address into the bar.
                        _map.AnimateCamera(CameraUpdateFactory.NewLatLng(latLng));
                        Tools.HideKeyboard(autoCompleteTextView);
                    }
                );
            });
        }

        /// <summary>
        /// Un service a été sélectionné dans la liste des catégories.
        /// </summary>
        /// <param name="sender">L'instance du controle ayant déclenché l'appel à cette méthode.</param>
        /// <param name="e">Contient les informations de l'évènement.</param>
        private async void OnServiceSelected(object sender, ServiceSelectedEventArgs e)
        {
            // Both indexes come from the popup and point into _categories, the list it was last
            // loaded with.
            var category = _categories[e.CategoryIndex];
            var serviceSelected = category.Services[e.ServiceIndex];
            // On démarre une tâche de téléchargement des métadonnées, si le service a des
            // métadonnées associées.
            Task<List<Open311ServiceAttributeDefinition>> metadataTask = null;
            // The metadata download starts here and is awaited last, so it runs while the address
            // is resolved. The locale is first turned into one the service accepts.
            if ( serviceSelected.Metadata )
            {
                string locale = await _georeportManager
                                        .GetCompatibleLocaleAsync(CultureInfo.CurrentCulture.ToString());
                metadataTask = _georeportManager.GetServiceDefinitionAsync(serviceSelected.ServiceCode,
                                                                           locale);
            }

            // The coordinates sent to the new request are the map centre at the time of selection.
            // The address comes from the geocode started on the tap, or from the retry below.
            GeoCoordinate center = _map.CameraPosition.Target.ToGeoCoordinate();
            string address;
            try
            {
                // The geocoding task was started when the target marker was tapped. If it failed
                // or was cancelled, one new attempt is made at the current centre. The await
                // resumes on the UI thread, which reads the map below.
                var finalAddress = await _reverseGeocodeTask;
                address = finalAddress.Formatted;
            }
            catch ( Exception e1 )
            {
                Log.Error(e1, "Le reverse geocoding après sélection du service dans la " +
                              "liste a échoué. Nouvelle tentative…");

                // On lance une autre tentative.
                StartCameraTargetReverseGeocoding();
                try
                {
                    var finalAddress = await _reverseGeocodeTask;
                    address = finalAddress.Formatted;
                }
                catch ( Exception e2 )
                {
                    Log.Error(e2, "Deuxième échec du reverse geocoding. Abandon.");
                    // After two failed geocodes the new request screen is not opened; a snackbar
                    // is shown instead.
                    _snackbar = Snackbar
                                 .Make(_baseMenu, Resources.GetString(Resource.String.unable_to_retrieve_current_position),
                                       Snackbar.LengthLong);
                    _snackbar.Show();
                    return;
                }
            }

            var intent = new Intent(Context, typeof(NewRequestActivity));
            intent.PutExtra(NewRequestActivity.BundleKeyRequestAddress, address);
            intent.PutExtra(NewRequestActivity.BundleKeyLatitude, center.Latitude);
            intent.PutExtra(NewRequestActivity.BundleKeyLongitude, center.Longitude);
            // The screen also receives the current zoom, the category icon and the tenant of the
            // georeport manager.
            intent.PutExtra(NewRequestActivity.BundleKeyZoom, _map.CameraPosition.Zoom);
            intent.PutExtra(NewRequestActivity.BundleKeyIcon, category.Icon);
            intent.PutExtra(NewRequestActivity.BundleKeyTenant, _georeportManager.Tenant);

            if ( metadataTask != null )
            {
                List<Open311ServiceAttributeDefinition> metadatas = await metadataTask;
                // The downloaded attribute definitions are stored on the service object before it
                // is serialized, so they travel with it in the intent.
                serviceSelected.Attributes = metadatas;
            }
            intent.PutExtra(NewRequestActivity.BundleKeyService,
                            JsonConvert.SerializeObject(serviceSelected));
            StartActivityForResult(intent, Constants.NewRequestIntentRequestCode);
        }

        /// <summary>
        /// Lance un reverse geocoding sur l'emplacement actuel du centre de la carte.
        /// </summary>
        private void StartCameraTargetReverseGeocoding()
        {
            // Only the latest lookup is kept. A lookup still pending is cancelled, and its task is
            // replaced in _reverseGeocodeTask without being awaited here.
            var currentLocation = _map.CameraPosition.Target;
            var center = new GeoCoordinate(currentLocation.Latitude, currentLocation.Longitude);

            if ( _reverseGeocodeCancellationSource != null
                 && !_reverseGeocodeCancellationSource.IsCancellationRequested )
            {
                _reverseGeocodeCancellationSource.Cancel();
            }
            _reverseGeocodeCancellationSource = new CancellationTokenSource();
            _reverseGeocodeTask = _geocodingManager.ReverseGeocodeAsync(center,
                                                                        _reverseGeocodeCancellationSource.Token);
        }

        /// <summary>
        /// Lance un reverse geocoding sur l'emplacement actuel du centre de la carte.
        /// </summary>
        private async Task SyncAddressBarWithMapCenter()
        {
            var currentLocation = _map.CameraPosition.Target;
            var center = currentLocation.ToGeoCoordinate();

            if ( _addressSuggestionCancellationTokenSource != null )
            {
                _addressSuggestionCancellationTokenSource.Cancel();
            }
            _addressSuggestionCancellationTokenSource = new CancellationTokenSource();

            try
            {
                Address finalAddress = await _geocodingManager.ReverseGeocodeAsync(center,
                                                              _addressSuggestionCancellationTokenSource.Token);

                // Filtering is stopped and completion switched off while the text is replaced, and
                // the drop-down is closed, so the geocoded text does not bring up suggestions.
                _autoCompleteTextView.CancelCurrentFiltering();
                _autoCompleteTextView.CompletionDisabled = true;

                _autoCompleteTextView.Text = finalAddress.Formatted;

                _autoCompleteTextView.DismissDropDown();
                _autoCompleteTextView.CompletionDisabled = false;
            }
            catch ( Exception )
            {
                _autoCompleteTextView.CompletionDisabled = false;
            }
        }

        /// <summary>
        /// Loads the categories for the current locale and hands them to the popup. On failure it
        /// shows a network error, restores the address bar and rethrows, so the caller can skip
        /// showing the popup.
        /// </summary>
        private async Task ReloadCategories()
        {
            try
            {
                Log.Info("Rechargement des catégories.");
                // With ConfigureAwait(false) the code after these awaits runs off the UI thread.
                // That is why the popup is updated through RunOnUiThread.
                var locale = await _georeportManager.GetCurrentCompatibleLocaleAsync()
                                              .ConfigureAwait(false);
                _categories = await _georeportManager.GetCategoriesAsync(locale)
                                               .ConfigureAwait(false);

                // Avant d'ajouter les nouvelles catégories, on recherche les icônes qui n'existent pas
                // au sein de l'application, et on applique pour ceux-ci l'icône par défaut.
                var registeredIconNames = MainApplication.Current.DrawableIdByIconName;
                var fallbackIcon = MainApplication.Current.FallbackIcon;
                foreach (var category in _categories)
                {
                    var icon = category.Icon;
                    // A category whose icon name isn't in DrawableIdByIconName gets the
                    // application's fallback icon. A null or empty icon name is kept as it is.
                    if (!string.IsNullOrEmpty(icon) && !registeredIconNames.ContainsKey(icon))
                    {
                        category.Icon = fallbackIcon;
                        continue;
                    }
                }

                Activity.RunOnUiThread(delegate
                {
                    _popupCategoriesController.ReloadCategories(_categories);
                });
            }
            catch ( Exception e )
            {
                Log.Error(e, "Erreur lors du rechargement des catégories.");
                Activity.RunOnUiThread(
                    delegate
                    {
                        Snackbar snackbar = Snackbar.Make(_baseMenu,
                                                      Resources.GetString(Resource.String.network_error),
                                                      Snackbar.LengthLong);
                        _snackbar = snackbar;
                        _snackbar.Show();
                        _addressBar.Visibility = ViewStates.Visible;
                        _progressBar.Visibility = ViewStates.Invisible;
                    }
                );
                throw;
            }
        }
        
        /// <summary>
        /// Without the fine location permission nothing happens. With it, the camera is animated to
        /// the last fused location, or, when there is none, one location update is requested and
        /// this method is called again from OnLocationUpdated.
        /// </summary>
        private async Task UpdateUserLocationOnMapAsync()
        {
            Log.Info("Mise à jour de la position de l'utilisateur sur la carte…");
            // On vérifie si l'on a la permission d'accéder à la localisation.
            if ( ContextCompat.CheckSelfPermission(
                     Activity, Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted )
            {
                Log.Info("La permission de localisation précise est donnée.");
                Log.Info("Récupération de la dernière fused localisation connue…");
                var lastKnownLocation = await _fusedLocationClient.GetLastLocationAsync();
                
                if ( lastKnownLocation == null )
                {
                    Log.Info("Aucune dernière localisation disponible. Demande de mise à jour de la localisation…");
                    await StartLocationUpdateAsync();
                    return;
                }

                Log.Info($"la dernière localisation (fused) connue est lat: {lastKnownLocation.Latitude}, " +
                          $"long: {lastKnownLocation.Longitude} .");

                if ( _map != null )
                {
                    CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLng(
                        new LatLng(lastKnownLocation.Latitude, lastKnownLocation.Longitude));
                    _map.AnimateCamera(cameraUpdate);
                }
            }
        }

        /// <summary>
        /// Checks the device location settings, then asks for updates. The callback handler is
        /// attached before the request so that an early fix is not missed, and the flag is set only
        /// once the request has succeeded.
        /// </summary>
        private async Task StartLocationUpdateAsync()
        {
            if ( _requestingLocationUpdates )
            {
                Log.Info("Une demande de mise à jour de la localisation est déjà en cours donc il n'y en aura pas de nouvelle.");
                return;
            }

            Log.Info("Demande de mise à jour de la localisation…");

            try
            {
                Log.Info("On vérifie que les paramètres de localisations sont corrects…");
                await _settingsClient.CheckLocationSettingsAsync(_locationSettingsRequest);
                Log.Info("Les paramtères de localisation sont corrects.");

                _locationCallback.LocationUpdated += OnLocationUpdated;
                await _fusedLocationClient.RequestLocationUpdatesAsync(_locationRequest, _locationCallback, null);
                _requestingLocationUpdates = true;

                Log.Info("Demande de mise à jour de la localisation effectuée avec succès.");
            }
            catch ( Android.Gms.Common.Apis.ApiException e )
            {
                switch ( e.StatusCode )
                {
                    // The system can fix the settings. The user's answer comes back to
                    // OnActivityResult with LocationSettingsIntentRequestCode.
                    case Android.Gms.Common.Apis.CommonStatusCodes.ResolutionRequired:
                        Log.Warn("L'utilisateur n'a pas les bon paramètres de localisation. Invitation a modifier ses paramètres.");
                        try
                        {
                            ( (Android.Gms.Common.Apis.ResolvableApiException)e).StartResolutionForResult(
                                Activity, Constants.LocationSettingsIntentRequestCode);
                        }
                        catch ( IntentSender.SendIntentException ex )
                        {
                            Log.Error(ex, "Impossible d'exécuter l'Intent de changement des paramètres de localisation");
                        }
                        break;
                    // The settings can't be changed from here. The snackbar's retry asks again for
                    // the location permission, without marking it as asked.
                    case LocationSettingsStatusCodes.SettingsChangeUnavailable:
                        Log.Error("Les paramètres de localisations sont incorrects et aucun moyen de les modifier automatiquement. Affichage d'une snackbar avec proposition de modification manuelle.");
                        var snackbar = Snackbar
                                       .Make(_baseMenu,
                                             Resources.GetString(Resource.String.enable_gps_warning),
                                             Snackbar.LengthIndefinite);
                        snackbar.SetAction(Resources.GetString(Resource.String.retry),
                                           v =>
                                           {
                                               RequestPermissions(new string[] {
                                                   Manifest.Permission.AccessFineLocation },
                                                   Constants.LocationPermissionRequestCode);
                                           });
                        snackbar.Show();
                        _snackbar = snackbar;
                        break;
                }
            }
            catch ( Exception e )
            {
                Log.Error(e, "Erreur lors de la mise à jour de la position de l'utilisateur.");
                var snackbar = Snackbar
                               .Make(_baseMenu,
                                     Resources.GetString(Resource.String.unable_to_retrieve_current_position),
                                     Snackbar.LengthIndefinite);
                snackbar.Show();
                _snackbar = snackbar;
            }
        }

        /// <summary>
        /// Removes the update request and the handler, and resets the flag. The removal is not
        /// awaited; its continuation does nothing and is scheduled on the calling context.
        /// </summary>
        private void StopLocationUpdate()
        {
            Log.Info("Demande d'arrêt de mise à jour de la localisation…");

            if (!_requestingLocationUpdates)
            {
                Log.Info("Aucune demande de mise à jour n'a été préalablement faite donc la demande d'arrêt n'est pas nécessaire.");
                return;
            }

            try
            {
                _fusedLocationClient.RemoveLocationUpdatesAsync(_locationCallback)
                                    .ContinueWith(t => { },
                                                  // Exécute la continuation sur le thread principal plutôt que dans un
                                                  // thread en arrière-plan.
                                                  TaskScheduler.FromCurrentSynchronizationContext());
                _locationCallback.LocationUpdated -= OnLocationUpdated;
                _requestingLocationUpdates = false;

                Log.Info("Demande d'arrête de mise à jour de la localisation effectuée avec succès.");
            }
            catch ( Exception e )
            {
                Log.Error(e, "Erreur lors de la demande d'arrêt de mise à jour de la localisation.");
            }
        }

        /// <summary>
        /// The snackbar stays until dismissed. Its retry goes through AskLocationPermission, so the
        /// permission is marked as asked again.
        /// </summary>
        private void ShowLocationSnackBar()
        {
            Snackbar snackbar = Snackbar
                .Make(_baseMenu, Resources.GetString(Resource.String.enable_gps_warning),
                      Snackbar.LengthIndefinite);
            snackbar.SetAction(Resources.GetString(Resource.String.retry), v =>
            {
                AskLocationPermission();
            });
            snackbar.Show();
            _snackbar = snackbar;
        }

        private void ShowSnackbarForNewRequestSent(string requestId)
        {
            // The link passes only the request id to RequestDetailsActivity, without the local
            // flag that OnMarkerPopupClick sets.
            var intent = new Intent(Context, typeof(RequestDetailsActivity));
            intent.PutExtra(RequestDetailsActivity.BundleKeyRequestId, requestId);
            Snackbar snackbar = Snackbar.Make(_baseMenu, Resources.GetString(Resource.String.request_created),
                                              Snackbar.LengthLong);
            snackbar.SetAction(Resources.GetString(Resource.String.view),
                               v => { StartActivity(intent); });
            snackbar.Show();
            _snackbar = snackbar;
        }

        private CategoriesExpandableListViewController _popupCategoriesController;
        private CancellationTokenSource _addressSuggestionCancellationTokenSource;
        private Task<Address> _reverseGeocodeTask;
        private CancellationTokenSource _reverseGeocodeCancellationSource;
        private View _baseMenu;
        private Google.Places.IPlacesClient _placesClient;
        private ISharedPreferences _sharedPreferences;

        /// <summary>
        /// Filled by ReloadCategories; OnServiceSelected indexes into it.
        /// </summary>
        private IList<Open311Category> _categories;

        /// <summary>
        /// Each permission name is a key in the shared preferences, true by default. It becomes
        /// false once the permission has been asked, so OnMapReady asks only the first time and
        /// shows the snackbar after that.
        /// </summary>
        private bool ShouldWeAskPermission(string permission)
        {
            return _sharedPreferences.GetBoolean(permission, true);
        }

        private void AskLocationPermission()
        {
            MarkPermissionAsAsked(Manifest.Permission.AccessFineLocation);
            RequestPermissions(new string[] { Manifest.Permission.AccessFineLocation }, Constants.LocationPermissionRequestCode);
        }

        private void MarkPermissionAsAsked(string permission)
        {
            _sharedPreferences.Edit().PutBoolean(permission, false).Apply();
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
        }

        /// <summary>
        /// Creates the managers, the downloader, the places client and the location objects, before
        /// OnCreateView and OnMapReady use them.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Log.Debug("OnCreate Mapfragment");
            var prefsKey = Resources.GetString(Resource.String.prefskey);
            _sharedPreferences = Activity.GetSharedPreferences(prefsKey, FileCreationMode.Private);

            var tenantId = TenantHelper.GetTenantId(Activity);
            _georeportManager = GeoreportManagerFactory.GetTenantGeoreportManager(tenantId);
            // The account profile is read synchronously through Result. The account id is null
            // when there is no profile.
            _georeportManager.AccountId = MainApplication.Current.AccountManager.GetAccountProfileFromProvider(false).Result?.GetAccountProfile().Id;
            _geocodingManager = MainApplication.Current.GeocodingManager;

            _mapMarkers = new List<RequestMarker>();
            _iconsCache = new Dictionary<string, Bitmap>();
            
            _baseMenu = Activity.FindViewById(Resource.Id.navigation_bar);
            _requestsDownloader = new RequestsDownloader(_georeportManager);
            // The downloader is only created and subscribed here. OnStart starts it, and OnStop
            // and a failed download stop it.
            _requestsDownloader.RequestsDownloaded += OnRequestDownloadSucceeded;
            _requestsDownloader.RequestsDownloadFailed += OnRequestDownloadFailed;

            var googleMapsApiKey = Resources.GetString(Resource.String.google_maps_key);
            Google.Places.PlacesApi.Initialize(Context, googleMapsApiKey);
            _placesClient = Google.Places.PlacesApi.CreateClient(Context);

            _fusedLocationClient =
                LocationServices.GetFusedLocationProviderClient(Activity);
            _settingsClient = LocationServices.GetSettingsClient(Activity);

            // Asks for high accuracy fixes at an interval of 100 ms. OnLocationUpdated stops the
            // updates after the first one. The settings request built from it is what
            // StartLocationUpdateAsync checks.
            _locationRequest = LocationRequest.Create();
            _locationRequest.SetInterval(100);
            _locationRequest.SetPriority(LocationRequest.PriorityHighAccuracy);

            _locationSettingsRequest = new LocationSettingsRequest.Builder()
                    .AddLocationRequest(_locationRequest)
                    .Build();

            _locationCallback = new UpdateLocationCallback();

            Log.Debug("fin oncreate mapfragment");
        }

        [Obsolete]
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            Log.Debug("entrée oncreateview mapfragment");
            Log.Debug("OnCreateView");
            Activity.SetTitle(Resource.String.title_home);

            // MapView needs the fragment's lifecycle calls forwarded to it, starting with OnCreate
            // here. GetMapAsync calls OnMapReady on this fragment once the map is available.
            _root = inflater.Inflate(Resource.Layout.fragment_home, container, false);
            _progressBar = _root.FindViewById<ViewGroup>(Resource.Id.progress_bar);
            _addressBar = _root.FindViewById<LinearLayout>(Resource.Id.address_bar);
            _autoCompleteTextView = _root.FindViewById<DelayAutoCompleteTextView>(Resource.Id.address_bar_text);
            _popupCategories = _root.FindViewById<ViewGroup>(Resource.Id.popup_categories);
            _mapView = _root.FindViewById<MapView>(Resource.Id.map_view);
            _mapView.OnCreate(savedInstanceState);
            _mapView.GetMapAsync(this);

            SetupCategoriesPopup();

            SetupAddressBar();

            // The adapter built from the places client goes into _textViewAdapter, which the
            // text-change handler and OnMapReady use.
            _textViewAdapter = new GeoAutoCompleteAdapter(Context, _placesClient);
            _autoCompleteTextView.Adapter = _textViewAdapter;

            Log.Debug("Sortie oncreateview mapfragment");

            return _root;
        }

        private void SetupAddressBar()
        {
            _autoCompleteTextView.Adapter = _textViewAdapter;
            // Suggestions start after 2 typed characters, and the drop-down spans the full screen
            // width.
            _autoCompleteTextView.Threshold = 2;
            var metrics = Resources.DisplayMetrics;
            _autoCompleteTextView.DropDownWidth = metrics.WidthPixels;
            _autoCompleteTextView.ItemClick += OnSuggestionSelected;
            _autoCompleteTextView.TextChanged += AddressSearchBarTextChanged;
        }

        /// <summary>
        /// The address bar is hidden while the category popup is open and shown again when it
        /// closes. Picking a service goes to OnServiceSelected.
        /// </summary>
        private void SetupCategoriesPopup()
        {
            _popupCategoriesController = new CategoriesExpandableListViewController(Context, _popupCategories, Activity);
            _popupCategoriesController.PopupClosed += delegate { _addressBar.Visibility = ViewStates.Visible; };
            _popupCategoriesController.PopupOpened += delegate { _addressBar.Visibility = ViewStates.Invisible; };
            _popupCategoriesController.ServiceSelected += OnServiceSelected;
        }

        public override void OnStart()
        {
            Log.Debug("OnStart");
            _requestsDownloader.Start();
            base.OnStart();
        }
        
        /// <summary>
        /// The back button subscription here is undone in OnPause, so it is active only while the
        /// fragment is resumed.
        /// </summary>
        public override void OnResume()
        {
            //Susbscribe for back button pressed
            ((IBackButtonWatchable)Activity).BackButtonPressed += OnBackButtonPressed;

            _mapView.OnResume();
            MainApplication.Current.RegisterForegroundBroadcastReceiver(Activity, _baseMenu);

            Log.Debug("OnResume");

            base.OnResume();

            // A one-time request to open the user information screen: the flag is cleared first,
            // the fragment is replaced, and the bottom navigation item is selected to match.
            if ( MainApplication.Current.OpenMyInformation )
            {
                MainApplication.Current.OpenMyInformation = false;
                Activity.SupportFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.frame_container, new UserInformationFragment())
                    .Commit();
                var bottomNavBar = (BottomNavigationView)Activity.FindViewById(Resource.Id.navigation_bar);
                bottomNavBar.SelectedItemId = Resource.Id.navigation_userinformationsfragment;
            }
        }

        public override void OnPause()
        {
            Log.Debug("OnPause");

            //Unsubscribe for back button pressed
            ((IBackButtonWatchable)Activity).BackButtonPressed -= OnBackButtonPressed;

            MainApplication.Current.UnregisterForegroundBroadcastReceiver();
            _mapView.OnPause();
            base.OnPause();
        }

        public override void OnDestroy()
        {
            Log.Debug("OnDestroy");

            // Gives back this screen's location request, so a late fix doesn't reach a destroyed screen.
            StopLocationUpdate();
            _mapView.OnDestroy();
            base.OnDestroy();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            _mapView.OnSaveInstanceState(outState);
            base.OnSaveInstanceState(outState);
        }

        public override void OnLowMemory()
        {
            _mapView.OnLowMemory();
            base.OnLowMemory();
        }

        public override void OnStop()
        {
            Log.Debug("OnStop");

            // A snackbar still on screen is dismissed, so it does not outlive the fragment being
            // visible. The downloader stops until the next OnStart.
            if ( _snackbar?.IsShown ?? false )
            {
                _snackbar.Dismiss();
            }

            _requestsDownloader.Stop();
            base.OnStop();
        }

        /// <summary>
        /// Back first closes the category popup if it is open. Otherwise the handler unsubscribes
        /// and passes the press to the activity.
        /// </summary>
        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            if ( _popupCategoriesController.IsPopupShown )
            {
                _popupCategoriesController.HidePopup();
                return;
            }
            
            ((IBackButtonWatchable)Activity).BackButtonPressed -= OnBackButtonPressed;
            Activity.OnBackPressed();
        }

        /// <summary>
        /// Returns true, so the map skips its own move to the location. The camera is moved by
        /// UpdateUserLocationOnMapAsync instead.
        /// </summary>
        public bool OnMyLocationButtonClick()
        {
            Activity.RunOnUiThread(async () => await UpdateUserLocationOnMapAsync());
            return true;
        }

        /// <summary>
        /// Turns on the location layer and its button. Callers reach this only after the location
        /// permission is granted.
        /// </summary>
        private void EnableGoogleMapMyLocation()
        {
            if ( _map != null )
            {
                _map.MyLocationEnabled = true;
                _map.UiSettings.MyLocationButtonEnabled = true;
                _map.SetOnMyLocationButtonClickListener(this);
            }
        }

        /// <summary>
        /// Called when the map is ready.
        /// </summary>
        /// <param name="map">The instance of the map.</param>
        public void OnMapReady(GoogleMap map)
        {
            _map = map;

            var positionInitiale = FallbackPosition;
            Permission locationPermission = ContextCompat.CheckSelfPermission(Activity, Manifest.Permission.AccessFineLocation);
            ImageView targetMarker = _root.FindViewById<ImageView>(Resource.Id.target_marker);

            // The 64 units of top padding, converted by Tools.ToPixel, shift the map controls and
            // the camera centre down. The first position is the city hall fallback at zoom 15,
            // which is above the marker threshold.
            _map.SetPadding(0, Tools.ToPixel(64), 0, 0);
            _map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(positionInitiale, 15));
            _map.CameraChange += OnCameraChange;

            _map.InfoWindowClick += OnMarkerPopupClick;

            targetMarker.Click += OnTargetMarkerTapped;

            _map.UiSettings.TiltGesturesEnabled = false;
            _map.UiSettings.RotateGesturesEnabled = false;
            _map.UiSettings.MapToolbarEnabled = false;

            _map.SetOnMarkerClickListener(this);

            // With the permission granted, the camera goes to the saved or current location.
            // Otherwise the permission is asked only if it has never been asked, and the snackbar
            // is shown after that.
            if ( locationPermission == Permission.Granted )
            {
                EnableGoogleMapMyLocation();
                InitialCameraView();
            }
            else
            {
                if ( ShouldWeAskPermission(Manifest.Permission.AccessFineLocation) )
                {
                    AskLocationPermission();
                }
                else
                {
                    ShowLocationSnackBar();
                }
            }


            // Suggestions are biased toward the visible area. OnCameraChange keeps these bounds up
            // to date.
            _textViewAdapter.Bounds = _map.Projection.VisibleRegion.LatLngBounds;
        }

        /// <summary>
        /// Uses the coordinates kept in MainApplication statics, which OnCameraChange and
        /// OnLocationUpdated update, so a new fragment opens where the map last was. The move is
        /// instant; without saved coordinates, the device location is looked up.
        /// </summary>
        private void InitialCameraView()
        {
            if ( MainApplication.LastLatitude != null && MainApplication.LastLongitude != null )
            {
                var latitude = (double)MainApplication.LastLatitude;
                var longitude = (double)MainApplication.LastLongitude;
                CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLng(new LatLng(latitude, longitude));
                _map.MoveCamera(cameraUpdate);
            }
            else
            {
                Activity.RunOnUiThread(async () => await UpdateUserLocationOnMapAsync());
            }
        }

        /// <summary>
        /// On every camera change: the suggestion bounds follow the visible area, the address bar
        /// is refreshed, the centre is saved, and the markers are updated.
        /// </summary>
        private async void OnCameraChange(object sender, GoogleMap.CameraChangeEventArgs e)
        {
            _textViewAdapter.Bounds = _map.Projection.VisibleRegion.LatLngBounds;
            await SyncAddressBarWithMapCenter();
            MainApplication.LastLatitude = _map.CameraPosition.Target.Latitude;
            MainApplication.LastLongitude = _map.CameraPosition.Target.Longitude;

            // Zooming out below the threshold clears the markers, unless a sync is running.
            // Zooming back in with an empty list resyncs from _onlineRequests, once the first
            // download has been drawn. For example, zoom 9 clears, then zoom 12 redraws.
            if ( !_isUpdatingMarkers && _map.CameraPosition.Zoom < MarkersMinZoomVisibility )
            {
                RemoveAllRequestMarkers();
            }
            else if ( _mapMarkers.Count == 0 && _initialRequestDownloadDone )
            {
                await SynchronizeMarkers();
            }
        }
    }
}
