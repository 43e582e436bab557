// Stand-in for the AndroidX bindings: Fragment, AppCompat, Core, CoordinatorLayout, RecyclerView,
// SwipeRefreshLayout and LocalBroadcastManager.
namespace AndroidX.Fragment.App
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Android.Content;
    using Android.Content.PM;
    using Android.Content.Res;
    using Android.OS;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using AndroidStandIn;

    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManager supportFragmentManager;
        public FragmentManager SupportFragmentManager => supportFragmentManager ?? (supportFragmentManager = new FragmentManager(this, null));

        // The fragments follow the activity from inside its lifecycle methods, as AndroidX's FragmentActivity does.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Device.DispatchFragments(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            Device.DispatchFragments(this);
        }

        protected override void OnPause()
        {
            Device.DispatchFragments(this);
            base.OnPause();
        }

        protected override void OnStop()
        {
            Device.DispatchFragments(this);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            Device.DispatchFragments(this);
            base.OnDestroy();
        }
    }

    public class Fragment : Java.Lang.Object
    {
        private FragmentManager childFragmentManager;
        public FragmentActivity Activity => Manager?.Host;
        public Context Context => Activity;
        public Resources Resources => (Context ?? throw new Java.Lang.Exception($"Fragment {this} not attached to a context.")).Resources;

        public string Tag { get; internal set; }

        public int Id { get; internal set; }

        public View View { get; internal set; }

        public Bundle Arguments { get; set; }

        public bool HasOptionsMenu { get; set; }

        public bool IsAdded => Manager != null;

        public bool IsResumed { get; internal set; }

        public FragmentManager ParentFragmentManager => Manager;
        public FragmentManager ChildFragmentManager => childFragmentManager ?? (childFragmentManager = new FragmentManager(null, this));

        /// <summary>The manager this fragment was added through (null before it is added).</summary>
        internal FragmentManager Manager { get; set; }

        /// <summary>Where the runtime has brought it: 0 detached, 1 created, 2 view created, 3 started, 4 resumed.</summary>
        internal int State { get; set; }

        internal FragmentManager ChildManagerIfAny => childFragmentManager;

        public string GetString(int resId) => Resources.GetString(resId);
        public void StartActivity(Intent intent) => Device.StartActivity(RequireActivity(), intent, -1, null);
        public void StartActivityForResult(Intent intent, int requestCode) => Device.StartActivity(RequireActivity(), intent, requestCode, this);
        public void RequestPermissions(string[] permissions, int requestCode) => Device.RequestPermissions(RequireActivity(), permissions, requestCode, this);
        public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.Exception($"Fragment {this} not attached to an activity.");

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnPrepareOptionsMenu(IMenu menu)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly List<Fragment> fragments = new List<Fragment>();
        private readonly FragmentActivity host;

        internal FragmentManager(FragmentActivity host, Fragment parent)
        {
            this.host = host;
            ParentFragment = parent;
        }

        /// <summary>The activity the fragments live in (a child manager's is its parent fragment's).</summary>
        internal FragmentActivity Host => host ?? ParentFragment?.Activity;

        internal Fragment ParentFragment { get; }

        public IList<Fragment> Fragments => fragments.ToList();

        /// <summary>Committed transactions not yet run.</summary>
        internal List<FragmentTransaction> Pending { get; } = new List<FragmentTransaction>();
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentByTag(string tag) => fragments.LastOrDefault(f => f.Tag == tag);
        public Fragment FindFragmentById(int id) => fragments.LastOrDefault(f => f.Id == id);

        internal void Added(Fragment fragment, int containerId, string tag)
        {
            fragment.Manager = this;
            fragment.Id = containerId;
            fragment.Tag = tag;
            fragments.Add(fragment);
        }

        internal void Removed(Fragment fragment)
        {
            fragments.Remove(fragment);
            fragment.Manager = null;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal FragmentTransaction(FragmentManager manager) => Manager = manager;

        internal FragmentManager Manager { get; }

        /// <summary>The operations in order: (container id, fragment, tag), each a replace.</summary>
        internal List<Tuple<int, Fragment, string>> Replacements { get; } = new List<Tuple<int, Fragment, string>>();
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            Replacements.Add(Tuple.Create(containerViewId, fragment, tag));
            return this;
        }

        public int Commit() => Device.Commit(this);
    }

    /// <summary>Tabs whose content is a fragment of the tab's class, put in the container given to Setup.</summary>
    public class FragmentTabHost : TabHost
    {
        private readonly Dictionary<string, Fragment> made = new Dictionary<string, Fragment>();
        private readonly Dictionary<string, Tuple<Java.Lang.Class, Bundle>> classes = new Dictionary<string, Tuple<Java.Lang.Class, Bundle>>();
        private FragmentManager manager;
        private int containerId;

        public FragmentTabHost(Context context) : base(context)
        {
        }

        public FragmentTabHost(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void Setup(Context context, FragmentManager manager, int containerId)
        {
            this.manager = manager;
            this.containerId = containerId;
        }

        public void AddTab(TabSpec tabSpec, Java.Lang.Class clss, Bundle args)
        {
            classes[tabSpec.Tag] = Tuple.Create(clss, args);
            AddTab(tabSpec);
        }

        internal override void OnTabChanged(TabSpec tab)
        {
            if (manager == null || !classes.TryGetValue(tab.Tag, out var entry))
            {
                return;
            }

            if (!made.TryGetValue(tab.Tag, out var fragment))
            {
                fragment = (Fragment)Activator.CreateInstance(entry.Item1.Type);
                fragment.Arguments = entry.Item2;
                made[tab.Tag] = fragment;
            }

            // This stub commits a Replace on each tab change and reuses the fragment kept for that
            // tag. AndroidX's FragmentTabHost instead detaches the last tab's fragment, then
            // attaches the new one, or adds it the first time.
            manager.BeginTransaction().Replace(containerId, fragment, tab.Tag).Commit();
        }
    }
}

namespace AndroidX.AppCompat.App
{
    using System;
    using System.Collections.Generic;
    using Android.Content;

    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        private ActionBar supportActionBar;
        /// <summary>
        /// Never null in this stub: the first read makes a bar with no toolbar. AppCompat gives
        /// null when the theme has no action bar and no toolbar was passed to SetSupportActionBar.
        /// </summary>
        public ActionBar SupportActionBar => supportActionBar ?? (supportActionBar = new ActionBar(null));
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => supportActionBar = new ActionBar(toolbar);
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => Toolbar = toolbar;

        internal AndroidX.AppCompat.Widget.Toolbar Toolbar { get; }

        internal bool DisplayHomeAsUp { get; private set; }

        internal bool DisplayShowHome { get; private set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUp = showHomeAsUp;
        public void SetDisplayShowHomeEnabled(bool showHome) => DisplayShowHome = showHome;
    }

    public class AlertDialog : Android.App.Dialog
    {
        public AlertDialog(Context context) : base(context)
        {
        }

        public class Builder : AndroidStandIn.DialogBuilder<AlertDialog, Builder>
        {
            public Builder(Context context) : base(context)
            {
            }

            protected override AlertDialog NewDialog() => new AlertDialog(Context);
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    using Android.Content;
    using Android.Util;
    using Android.Views;

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public string Title { get; set; }
    }
}

namespace AndroidX.Core.Content
{
    using Android.Content;
    using Android.Content.PM;
    using Android.Graphics.Drawables;
    using AndroidStandIn;

    public class ContextCompat : Java.Lang.Object
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
        public static Drawable GetDrawable(Context context, int id) => Device.GetDrawable(id);
        public static Permission CheckSelfPermission(Context context, string permission) => Device.CheckPermission(permission);
    }

    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Device.ContentUriForFile(authority, file.AbsolutePath);
    }
}

namespace AndroidX.Core.App
{
    using System;
    using Android.App;
    using Android.Content;
    using AndroidStandIn;

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification;
            private Style style;
            public Builder(Context context, string channelId) => notification = new Notification { ChannelId = channelId };
            public Builder SetSmallIcon(int icon) => Set(n => n.SmallIcon = icon);
            public Builder SetContentTitle(string title) => Set(n => n.Title = title);
            public Builder SetContentText(string text) => Set(n => n.Text = text);

            public Builder SetStyle(Style style)
            {
                this.style = style;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel) => Set(n => n.AutoCancel = autoCancel);
            public Builder SetContentIntent(PendingIntent intent) => Set(n => n.ContentIntent = intent);
            public Builder SetSound(Android.Net.Uri sound) => Set(n => n.Sound = sound);
            public Builder SetColor(int argb) => Set(n => n.Color = argb);

            public Notification Build() => new Notification
            {
                ChannelId = notification.ChannelId,
                SmallIcon = notification.SmallIcon,
                Title = notification.Title,
                Text = notification.Text,
                BigText = (style as BigTextStyle)?.Text,
                AutoCancel = notification.AutoCancel,
                ContentIntent = notification.ContentIntent,
                Sound = notification.Sound,
                Color = notification.Color,
            };

            private Builder Set(Action<Notification> set)
            {
                set(notification);
                return this;
            }
        }

        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            internal string Text { get; private set; }

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        private static readonly NotificationManagerCompat Instance = new NotificationManagerCompat();

        private NotificationManagerCompat()
        {
        }

        /// <summary>
        /// The context is ignored and every call returns the one shared instance. AndroidX wraps
        /// the given context in a new instance on each call.
        /// </summary>
        public static NotificationManagerCompat From(Context context) => Instance;
        public void Notify(int id, Notification notification) => Device.Notify(id, notification);
        public void Cancel(int id) => Device.CancelNotification(id);
    }

    public abstract class JobIntentService : Service
    {
        public static void EnqueueWork(Context context, Java.Lang.Class cls, int jobId, Intent work) => Device.EnqueueWork(context, cls.Type, jobId, work);
        protected abstract void OnHandleWork(Intent intent);
        internal void PerformWork(Intent intent) => OnHandleWork(intent);
    }
}

namespace AndroidX.Core.Widget
{
    using Android.Widget;

    public class TextViewCompat : Java.Lang.Object
    {
        public static void SetTextAppearance(TextView textView, int resId) => textView.TextAppearance = resId;
    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    using Android.Content;
    using Android.Util;
    using Android.Views;

    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context)
        {
        }

        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CoordinatorLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    using System;
    using System.Collections.Generic;
    using Android.Content;
    using Android.Util;
    using Android.Views;

    /// <summary>A list that asks its adapter for one view holder per item (OnCreateViewHolder, then OnBindViewHolder).</summary>
    public class RecyclerView : ViewGroup
    {
        private Adapter adapter;
        private LayoutManager layout;

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public bool HasFixedSize { get; set; }

        /// <summary>The holders of the rows shown, by position.</summary>
        internal List<ViewHolder> Holders { get; } = new List<ViewHolder>();
        public void SetLayoutManager(LayoutManager layout) => this.layout = layout;
        public LayoutManager GetLayoutManager() => layout;
        public Adapter GetAdapter() => adapter;

        public void SetAdapter(Adapter adapter)
        {
            if (this.adapter != null)
            {
                this.adapter.Changed -= Fill;
            }

            this.adapter = adapter;
            if (adapter != null)
            {
                adapter.Changed += Fill;
            }

            Fill();
        }

        /// <summary>
        /// Fill creates and binds a holder for every item at once, and rebuilds them all from
        /// scratch on each NotifyDataSetChanged. It also never consults the layout manager.
        /// AndroidX's RecyclerView creates holders only for rows in view, recycles them, and shows
        /// nothing until a layout manager is set.
        /// </summary>
        private void Fill()
        {
            RemoveAllViews();
            Holders.Clear();
            for (var i = 0; adapter != null && i < adapter.ItemCount; i++)
            {
                var viewType = adapter.GetItemViewType(i);
                var holder = adapter.OnCreateViewHolder(this, viewType);
                holder.ItemViewType = viewType;
                holder.LayoutPosition = i;
                adapter.OnBindViewHolder(holder, i);
                Holders.Add(holder);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            protected Adapter()
            {
            }

            internal event Action Changed;

            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public void NotifyDataSetChanged() => Changed?.Invoke();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) => ItemView = itemView ?? throw new ArgumentException("itemView may not be null");

            public View ItemView { get; }

            public int LayoutPosition { get; internal set; } = -1;
            public int AdapterPosition => LayoutPosition;

            public int ItemViewType { get; internal set; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    using System;
    using Android.Content;
    using Android.Util;
    using Android.Views;

    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context)
        {
        }

        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler Refresh;

        public bool Refreshing { get; set; }

        internal int[] ColorSchemeResources { get; private set; }

        public void SetColorSchemeResources(params int[] colorResIds) => ColorSchemeResources = colorResIds;

        /// <summary>A pull-down gesture: the spinner shows and Refresh is raised.</summary>
        internal void PullToRefresh()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace AndroidX.LocalBroadcastManager.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Android.Content;
    using Android.OS;
    using AndroidStandIn;

    public sealed class LocalBroadcastManager : Java.Lang.Object
    {
        private static LocalBroadcastManager instance;
        private readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        private readonly Context appContext;
        private LocalBroadcastManager(Context appContext) => this.appContext = appContext;

        /// <summary>Forgets the registered receivers (a new run of the app).</summary>
        internal static void Reset()
        {
            lock (typeof(LocalBroadcastManager))
            {
                instance = null;
            }
        }

        public static LocalBroadcastManager GetInstance(Context context)
        {
            lock (typeof(LocalBroadcastManager))
            {
                return instance ?? (instance = new LocalBroadcastManager(context.ApplicationContext));
            }
        }

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                receivers.RemoveAll(r => r.Key == receiver);
            }
        }

        public bool SendBroadcast(Intent intent)
        {
            var targets = Match(intent);
            if (targets.Count > 0)
            {
                new Handler(Looper.MainLooper).Post(() => targets.ForEach(r => r.OnReceive(appContext, intent)));
            }

            return targets.Count > 0;
        }

        public bool SendBroadcastSync(Intent intent)
        {
            var targets = Match(intent);
            targets.ForEach(r => r.OnReceive(appContext, intent));
            return targets.Count > 0;
        }

        private List<BroadcastReceiver> Match(Intent intent)
        {
            lock (receivers)
            {
                // Only the intent's action is tested against each filter here. AndroidX's
                // LocalBroadcastManager also matches the type, data scheme and categories.
                return receivers.Where(r => r.Value.MatchAction(intent.Action)).Select(r => r.Key).ToList();
            }
        }
    }
}
