// Stand-in for the Google Play services bindings (Android.Gms.*): availability and API errors, tasks,
// the fused location provider, Google Maps (markers, camera, events) and Google Sign-In.
namespace Android.Gms.Common
{
    using Android.Content;
    using AndroidStandIn;

    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// This stub returns only Success or ServiceMissing and ignores the context. Play services
        /// can also report other codes, such as a required update or disabled services.
        /// </summary>
        public virtual int IsGooglePlayServicesAvailable(Context context) => Device.PlayServicesAvailable ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
    }
}

namespace Android.Gms.Common.Apis
{
    using Android.App;
    using Android.Content;
    using AndroidStandIn;

    public class CommonStatusCodes : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ResolutionRequired = 6;
        public const int NetworkError = 7;
        public const int InternalError = 8;
        public const int Error = 13;
        public const int Canceled = 16;
    }

    public sealed class Statuses : Java.Lang.Object
    {
        public Statuses(int statusCode) : this(statusCode, null)
        {
        }

        public Statuses(int statusCode, string statusMessage)
        {
            StatusCode = statusCode;
            StatusMessage = statusMessage;
        }

        public int StatusCode { get; }

        public string StatusMessage { get; }

        public bool IsSuccess => StatusCode <= 0;
        public bool IsCanceled => StatusCode == CommonStatusCodes.Canceled;
    }

    public class Scope : Java.Lang.Object
    {
        public Scope(string scopeUri) => ScopeUri = scopeUri;

        public string ScopeUri { get; }
    }

    public class ApiException : Java.Lang.Exception
    {
        public ApiException(Statuses status) : base(status.StatusCode + ": " + status.StatusMessage) => Status = status;

        public Statuses Status { get; }

        public int StatusCode => Status.StatusCode;
    }

    public class ResolvableApiException : ApiException
    {
        public ResolvableApiException(Statuses status, Intent resolution) : base(status) => Resolution = resolution;

        internal Intent Resolution { get; }

        public void StartResolutionForResult(Activity activity, int requestCode) => Device.StartActivity(activity, Resolution, requestCode, null);
    }
}

namespace Android.Gms.Tasks
{
    using System;
    using System.Threading;

    /// <summary>A Play services task: the result of a .NET task, carried as a Java object.</summary>
    public abstract class Task : Java.Lang.Object
    {
        public abstract bool IsComplete { get; }

        public abstract bool IsSuccessful { get; }

        public abstract bool IsCanceled { get; }

        public abstract Java.Lang.Object Result { get; }

        public abstract Exception Exception { get; }

        internal abstract System.Threading.Tasks.Task<Java.Lang.Object> AsTask();
        internal static Task From(Func<Java.Lang.Object> work) => new DotNetTask(System.Threading.Tasks.Task.Run(work));
        internal static Task From(System.Threading.Tasks.Task<Java.Lang.Object> task) => new DotNetTask(task);

        private sealed class DotNetTask : Task
        {
            private readonly System.Threading.Tasks.Task<Java.Lang.Object> task;
            public DotNetTask(System.Threading.Tasks.Task<Java.Lang.Object> task) => this.task = task;
            public override bool IsComplete => task.IsCompleted;
            public override bool IsSuccessful => task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion;
            public override bool IsCanceled => task.IsCanceled;

            /// <summary>
            /// Here an unfinished, failed or canceled task all throw Java.Lang.Exception. Play
            /// services throws IllegalStateException for an unfinished task, CancellationException
            /// for a canceled one and RuntimeExecutionException for a failed one.
            /// </summary>
            public override Java.Lang.Object Result =>
                IsSuccessful ? task.Result : throw new Java.Lang.Exception(IsComplete ? "Task failed: " + Exception?.Message : "Task is not yet complete", Exception);

            public override Exception Exception => task.Exception?.InnerException;
            internal override System.Threading.Tasks.Task<Java.Lang.Object> AsTask() => task;
        }
    }

    public sealed class TasksClass : Java.Lang.Object
    {
        public static Java.Lang.Object Await(Task task)
        {
            try
            {
                // This stub does not check the calling thread and wraps any failure in
                // Java.Lang.Exception. Play services' Tasks.await throws IllegalStateException on
                // the main thread and wraps a failure in ExecutionException.
                return task.AsTask().GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                throw new Java.Lang.Exception(e.Message, e);
            }
        }
    }
}

namespace Android.Gms.Extensions
{
    using System.Runtime.CompilerServices;

    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => task.AsTask().GetAwaiter();
    }
}

namespace Android.Gms.Location
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.Gms.Common.Apis;
    using Android.OS;
    using AndroidStandIn;
    using Location = Android.Locations.Location;

    public class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationResult(LocationResult result)
        {
        }
    }

    public sealed class LocationResult : Java.Lang.Object
    {
        internal LocationResult(IList<Location> locations) => Locations = locations;

        public IList<Location> Locations { get; }

        public Location LastLocation => Locations.Count == 0 ? null : Locations[Locations.Count - 1];
    }

    public sealed class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        public const int PriorityBalancedPowerAccuracy = 102;
        public long Interval { get; private set; } = 3600000;
        public int Priority { get; private set; } = PriorityBalancedPowerAccuracy;
        public static LocationRequest Create() => new LocationRequest();

        public LocationRequest SetInterval(long millis)
        {
            Interval = millis;
            return this;
        }

        public LocationRequest SetPriority(int priority)
        {
            Priority = priority;
            return this;
        }
    }

    public sealed class LocationSettingsRequest : Java.Lang.Object
    {
        private LocationSettingsRequest(List<LocationRequest> requests) => Requests = requests;

        internal List<LocationRequest> Requests { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly List<LocationRequest> requests = new List<LocationRequest>();

            public Builder AddLocationRequest(LocationRequest request)
            {
                requests.Add(request);
                return this;
            }

            public LocationSettingsRequest Build() => new LocationSettingsRequest(new List<LocationRequest>(requests));
        }
    }

    public class LocationSettingsResponse : Java.Lang.Object
    {
    }

    public sealed class LocationSettingsStatusCodes : Java.Lang.Object
    {
        public const int SettingsChangeUnavailable = 8502;
    }

    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Activity activity) => new FusedLocationProviderClient();
        public static SettingsClient GetSettingsClient(Context context) => new SettingsClient();
        public static SettingsClient GetSettingsClient(Activity activity) => new SettingsClient();
    }

    /// <summary>Gives the location the host set on the device; updates go to the registered callbacks.</summary>
    public class FusedLocationProviderClient : Java.Lang.Object
    {
        public Task<Location> GetLastLocationAsync() => System.Threading.Tasks.Task.FromResult(Device.Location);

        /// <summary>
        /// The request is ignored, so its interval and priority do not shape the updates. The fused
        /// provider in Play services paces and sources updates by them.
        /// </summary>
        public Task RequestLocationUpdatesAsync(LocationRequest request, LocationCallback callback, Looper looper)
        {
            Device.RequestLocationUpdates(callback, looper);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public Task RemoveLocationUpdatesAsync(LocationCallback callback)
        {
            Device.RemoveLocationUpdates(callback);
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }

    /// <summary>Answers whether location is on; when off, the error can be resolved through the system's settings dialog.</summary>
    public class SettingsClient : Java.Lang.Object
    {
        public const string CheckSettingsAction = "com.google.android.gms.location.settings.CHECK_SETTINGS";

        /// <summary>
        /// The request's contents are ignored: the only test is whether location is on. Play
        /// services checks each request against the device's settings.
        /// </summary>
        public Task<LocationSettingsResponse> CheckLocationSettingsAsync(LocationSettingsRequest request) =>
            Device.LocationEnabled
                ? System.Threading.Tasks.Task.FromResult(new LocationSettingsResponse())
                : System.Threading.Tasks.Task.FromException<LocationSettingsResponse>(new ResolvableApiException(new Statuses(CommonStatusCodes.ResolutionRequired, "RESOLUTION_REQUIRED"), new Intent(CheckSettingsAction)));
    }
}

namespace Android.Gms.Maps
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Android.Content;
    using Android.Gms.Maps.Model;
    using Android.Graphics;
    using Android.OS;
    using Android.Util;
    using Android.Widget;
    using AndroidStandIn;

    public interface IOnMapReadyCallback : Android.Runtime.IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapView : FrameLayout
    {
        private GoogleMap map;

        public MapView(Context context) : base(context)
        {
        }

        public MapView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MapView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        internal string State { get; private set; } = "new";
        internal GoogleMap Map => map;

        /// <summary>Hands the map to the callback from the main looper (as the real view does once the map is loaded).</summary>
        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            map = map ?? new GoogleMap(this);
            new Handler(Looper.MainLooper).Post(() => callback.OnMapReady(map));
        }

        public void OnCreate(Bundle savedInstanceState) => State = "created";
        public void OnResume() => State = "resumed";
        public void OnPause() => State = "paused";
        public void OnDestroy() => State = "destroyed";

        public void OnSaveInstanceState(Bundle outState)
        {
        }

        public void OnLowMemory()
        {
        }
    }

    /// <summary>The map: its markers, its camera (raising CameraChange when it moves) and the touches the host makes on it.</summary>
    public sealed class GoogleMap : Java.Lang.Object
    {
        private readonly List<Marker> markers = new List<Marker>();
        private IOnMarkerClickListener markerClickListener;
        private IOnMyLocationButtonClickListener myLocationButtonClickListener;
        private int nextMarker;

        internal GoogleMap(MapView view)
        {
            View = view;
            Projection = new Projection(this);
        }

        public event EventHandler<CameraChangeEventArgs> CameraChange;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        internal MapView View { get; }

        internal IReadOnlyList<Marker> Markers
        {
            get
            {
                lock (markers)
                {
                    return markers.ToList();
                }
            }
        }

        internal int[] Padding { get; private set; } = new int[4];
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2);

        public Projection Projection { get; }

        public UiSettings UiSettings { get; } = new UiSettings();

        /// <summary>
        /// A plain flag in this stub. Google Maps throws SecurityException when this is turned on
        /// without a location permission.
        /// </summary>
        public bool MyLocationEnabled { get; set; }

        public Marker AddMarker(MarkerOptions options)
        {
            lock (markers)
            {
                var marker = new Marker(this, "m" + nextMarker++, options);
                markers.Add(marker);
                return marker;
            }
        }

        public void Clear()
        {
            lock (markers)
            {
                markers.Clear();
            }
        }

        public void MoveCamera(CameraUpdate update) => Move(update);
        /// <summary>
        /// The camera jumps at once here, exactly as in MoveCamera. Google Maps moves it gradually
        /// over the animation.
        /// </summary>
        public void AnimateCamera(CameraUpdate update) => Move(update);
        public void SetPadding(int left, int top, int right, int bottom) => Padding = new[] { left, top, right, bottom };
        public void SetOnMarkerClickListener(IOnMarkerClickListener listener) => markerClickListener = listener;
        public void SetOnMyLocationButtonClickListener(IOnMyLocationButtonClickListener listener) => myLocationButtonClickListener = listener;

        /// <summary>A touch on a marker: the listener, else the default (info window shown, camera on the marker).</summary>
        internal void ClickMarker(Marker marker)
        {
            if (markerClickListener?.OnMarkerClick(marker) == true)
            {
                return;
            }

            Markers.Where(m => m != marker).ToList().ForEach(m => m.HideInfoWindow());
            marker.ShowInfoWindow();
            Move(CameraUpdateFactory.NewLatLng(marker.Position));
        }

        /// <summary>A touch on a marker's info window.</summary>
        internal void ClickInfoWindow(Marker marker) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));

        /// <summary>A touch on the my-location button: the listener, else the camera goes to the device's location.</summary>
        internal void ClickMyLocationButton()
        {
            if (myLocationButtonClickListener?.OnMyLocationButtonClick() == true)
            {
                return;
            }

            var location = Device.Location;
            if (MyLocationEnabled && location != null)
            {
                Move(CameraUpdateFactory.NewLatLng(new LatLng(location.Latitude, location.Longitude)));
            }
        }

        internal void Removed(Marker marker)
        {
            lock (markers)
            {
                markers.Remove(marker);
            }
        }

        internal void Move(CameraUpdate update)
        {
            // Zoom is not clamped here; for example, 40 is kept as 40. Google Maps limits the
            // camera's zoom to the map's minimum and maximum levels.
            CameraPosition = new CameraPosition(update.Target ?? CameraPosition.Target, update.Zoom ?? CameraPosition.Zoom);
            CameraChange?.Invoke(this, new CameraChangeEventArgs(CameraPosition));
        }

        public interface IOnMarkerClickListener : Android.Runtime.IJavaObject
        {
            bool OnMarkerClick(Marker marker);
        }

        public interface IOnMyLocationButtonClickListener : Android.Runtime.IJavaObject
        {
            bool OnMyLocationButtonClick();
        }

        public class CameraChangeEventArgs : EventArgs
        {
            public CameraChangeEventArgs(CameraPosition position) => Position = position;

            public CameraPosition Position { get; }
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) => Marker = marker;

            public Marker Marker { get; }
        }
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(LatLng target, float? zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        internal LatLng Target { get; }

        internal float? Zoom { get; }
    }

    public sealed class CameraUpdateFactory : Java.Lang.Object
    {
        public static CameraUpdate NewLatLng(LatLng latLng) => new CameraUpdate(latLng, null);
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate(latLng, zoom);
        public static CameraUpdate ZoomTo(float zoom) => new CameraUpdate(null, zoom);
    }

    /// <summary>Screen points ↔ coordinates in Web Mercator, around the camera target at the view's centre.</summary>
    public sealed class Projection : Java.Lang.Object
    {
        private readonly GoogleMap map;
        internal Projection(GoogleMap map) => this.map = map;

        public VisibleRegion VisibleRegion
        {
            get
            {
                var size = Size();
                return new VisibleRegion(new LatLngBounds(FromScreenLocation(new Point(0, size.Y)), FromScreenLocation(new Point(size.X, 0))));
            }
        }

        public Point ToScreenLocation(LatLng location)
        {
            var size = Size();
            var scale = WorldSize();
            // SetPadding's values are not applied here, so the target always sits at the view's
            // centre. In Google Maps the camera target is the centre of the padded region.
            var centre = World(map.CameraPosition.Target);
            var p = World(location);
            return new Point((int)Math.Round(((p.Item1 - centre.Item1) * scale) + (size.X / 2.0)), (int)Math.Round(((p.Item2 - centre.Item2) * scale) + (size.Y / 2.0)));
        }

        public LatLng FromScreenLocation(Point point)
        {
            var size = Size();
            var scale = WorldSize();
            var centre = World(map.CameraPosition.Target);
            var x = centre.Item1 + ((point.X - (size.X / 2.0)) / scale);
            var y = centre.Item2 + ((point.Y - (size.Y / 2.0)) / scale);
            var lng = (x * 360) - 180;
            var lat = Math.Atan(Math.Sinh(Math.PI * (1 - (2 * y)))) * 180 / Math.PI;
            return new LatLng(lat, ((lng + 540) % 360) - 180);
        }

        private static Tuple<double, double> World(LatLng p)
        {
            var sin = Math.Sin(Math.Max(-85.05112878, Math.Min(85.05112878, p.Latitude)) * Math.PI / 180);
            return Tuple.Create((p.Longitude + 180) / 360, 0.5 - (Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)));
        }

        private double WorldSize() => 256 * Math.Pow(2, map.CameraPosition.Zoom) * Device.DisplayMetrics.Density;

        private Point Size() => map.View.Width > 0 && map.View.Height > 0
            ? new Point(map.View.Width, map.View.Height)
            : new Point(Device.DisplayMetrics.WidthPixels, Device.DisplayMetrics.HeightPixels);
    }

    public sealed class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; } = true;
        public bool TiltGesturesEnabled { get; set; } = true;
        public bool RotateGesturesEnabled { get; set; } = true;
        public bool MapToolbarEnabled { get; set; } = true;
    }
}

namespace Android.Gms.Maps.Model
{
    using System;
    using Android.Graphics;

    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = Math.Max(-90, Math.Min(90, latitude));
            // Longitude is stored as given: 190 stays 190. Play services normalises it into -180
            // to 180, so 190 becomes -170.
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override bool Equals(object obj) => obj is LatLng other && other.Latitude == Latitude && other.Longitude == Longitude;
        public override int GetHashCode() => Latitude.GetHashCode() ^ (Longitude.GetHashCode() * 31);
        public override string ToString() => FormattableString.Invariant($"lat/lng: ({Latitude},{Longitude})");
    }

    public sealed class LatLngBounds : Java.Lang.Object
    {
        /// <summary>
        /// There is no check that the southwest latitude is at most the northeast one. Play
        /// services throws IllegalArgumentException when it is not.
        /// </summary>
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }

        public LatLng Northeast { get; }

        public LatLng Center => new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2);

        /// <summary>
        /// Longitude is a plain range here. Bounds that cross the 180° meridian therefore contain
        /// no point: with a southwest longitude of 170 and a northeast of -170, nothing is ≥170 and
        /// ≤-170. Play services treats such bounds as wrapping.
        /// </summary>
        public bool Contains(LatLng point) =>
            point.Latitude >= Southwest.Latitude && point.Latitude <= Northeast.Latitude && point.Longitude >= Southwest.Longitude && point.Longitude <= Northeast.Longitude;
    }

    public sealed class VisibleRegion : Java.Lang.Object
    {
        internal VisibleRegion(LatLngBounds bounds) => LatLngBounds = bounds;

        public LatLngBounds LatLngBounds { get; }
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        /// <summary>
        /// A null target is accepted here. Play services throws when the camera target is null.
        /// </summary>
        public CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }

        public float Zoom { get; }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Bitmap bitmap) => Bitmap = bitmap;

        internal Bitmap Bitmap { get; }
    }

    public sealed class BitmapDescriptorFactory : Java.Lang.Object
    {
        public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor(image);
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position { get; private set; }

        internal string Title { get; private set; }

        internal string Snippet { get; private set; }

        internal BitmapDescriptor Icon { get; private set; }

        internal bool IsFlat { get; private set; }

        public MarkerOptions SetPosition(LatLng latlng) => Set(() => Position = latlng);
        public MarkerOptions SetTitle(string title) => Set(() => Title = title);
        public MarkerOptions SetSnippet(string snippet) => Set(() => Snippet = snippet);
        public MarkerOptions SetIcon(BitmapDescriptor icon) => Set(() => Icon = icon);
        public MarkerOptions Flat(bool flat) => Set(() => IsFlat = flat);

        private MarkerOptions Set(Action set)
        {
            set();
            return this;
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        private readonly Android.Gms.Maps.GoogleMap map;

        internal Marker(Android.Gms.Maps.GoogleMap map, string id, MarkerOptions options)
        {
            this.map = map;
            Id = id;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon;
        }

        public string Id { get; }

        public LatLng Position { get; set; }

        public string Title { get; set; }

        public string Snippet { get; set; }

        public bool IsInfoWindowShown { get; private set; }

        internal BitmapDescriptor Icon { get; private set; }

        public void SetIcon(BitmapDescriptor icon) => Icon = icon;
        /// <summary>
        /// Other markers' info windows stay shown here, except through ClickMarker. In Google Maps,
        /// only one info window is open at a time.
        /// </summary>
        public void ShowInfoWindow() => IsInfoWindowShown = true;
        public void HideInfoWindow() => IsInfoWindowShown = false;
        public void Remove() => map.Removed(this);
    }
}

namespace Android.Gms.Auth.Api
{
    using Android.Gms.Auth.Api.SignIn;

    public sealed class Auth : Java.Lang.Object
    {
        public static IGoogleSignInApi GoogleSignInApi { get; } = new GoogleSignInApi();
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    using System.Collections.Generic;
    using Android.App;
    using Android.Content;
    using Android.Gms.Common.Apis;
    using Android.OS;

    public interface IGoogleSignInApi : Android.Runtime.IJavaObject
    {
        GoogleSignInResult GetSignInResultFromIntent(Intent data);
    }

    /// <summary>Reads the account the sign-in screen put in its result intent.</summary>
    internal sealed class GoogleSignInApi : Java.Lang.Object, IGoogleSignInApi
    {
        public GoogleSignInResult GetSignInResultFromIntent(Intent data)
        {
            var account = data?.Extras?.Get(GoogleSignIn.AccountExtra) as GoogleSignInAccount;
            var status = account != null ? new Statuses(CommonStatusCodes.Success) : new Statuses(data?.GetIntExtra(GoogleSignIn.StatusExtra, GoogleSignIn.SignInCancelled) ?? GoogleSignIn.SignInCancelled);
            return new GoogleSignInResult(account, status);
        }
    }

    public class GoogleSignInResult : Java.Lang.Object
    {
        public GoogleSignInResult(GoogleSignInAccount signInAccount, Statuses status)
        {
            SignInAccount = signInAccount;
            Status = status;
        }

        public GoogleSignInAccount SignInAccount { get; }

        public Statuses Status { get; }

        public bool IsSuccess => Status.IsSuccess;
    }

    public class GoogleSignInAccount : Java.Lang.Object, IParcelable
    {
        internal GoogleSignInAccount(string id, string idToken, string email, string displayName, string givenName, string familyName, Android.Net.Uri photoUrl)
        {
            Id = id;
            IdToken = idToken;
            Email = email;
            DisplayName = displayName;
            GivenName = givenName;
            FamilyName = familyName;
            PhotoUrl = photoUrl;
        }

        public string Id { get; }

        public string IdToken { get; }

        public string Email { get; }

        public string DisplayName { get; }

        public string GivenName { get; }

        public string FamilyName { get; }

        public Android.Net.Uri PhotoUrl { get; }
    }

    public class GoogleSignInOptions : Java.Lang.Object
    {
        private GoogleSignInOptions(bool email, string serverClientId, List<Scope> scopes)
        {
            RequestsEmail = email;
            ServerClientId = serverClientId;
            Scopes = scopes;
        }

        public static GoogleSignInOptions DefaultSignIn { get; } = new GoogleSignInOptions(false, null, new List<Scope>());

        internal bool RequestsEmail { get; }

        internal string ServerClientId { get; }

        internal List<Scope> Scopes { get; }

        public class Builder : Java.Lang.Object
        {
            private readonly List<Scope> scopes;
            private bool email;
            private string serverClientId;

            public Builder(GoogleSignInOptions options)
            {
                email = options.RequestsEmail;
                serverClientId = options.ServerClientId;
                scopes = new List<Scope>(options.Scopes);
            }

            public Builder RequestEmail()
            {
                email = true;
                return this;
            }

            public Builder RequestIdToken(string serverClientId)
            {
                this.serverClientId = serverClientId;
                return this;
            }

            public Builder RequestScopes(Scope scope, params Scope[] scopes)
            {
                this.scopes.Add(scope);
                this.scopes.AddRange(scopes);
                return this;
            }

            public GoogleSignInOptions Build() => new GoogleSignInOptions(email, serverClientId, new List<Scope>(scopes));
        }
    }

    public sealed class GoogleSignIn : Java.Lang.Object
    {
        public const string SignInAction = "com.google.android.gms.auth.GOOGLE_SIGN_IN";
        internal const string AccountExtra = "googleSignInAccount";
        internal const string StatusExtra = "googleSignInStatus";
        internal const int SignInCancelled = 12501;
        public static GoogleSignInClient GetClient(Activity activity, GoogleSignInOptions options) => new GoogleSignInClient(options);

        /// <summary>The result intent of a completed sign-in (what the device's sign-in screen returns).</summary>
        internal static Intent ResultIntent(string id, string idToken, string email, string displayName, string givenName, string familyName, string photoUrl) =>
            new Intent().PutExtra(AccountExtra, new GoogleSignInAccount(id, idToken, email, displayName, givenName, familyName, photoUrl == null ? null : Android.Net.Uri.Parse(photoUrl)));
    }

    public class GoogleSignInClient : Java.Lang.Object
    {
        internal GoogleSignInClient(GoogleSignInOptions options) => Options = options;

        internal GoogleSignInOptions Options { get; }

        public Intent SignInIntent => new Intent(GoogleSignIn.SignInAction).PutExtra("serverClientId", Options.ServerClientId).PutExtra("requestEmail", Options.RequestsEmail);
    }
}
