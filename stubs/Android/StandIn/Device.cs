// The stand-in device itself (no Android counterpart): its data folder and settings, the running
// application and activity stack, the UI thread's queue, what the system shows (toasts, snackbars,
// dialogs, notifications), outside intents waiting for a person; the runtime itself is in Runtime.cs and Inflater.cs.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("AndroidHost")]
[assembly: InternalsVisibleTo("BriveRa.Tests")]

namespace AndroidStandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Xml.Linq;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Content.Res;
    using Android.Database;
    using Android.OS;
    using Android.Util;
    using Android.Views;
    using Newtonsoft.Json.Linq;
    using Fragment = AndroidX.Fragment.App.Fragment;
    using Snackbar = Google.Android.Material.Snackbar.Snackbar;
    using Toast = Android.Widget.Toast;
    using Uri = Android.Net.Uri;

    public static partial class Device
    {
        private static readonly object Gate = new object();
        private static readonly Dictionary<string, SharedPreferences> Preferences = new Dictionary<string, SharedPreferences>();
        private static readonly Dictionary<string, string> ContentFiles = new Dictionary<string, string>();
        private static readonly List<KeyValuePair<Android.Gms.Location.LocationCallback, Looper>> LocationCallbacks = new List<KeyValuePair<Android.Gms.Location.LocationCallback, Looper>>();
        private static readonly HttpClient Http = new HttpClient();
        private static string dataDirectory;
        private static string appDirectory;
        private static AppManifest manifest;

        // ---- The device and its settings ----

        /// <summary>The device's data folder (preferences, files, secure storage); made on first use.</summary>
        public static string DataDirectory
        {
            get => Directory.CreateDirectory(dataDirectory ?? Path.Combine(Path.GetTempPath(), "brivera-device")).FullName;
            set => dataDirectory = value;
        }

        /// <summary>Where the app's Resources/, Assets/ and Properties/AndroidManifest.xml lie (the app's output folder by default).</summary>
        public static string AppDirectory
        {
            get => appDirectory ?? AppContext.BaseDirectory;
            set
            {
                appDirectory = value;
                manifest = null;
            }
        }

        /// <summary>Where the device's Google services (Places, the Geocoder) send their web requests.</summary>
        public static string GoogleApisUrl { get; set; } = "http://127.0.0.1:5311";
        public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.R;
        public static DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
        public static bool PlayServicesAvailable { get; set; } = true;
        public static bool GeocoderPresent { get; set; } = true;
        public static bool LocationEnabled { get; set; } = true;

        /// <summary>The device's id (Settings.Secure.AndroidId): made once per data folder.</summary>
        public static string AndroidId => KeptValue("android_id", () => Guid.NewGuid().ToString("N").Substring(0, 16));

        /// <summary>The FCM registration token: made once per data folder until deleted.</summary>
        public static string FcmToken => KeptValue("fcm_token", () => "standin-fcm-" + Guid.NewGuid().ToString("N"));
        public static string PackageName => Manifest.PackageName;
        internal static AppManifest Manifest => manifest ?? (manifest = new AppManifest(Path.Combine(AppDirectory, "Properties", "AndroidManifest.xml")));
        internal static Resources Resources { get; } = new Resources();
        internal static AssetManager Assets { get; } = new AssetManager();
        internal static ContentResolver ContentResolver { get; } = new ContentResolver();
        internal static PackageManager PackageManager { get; } = new PackageManager();
        internal static IWindowManager WindowManager { get; } = new Android.Views.WindowManager();
        private static Android.Views.InputMethods.InputMethodManager InputMethodManager { get; } = new Android.Views.InputMethods.InputMethodManager();
        private static Android.App.NotificationManager NotificationManager { get; } = new Android.App.NotificationManager();
        private static Android.Locations.LocationManager LocationManager { get; } = new Android.Locations.LocationManager();

        // ---- The running app ----

        /// <summary>The app's Application (set when it is constructed).</summary>
        public static Application Application { get; set; }

        /// <summary>The activity stack, bottom first; the last one is in front.</summary>
        public static List<Activity> Activities { get; } = new List<Activity>();
        public static Activity CurrentActivity => Activities.LastOrDefault();

        /// <summary>Every StartActivity / StartActivityForResult call, in order.</summary>
        public static List<Launch> Launches { get; } = new List<Launch>();

        /// <summary>Intents no activity of the app answers (browser, camera, gallery, settings, sign-in page), waiting for a person.</summary>
        public static List<Launch> PendingOutside { get; } = new List<Launch>();

        /// <summary>Permission requests waiting for the system dialog's answer.</summary>
        public static List<Launch> PermissionRequests { get; } = new List<Launch>();

        // ---- What the screen shows ----

        public static List<Toast> Toasts { get; } = new List<Toast>();
        public static List<Snackbar> Snackbars { get; } = new List<Snackbar>();

        /// <summary>The snackbar shown now (a new one replaces it).</summary>
        public static Snackbar Snackbar { get; private set; }

        /// <summary>The dialogs shown now, the top one last.</summary>
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();

        /// <summary>The notifications in the shade, by id.</summary>
        public static Dictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();
        public static List<string> Logcat { get; } = new List<string>();

        // ---- The UI thread ----

        public static Looper MainLooper { get; } = new Looper();
        public static bool IsUiThread => MainLooper.IsCurrentThread;
        public static void Post(Action action) => new Handler(MainLooper).Post(action);

        public static void RunOnUiThread(Action action)
        {
            if (IsUiThread)
            {
                action();
            }
            else
            {
                Post(action);
            }
        }

        /// <summary>Makes the calling thread the UI thread (on first call) and runs the messages that are due; returns how many ran.</summary>
        public static int RunPending()
        {
            if (MainLooper.ThreadId == null)
            {
                BindUiThread();
            }

            var count = 0;
            while (true)
            {
                try
                {
                    if (!MainLooper.RunOne())
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Crash(e);
                }

                count++;
            }

            return count;
        }

        /// <summary>Waits until a UI message may be due, at most <paramref name="timeoutMillis"/>.</summary>
        public static void WaitForWork(int timeoutMillis) => MainLooper.WaitForWork(timeoutMillis);

        // ---- What the app asks of the system (carried out by the runtime, Runtime.cs / Inflater.cs) ----

        /// <summary>Starts the activity the intent names or answers, or holds an outside intent as pending; runs from the UI queue.</summary>
        public static void StartActivity(Context from, Intent intent, int requestCode, Fragment resultTarget)
        {
            var launch = new Launch(from, intent, requestCode, resultTarget);
            lock (Gate)
            {
                Launches.Add(launch);
            }

            Post(() => RunLaunch(launch));
        }

        /// <summary>Finishes an activity: from the UI queue it is paused, stopped and destroyed, its result delivered, the one below resumed.</summary>
        public static void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            Post(() => FinishNow(activity));
        }

        /// <summary>Asks for permissions through the system dialog; the answer reaches OnRequestPermissionsResult.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode, Fragment resultTarget) =>
            AskPermissions(new Launch(activity, null, requestCode, resultTarget) { Permissions = permissions });

        /// <summary>Queues a fragment transaction; it runs from the UI queue (or when its activity starts).</summary>
        public static int Commit(AndroidX.Fragment.App.FragmentTransaction transaction)
        {
            transaction.Manager.Pending.Add(transaction);
            Post(() => ExecutePending(transaction.Manager));
            return 0;
        }

        // ---- System services and storage ----

        public static Java.Lang.Object GetSystemService(Context context, string name)
        {
            switch (name)
            {
                case Context.InputMethodService: return InputMethodManager;
                case Context.LayoutInflaterService: return new LayoutInflater(context);
                case Context.LocationService: return LocationManager;
                case Context.NotificationService: return NotificationManager;
                default: return null;
            }
        }

        internal static ISharedPreferences GetSharedPreferences(string name)
        {
            lock (Preferences)
            {
                if (!Preferences.TryGetValue(name, out var preferences))
                {
                    var file = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
                    preferences = Preferences[name] = new SharedPreferences(Path.Combine(DataDirectory, "shared_prefs", file + ".json"));
                }

                return preferences;
            }
        }

        /// <summary>Rewrites an asset as it is opened (name, content): installs the app with other settings.</summary>
        public static Func<string, Stream, Stream> AssetFilter { get; set; }

        public static Stream OpenAsset(string fileName)
        {
            var path = Path.Combine(AppDirectory, "Assets", fileName);
            var stream = File.Exists(path) ? File.OpenRead(path) : throw new Java.Lang.Exception(fileName);
            return AssetFilter == null ? stream : AssetFilter(fileName, stream);
        }

        /// <summary>Registers a file under a content URI (as a FileProvider or the gallery gives one).</summary>
        public static Uri ContentUriForFile(string authority, string path)
        {
            var uri = "content://" + authority + "/files/" + System.Uri.EscapeDataString(Path.GetFileName(path));
            lock (ContentFiles)
            {
                ContentFiles[uri] = path;
            }

            return Uri.Parse(uri);
        }

        internal static Stream OpenInputStream(Uri uri)
        {
            var path = FilePath(uri);
            return path != null && File.Exists(path) ? File.OpenRead(path) : throw new FileNotFoundException("No content provider: " + uri, uri.ToString());
        }

        internal static ICursor Query(Uri uri, string[] projection)
        {
            string path;
            lock (ContentFiles)
            {
                ContentFiles.TryGetValue(uri.ToString(), out path);
            }

            if (uri.Scheme != "content" || path == null)
            {
                return null;
            }

            var columns = projection ?? new[] { "_data", "orientation" };
            var cursor = new MatrixCursor(columns);
            cursor.AddRow(columns.Select(c => c == "_data" ? (object)path : c == "_display_name" ? Path.GetFileName(path) : 0).ToArray());
            return cursor;
        }

        public static Permission CheckPermission(string permission) =>
            GrantedPermissions().Contains(permission) ? Permission.Granted : Permission.Denied;

        public static void SetPermission(string permission, bool granted)
        {
            var all = GrantedPermissions();
            if (granted)
            {
                all.Add(permission);
            }
            else
            {
                all.Remove(permission);
            }

            File.WriteAllLines(Path.Combine(DataDirectory, "permissions.txt"), all);
        }

        // ---- Services the device offers ----

        /// <summary>Runs a JobIntentService's work on a worker thread.</summary>
        public static void EnqueueWork(Context context, Type serviceType, int jobId, Intent work) => RunInBackground(() =>
        {
            var service = (AndroidX.Core.App.JobIntentService)Activator.CreateInstance(serviceType, true);
            service.OnCreate();
            service.PerformWork(work);
        });

        /// <summary>The device's location (null until the host sets one).</summary>
        public static Android.Locations.Location Location { get; private set; }

        /// <summary>Moves the device: the location providers and the registered callbacks get the new fix.</summary>
        public static void SetLocation(double latitude, double longitude)
        {
            Location = new Android.Locations.Location(Android.Locations.LocationManager.GpsProvider) { Latitude = latitude, Longitude = longitude, Accuracy = 5, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
            lock (LocationCallbacks)
            {
                LocationCallbacks.ToList().ForEach(c => DeliverLocation(c.Key, c.Value));
            }
        }

        internal static void RequestLocationUpdates(Android.Gms.Location.LocationCallback callback, Looper looper)
        {
            lock (LocationCallbacks)
            {
                LocationCallbacks.Add(new KeyValuePair<Android.Gms.Location.LocationCallback, Looper>(callback, looper));
            }

            DeliverLocation(callback, looper);
        }

        internal static void RemoveLocationUpdates(Android.Gms.Location.LocationCallback callback)
        {
            lock (LocationCallbacks)
            {
                LocationCallbacks.RemoveAll(c => c.Key == callback);
            }
        }

        /// <summary>GETs a Google web-API route from <see cref="GoogleApisUrl"/> and parses its JSON.</summary>
        internal static JObject GetGoogleApi(string path, IDictionary<string, string> query)
        {
            var url = GoogleApisUrl.TrimEnd('/') + path + "?" + string.Join("&", query.Where(q => q.Value != null).Select(q => q.Key + "=" + System.Uri.EscapeDataString(q.Value)));
            using (var response = Http.GetAsync(url).GetAwaiter().GetResult())
            {
                var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return response.IsSuccessStatusCode ? JObject.Parse(body) : throw new Java.Lang.Exception($"{(int)response.StatusCode} from {path}: {body}");
            }
        }

        // ---- The screen's logs ----

        public static int Log(string level, string tag, string message)
        {
            lock (Logcat)
            {
                Logcat.Add($"{level}/{tag}: {message}");
                if (Logcat.Count > 2000)
                {
                    Logcat.RemoveRange(0, 1000);
                }
            }

            return 0;
        }

        internal static void ShowToast(Toast toast)
        {
            lock (Gate)
            {
                Toasts.Add(toast);
            }
        }

        internal static void ShowSnackbar(Snackbar snackbar)
        {
            lock (Gate)
            {
                Snackbars.Add(snackbar);
                Snackbar = snackbar;
            }

            if (snackbar.Duration != Snackbar.LengthIndefinite)
            {
                new Handler(MainLooper).PostDelayed(() => DismissSnackbar(snackbar), snackbar.Duration == Snackbar.LengthShort ? 1500 : snackbar.Duration == Snackbar.LengthLong ? 2750 : snackbar.Duration);
            }
        }

        internal static void DismissSnackbar(Snackbar snackbar)
        {
            lock (Gate)
            {
                if (Snackbar == snackbar)
                {
                    Snackbar = null;
                }
            }
        }

        internal static void ShowDialog(Dialog dialog)
        {
            lock (Gate)
            {
                Dialogs.Add(dialog);
            }
        }

        internal static void DismissDialog(Dialog dialog)
        {
            lock (Gate)
            {
                Dialogs.Remove(dialog);
            }
        }

        internal static void Notify(int id, Notification notification)
        {
            lock (Gate)
            {
                Notifications[id] = notification;
            }
        }

        internal static void CancelNotification(int id)
        {
            lock (Gate)
            {
                Notifications.Remove(id);
            }
        }

        private static void DeliverLocation(Android.Gms.Location.LocationCallback callback, Looper looper)
        {
            var location = Location;
            if (location != null)
            {
                new Handler(looper ?? MainLooper).Post(() => callback.OnLocationResult(new Android.Gms.Location.LocationResult(new List<Android.Locations.Location> { location })));
            }
        }

        /// <summary>The file a file: or registered content: URI stands for (null when none).</summary>
        internal static string FilePath(Uri uri)
        {
            if (uri.Scheme == null || uri.Scheme == "file")
            {
                return uri.Path;
            }

            lock (ContentFiles)
            {
                return ContentFiles.TryGetValue(uri.ToString(), out var path) ? path : null;
            }
        }

        private static HashSet<string> GrantedPermissions()
        {
            var path = Path.Combine(DataDirectory, "permissions.txt");
            return new HashSet<string>(File.Exists(path) ? File.ReadAllLines(path) : new string[0]);
        }

        private static string KeptValue(string name, Func<string> make)
        {
            lock (Gate)
            {
                var path = Path.Combine(DataDirectory, name);
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, make());
                }

                return File.ReadAllText(path).Trim();
            }
        }

        /// <summary>One StartActivity(ForResult) or RequestPermissions call: who asked, what, and where the answer goes.</summary>
        public sealed class Launch
        {
            internal Launch(Context from, Intent intent, int requestCode, Fragment resultTarget)
            {
                From = from;
                Intent = intent;
                RequestCode = requestCode;
                ResultTarget = resultTarget;
            }

            /// <summary>The app's context that asked; null when another app (a browser's link) asked.</summary>
            public Context From { get; }

            public Intent Intent { get; }

            /// <summary>-1 when no result is asked.</summary>
            public int RequestCode { get; }

            /// <summary>The fragment that asked (its OnActivityResult / OnRequestPermissionsResult gets the answer), else null.</summary>
            public Fragment ResultTarget { get; }

            public string[] Permissions { get; internal set; }
        }

        /// <summary>What Properties/AndroidManifest.xml says: package, version and the application's meta-data.</summary>
        internal sealed class AppManifest
        {
            private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
            private readonly XElement root;
            public AppManifest(string path) => root = File.Exists(path) ? XDocument.Load(path).Root : new XElement("manifest");
            public string PackageName => (string)root.Attribute("package") ?? "android.standin";
            public string VersionName => (string)root.Attribute(AndroidNs + "versionName") ?? "1.0";
            public long VersionCode => long.TryParse((string)root.Attribute(AndroidNs + "versionCode"), out var code) ? code : 1;
            public string Label => ResolveValue((string)root.Element("application")?.Attribute(AndroidNs + "label"));

            public Bundle MetaData()
            {
                var bundle = new Bundle();
                foreach (var item in root.Element("application")?.Elements("meta-data") ?? Enumerable.Empty<XElement>())
                {
                    bundle.PutString((string)item.Attribute(AndroidNs + "name"), (string)item.Attribute(AndroidNs + "value"));
                }

                return bundle;
            }
        }
    }
}
