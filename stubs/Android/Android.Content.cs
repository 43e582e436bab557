// Stand-in for Mono.Android's Android.Content, Android.Content.PM, Android.Content.Res and Android.Database.
namespace Android.Content
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Android.Content.PM;
    using Android.Content.Res;
    using Android.OS;
    using Android.Runtime;
    using Android.Util;
    using AndroidStandIn;
    using Newtonsoft.Json.Linq;
    using Uri = Android.Net.Uri;

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string LocationService = "location";
        public const string NotificationService = "notification";

        protected Context()
        {
        }

        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal int ThemeResId { get; private set; }

        public virtual Resources Resources => Device.Resources;
        public virtual AssetManager Assets => Device.Assets;
        public virtual ContentResolver ContentResolver => Device.ContentResolver;
        public virtual PackageManager PackageManager => Device.PackageManager;
        public virtual string PackageName => Device.PackageName;
        public virtual Context ApplicationContext => (Context)Device.Application ?? this;
        public virtual Java.IO.File FilesDir => new Java.IO.File(Directory.CreateDirectory(Path.Combine(Device.DataDirectory, "files")).FullName);

        public virtual Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(Directory.CreateDirectory(Path.Combine(Device.DataDirectory, "external", "files", type ?? string.Empty)).FullName);

        public virtual Java.Lang.Object GetSystemService(string name) => Device.GetSystemService(this, name);
        public virtual void StartActivity(Intent intent) => Device.StartActivity(this, intent, -1, null);
        /// <summary>
        /// Ignores the mode argument, while Android honors it, and returns preferences from the
        /// device's folder chosen by name alone; this stub's FileCreationMode offers only Private
        /// anyway.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Device.GetSharedPreferences(name);
        public string GetString(int resId) => Resources.GetString(resId);
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => Device.ObtainStyledAttributes(this, set, attrs);
        public virtual void SetTheme(int resid) => ThemeResId = resid;
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x4000000,
        ClearTask = 0x8000,
        LaunchedFromHistory = 0x100000,
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        private Bundle extras;

        public Intent()
        {
        }

        public Intent(string action) => Action = action;

        public Intent(string action, Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type) => Component = type;

        /// <summary>The class of the app's own activity, service or receiver this intent names (null for an outside one).</summary>
        internal Type Component { get; set; }

        public string Action { get; set; }

        public Uri Data { get; set; }

        public ActivityFlags Flags { get; set; }

        public Bundle Extras => extras == null ? null : new Bundle(extras);

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public bool HasExtra(string name) => extras?.ContainsKey(name) == true;

        public Intent PutExtras(Bundle extras)
        {
            Put(null, null);
            this.extras.PutAll(extras);
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, float value) => Put(name, value);
        public Intent PutExtra(string name, double value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);
        public string GetStringExtra(string name) => extras?.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => extras == null ? defaultValue : extras.GetLong(name, defaultValue);
        public float GetFloatExtra(string name, float defaultValue) => extras == null ? defaultValue : extras.GetFloat(name, defaultValue);
        public double GetDoubleExtra(string name, double defaultValue) => extras == null ? defaultValue : extras.GetDouble(name, defaultValue);
        public override string ToString() => $"Intent {{ act={Action} dat={Data} cmp={Component?.Name} flg={Flags} }}";

        private Intent Put(string name, object value)
        {
            extras = extras ?? new Bundle();
            if (name != null)
            {
                extras.Set(name, value);
            }

            return this;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();
        public IntentFilter(string action) => actions.Add(action);
        public void AddAction(string action) => actions.Add(action);
        public bool MatchAction(string action) => actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ContentResolver : Java.Lang.Object
    {
        public Stream OpenInputStream(Uri uri) => Device.OpenInputStream(uri);

        /// <summary>
        /// Passes only the uri and projection on. The selection, selectionArgs and sortOrder are
        /// ignored, so rows are neither filtered nor sorted here, unlike Android, which hands all
        /// five to the content provider.
        /// </summary>
        public Android.Database.ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            Device.Query(uri, projection);
    }

    public interface IDialogInterface : IJavaObject
    {
        void Cancel();

        void Dismiss();
    }

    public interface IDialogInterfaceOnClickListener : IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;

        public int Which { get; }
    }

    public class IntentSender : Java.Lang.Object
    {
        public class SendIntentException : Java.Lang.Exception
        {
            public SendIntentException()
            {
            }

            public SendIntentException(string message) : base(message)
            {
            }
        }
    }

    public interface ISharedPreferences : IJavaObject
    {
        bool Contains(string key);

        bool GetBoolean(string key, bool defValue);

        int GetInt(string key, int defValue);

        long GetLong(string key, long defValue);

        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IJavaObject
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor Clear();

        bool Commit();

        void Apply();
    }

    /// <summary>One preferences file: a JSON object in the device's shared_prefs folder.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private readonly string path;
        private readonly object gate = new object();
        private JObject values;

        public SharedPreferences(string path)
        {
            this.path = path;
            values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public bool Contains(string key)
        {
            lock (gate)
            {
                return values.ContainsKey(key);
            }
        }

        public bool GetBoolean(string key, bool defValue) => Get(key, JTokenType.Boolean, defValue);
        public int GetInt(string key, int defValue) => Get(key, JTokenType.Integer, defValue);
        public long GetLong(string key, long defValue) => Get(key, JTokenType.Integer, defValue);
        public string GetString(string key, string defValue) => Get(key, JTokenType.String, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        /// <summary>
        /// A stored value whose JSON type differs from the one asked for gives defValue here,
        /// unlike Android, which throws ClassCastException. For example, GetInt on a key holding
        /// the string "5" returns defValue.
        /// </summary>
        private T Get<T>(string key, JTokenType type, T defValue)
        {
            lock (gate)
            {
                return values.TryGetValue(key, out var token) && token.Type == type ? token.ToObject<T>() : defValue;
            }
        }

        private void Write(bool clear, Dictionary<string, object> changes)
        {
            lock (gate)
            {
                var next = clear ? new JObject() : (JObject)values.DeepClone();
                foreach (var change in changes)
                {
                    if (change.Value == null)
                    {
                        next.Remove(change.Key);
                    }
                    else
                    {
                        next[change.Key] = JToken.FromObject(change.Value);
                    }
                }

                values = next;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, values.ToString());
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences owner;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            private bool clear;
            public Editor(SharedPreferences owner) => this.owner = owner;
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            /// <summary>
            /// Always returns true. A failed file write throws out of Write instead, whereas
            /// Android's commit returns false when the write to disk fails.
            /// </summary>
            public bool Commit()
            {
                owner.Write(clear, changes);
                return true;
            }

            /// <summary>
            /// Writes to disk synchronously through Commit, unlike Android, where apply updates
            /// memory at once and finishes the disk write in the background.
            /// </summary>
            public void Apply() => Commit();

            private ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }
        }
    }
}

namespace Android.Content.PM
{
    using System;
    using Android.OS;
    using AndroidStandIn;

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 0x80,
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Any packageName is accepted and paired with this device's own manifest version. Android
        /// throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            new PackageInfo { PackageName = packageName, VersionName = Device.Manifest.VersionName, LongVersionCode = Device.Manifest.VersionCode };

        public virtual ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags) =>
            new ApplicationInfo { PackageName = packageName, MetaData = flags.HasFlag(PackageInfoFlags.MetaData) ? Device.Manifest.MetaData() : null };
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public long LongVersionCode { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public Bundle MetaData { get; set; }
    }
}

namespace Android.Content.Res
{
    using System.Collections.Generic;
    using System.IO;
    using Android.Util;
    using AndroidStandIn;

    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// Returns the same app resources as every Context, unlike Android, whose
        /// Resources.getSystem gives only system resources and no app resources.
        /// </summary>
        public static Resources System => Device.Resources;
        public virtual DisplayMetrics DisplayMetrics => Device.DisplayMetrics;
        public virtual string GetString(int id) => Device.GetString(id);
        public virtual string GetString(int id, params Java.Lang.Object[] formatArgs) => Device.FormatJava(GetString(id), formatArgs);
        public virtual string[] GetStringArray(int id) => Device.GetStringArray(id);
        public virtual int GetColor(int id) => Device.GetColor(id);
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => Device.OpenAsset(fileName);
    }

    /// <summary>The styled attribute values one view was given, by index in the attribute array asked for.</summary>
    public class TypedArray : Java.Lang.Object
    {
        private readonly IList<string> values;
        public TypedArray(IList<string> values) => this.values = values;
        public int Length() => values.Count;
        public bool HasValue(int index) => Value(index) != null;
        public string GetString(int index) => Value(index);
        public bool GetBoolean(int index, bool defValue) => bool.TryParse(Value(index), out var v) ? v : defValue;
        public int GetInt(int index, int defValue) => int.TryParse(Value(index), out var v) ? v : defValue;

        /// <summary>
        /// Empty body, so a TypedArray stays usable after Recycle and may be recycled twice.
        /// Android returns the array to a pool and throws on a second Recycle.
        /// </summary>
        public void Recycle()
        {
        }

        private string Value(int index) => index >= 0 && index < values.Count ? values[index] : null;
    }
}

namespace Android.Database
{
    using System.Collections.Generic;
    using System.Globalization;

    public interface ICursor : Android.Runtime.IJavaObject
    {
        int Count { get; }

        bool MoveToFirst();

        bool MoveToNext();

        int GetColumnIndex(string columnName);

        int GetInt(int columnIndex);

        string GetString(int columnIndex);

        void Close();
    }

    /// <summary>A cursor over rows held in memory.</summary>
    internal sealed class MatrixCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] columns;
        private readonly List<object[]> rows = new List<object[]>();
        private int position = -1;
        public MatrixCursor(string[] columns) => this.columns = columns;
        public int Count => rows.Count;
        public void AddRow(params object[] row) => rows.Add(row);
        public bool MoveToFirst() => (position = 0) < rows.Count;
        public bool MoveToNext() => ++position < rows.Count;
        public int GetColumnIndex(string columnName) => System.Array.IndexOf(columns, columnName);
        public int GetInt(int columnIndex) => System.Convert.ToInt32(rows[position][columnIndex], CultureInfo.InvariantCulture);
        public string GetString(int columnIndex) => System.Convert.ToString(rows[position][columnIndex], CultureInfo.InvariantCulture);
        public void Close() => rows.Clear();
    }
}
