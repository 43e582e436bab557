// The stand-in device's runtime (no Android counterpart): it plays the system's part — the UI thread
// with its SynchronizationContext, the activity stack and its lifecycle, fragment transactions, the
// permission dialog, outside activities finished with a result, Back, the options menu, pushes and a person's touches.
namespace AndroidStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using AndroidX.Fragment.App;
    using Fragment = AndroidX.Fragment.App.Fragment;

    public static partial class Device
    {
        /// <summary>
        /// Plays the system's part on one UI thread: the activities sit in a list, and each one's
        /// state is an integer that MoveActivity steps in Android's order (0 new, 1 created, 2
        /// stopped, 3 started or paused, 4 resumed, -1 destroyed), with fragments brought to their
        /// host's state by MoveFragment. Outside launches, finishes and permission answers end in
        /// Refocus, which settles the top activity. Lifecycle steps run at once on the caller,
        /// saved instance state is always null, and there are no separate tasks.
        /// </summary>
        private static readonly UiContext Ui = new UiContext();
        private static readonly WorkerContext Worker = new WorkerContext();
        private static SynchronizationContext hostContext;
        private static (CultureInfo, CultureInfo) hostCulture;

        /// <summary>Exceptions the app let escape (a phone would have closed the app).</summary>
        public static List<Exception> Crashes { get; } = new List<Exception>();

        /// <summary>The snackbar in sight: the last one shown, while its activity is in front.</summary>
        public static Google.Android.Material.Snackbar.Snackbar SnackbarInSight =>
            Snackbar != null && (!(Snackbar.View.Context is Activity a) || (a == CurrentActivity && PendingOutside.Count == 0)) ? Snackbar : null;

        /// <summary>The dialogs in sight, the top one last: the system's, and those of the activity in front.</summary>
        public static List<Dialog> DialogsInSight => Dialogs.Where(d => d is PermissionDialog || (PendingOutside.Count == 0 && (!(d.Context is Activity a) || a == CurrentActivity))).ToList();

        /// <summary>Async void methods begun on the UI thread and not yet finished, plus work on the device's worker threads.</summary>
        public static int PendingWork => Ui.Operations + Worker.Operations;

        /// <summary>A fresh run of the device on the calling thread (its UI thread): nothing running, the data folder kept, the locale fr-FR (a phone's, which .NET takes as its culture).</summary>
        public static void Boot(string dataDirectory)
        {
            lock (Gate)
            {
                new System.Collections.IList[] { Activities, Launches, PendingOutside, PermissionRequests, Toasts, Snackbars, Dialogs, Crashes, Logcat }.ToList().ForEach(l => l.Clear());
                Notifications.Clear();
                Snackbar = null;
            }

            lock (Preferences)
            {
                Preferences.Clear();
            }

            lock (LocationCallbacks)
            {
                LocationCallbacks.Clear();
            }

            Location = null;
            LocationEnabled = true;
            Application = null;
            AssetFilter = null;
            DataDirectory = dataDirectory;
            AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.Reset();
            MainLooper.Clear();
            hostContext = SynchronizationContext.Current;
            hostCulture = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            BindUiThread();
        }

        /// <summary>Ends the run: the activities are destroyed, the UI queue dropped, the thread's own context and culture given back.</summary>
        public static void Shutdown()
        {
            foreach (var activity in Activities.AsEnumerable().Reverse().ToList())
            {
                Safely(() => MoveActivity(activity, -1));
            }

            Activities.Clear();
            MainLooper.Clear();
            SynchronizationContext.SetSynchronizationContext(hostContext);
            (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = hostCulture;
        }

        /// <summary>Runs work on a worker thread whose async continuations stay counted in <see cref="PendingWork"/>.</summary>
        public static void RunInBackground(Action work) => Worker.Post(_ => work(), null);

        /// <summary>Delivers a push message to the app's FirebaseMessagingService, on a worker thread as FCM does.</summary>
        public static void DeliverPush(IDictionary<string, string> data)
        {
            var type = AppTypes().First(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t));
            RunInBackground(() =>
            {
                // A new service instance is made for each message, and only OnCreate and
                // OnMessageReceived are called on it, never OnDestroy.
                var service = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(type, true);
                service.OnCreate();
                service.OnMessageReceived(new Firebase.Messaging.RemoteMessage(data));
            });
        }

        /// <summary>The Back key: the top dialog, else the outside activity on top, else the activity's OnBackPressed.</summary>
        public static void Back()
        {
            var dialog = DialogsInSight.LastOrDefault();
            var outside = PendingOutside.LastOrDefault();
            if (dialog != null)
            {
                if (dialog.Cancelable)
                {
                    dialog.Cancel();
                }
            }
            else if (outside != null)
            {
                FinishOutside(outside, Result.Canceled, null);
            }
            else
            {
                CurrentActivity?.OnBackPressed();
            }
        }

        /// <summary>A touch on an options-menu item (or the action bar's home button): the activity, then its fragments, handle it.</summary>
        public static bool SelectOptionsItem(int itemId)
        {
            var activity = CurrentActivity;
            var menu = activity?.OptionsMenu as Menu ?? new Menu(activity);
            var item = menu.FindItem(itemId) ?? (itemId == Android.Resource.Id.Home ? new MenuItem(menu, 0, itemId, 0, "home") : null);
            if (activity == null || item == null)
            {
                return false;
            }

            return activity.OnOptionsItemSelected(item) || AllFragments(activity).Any(f => f.HasOptionsMenu && f.IsResumed && f.OnOptionsItemSelected(item));
        }

        /// <summary>The person finishes an outside activity: with <paramref name="file"/> a camera writes it, a gallery picks it.</summary>
        public static void FinishOutside(Launch launch, bool ok, string file)
        {
            Intent data = null;
            var output = launch.Intent.Extras?.Get(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
            if (ok && file != null && output != null)
            {
                System.IO.File.Copy(file, FilePath(output), true);
            }
            else if (ok && file != null)
            {
                data = new Intent().SetData(ContentUriForFile("media", System.IO.Path.GetFullPath(file)));
            }

            FinishOutside(launch, ok ? Result.Ok : Result.Canceled, data);
        }

        /// <summary>An outside activity returns: its result reaches the caller, which comes back to the front.</summary>
        public static void FinishOutside(Launch launch, Result resultCode, Intent data)
        {
            lock (Gate)
            {
                if (!PendingOutside.Remove(launch))
                {
                    return;
                }
            }

            if (resultCode == Result.Ok && launch.Intent.Action == Android.Gms.Location.SettingsClient.CheckSettingsAction)
            {
                LocationEnabled = true;
            }

            var top = CurrentActivity;
            if (top != null && top.State == 2 && PendingOutside.Count == 0)
            {
                MoveActivity(top, 3);
            }

            DeliverResult(launch, resultCode, data);
            Refocus();
        }

        // ---- A person's touches ----

        /// <summary>A finger on a view: it gets the focus if it takes it; the touch goes up to the first view that handles it (a list row is an item click).</summary>
        public static void Tap(View view)
        {
            if (view.Focusable && view.FocusableInTouchMode)
            {
                view.RequestFocus();
            }

            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.Parent is ExpandableListView groups && groups.Rows.FirstOrDefault(x => x.Item3 == v) is Tuple<int, int, View> row)
                {
                    if (row.Item2 < 0)
                    {
                        groups.ClickGroup(row.Item1);
                    }
                    else
                    {
                        groups.ClickChild(row.Item1, row.Item2);
                    }

                    return;
                }

                if (v.Parent is AdapterView list && !(list is Spinner))
                {
                    TapRow(list, list.IndexOfChild(v));
                    return;
                }

                // A touch is a down and an up at (0, 0) with no time between them, so long
                // presses, moves and gestures never happen here.
                v.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, 0, 0));
                if (v.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 0, 0, 0)))
                {
                    return;
                }
            }
        }

        /// <summary>Typing replaces a field's text (the first EditText inside a view), one character at a time.</summary>
        public static void TypeText(View view, string text)
        {
            var field = view as TextView ?? Descendants(view).OfType<EditText>().First();
            field.RequestFocus();
            if (field.Text.Length > 0)
            {
                field.Text = string.Empty;
            }

            foreach (var c in text)
            {
                // Text is set anew for each character, so text watchers see every prefix, but no
                // key events or input-method calls are made.
                field.Text += c;
            }
        }

        /// <summary>A touch on a list's row: a spinner's choice, a suggestion, a group, a recycler row, a list item (false when there is no such row).</summary>
        public static bool TapRow(View view, int position)
        {
            var count = view is Spinner s ? s.Adapter?.Count : view is AutoCompleteTextView a ? a.DropDownRows.Count : view is ExpandableListView e ? e.ExpandableListAdapter?.GroupCount
                : view is AndroidX.RecyclerView.Widget.RecyclerView r ? r.Holders.Count : (view as AbsListView)?.Adapter?.Count;
            if (position < 0 || position >= (count ?? 0))
            {
                return false;
            }

            switch (view)
            {
                case Spinner spinner: spinner.SetSelection(position); break;
                case AutoCompleteTextView field: field.PerformCompletion(position); break;
                case ExpandableListView groups: groups.ClickGroup(position); break;
                case AndroidX.RecyclerView.Widget.RecyclerView list: Tap(list.Holders[position].ItemView); break;
                default: ((AbsListView)view).PerformItemClick(((AbsListView)view).GetChildAt(position), position, ((AbsListView)view).Adapter.GetItemId(position)); break;
            }

            return true;
        }

        /// <summary>The person completes the pending sign-in page: Google Sign-In's, else an OAuth (Xamarin.Auth) one; the account's picture is one CityCloud serves.</summary>
        public static void SignIn(string provider, string id, string email, string first, string last)
        {
            var picture = GoogleApisUrl.TrimEnd('/') + "/maps/api/staticmap?size=96x96";
            if (provider == "google")
            {
                var launch = PendingOutside.Last(l => l.Intent.Action == Android.Gms.Auth.Api.SignIn.GoogleSignIn.SignInAction);
                FinishOutside(launch, Result.Ok, Android.Gms.Auth.Api.SignIn.GoogleSignIn.ResultIntent(id, "id-token-" + id, email, first + " " + last, first, last, picture));
                return;
            }

            var page = PendingOutside.Last(l => Xamarin.Auth.Authenticator.FromIntent(l.Intent) != null);
            FinishOutside(page, Result.Canceled, null);
            Xamarin.Auth.Authenticator.FromIntent(page.Intent).OnSucceeded(id, new Dictionary<string, string>
            {
                { "id", id }, { "email", email }, { "first_name", first }, { "last_name", last }, { "picture", picture }, { "provider", provider },
            });
        }

        /// <summary>A touch on a notification: its content intent is sent, an auto-cancel one goes.</summary>
        public static void TapNotification(int id)
        {
            var notification = Notifications[id];
            if (notification.AutoCancel)
            {
                CancelNotification(id);
            }

            notification.ContentIntent?.Send();
        }

        /// <summary>A view's rows as a person sees them: a recycler's holders, the open suggestions, an expandable list's rows, else its children.</summary>
        public static IEnumerable<View> Rows(View view) =>
            view is AndroidX.RecyclerView.Widget.RecyclerView r ? r.Holders.Select(h => h.ItemView)
            : view is AutoCompleteTextView a ? a.DropDownRows
            : view is ExpandableListView e ? e.Rows.Select(x => x.Item3)
            : view is ViewGroup g ? Enumerable.Range(0, g.ChildCount).Select(g.GetChildAt) : Enumerable.Empty<View>();

        /// <summary>A view and its descendants, depth first.</summary>
        public static IEnumerable<View> Descendants(View view) =>
            view == null ? Enumerable.Empty<View>() : new[] { view }.Concat(view is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => Descendants(g.GetChildAt(i))) : Enumerable.Empty<View>());

        /// <summary>Runs the UI queue for a while, as time passes on a phone.</summary>
        public static void RunFor(int millis)
        {
            var end = DateTime.UtcNow.AddMilliseconds(millis);
            // Time here is the host's wall clock: RunFor really waits, with no simulated clock to
            // advance.
            for (double left; (left = (end - DateTime.UtcNow).TotalMilliseconds) > 0;)
            {
                RunPending();
                WaitForWork((int)Math.Min(left, 50) + 1);
            }

            RunPending();
        }

        internal static void BindUiThread()
        {
            MainLooper.Bind();
            SynchronizationContext.SetSynchronizationContext(Ui);
        }

        internal static void Crash(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
            {
                e = e.InnerException;
            }

            Log("E", "AndroidRuntime", "FATAL EXCEPTION: " + e);
            Console.Error.WriteLine("E/AndroidRuntime: FATAL EXCEPTION: " + e);
            lock (Gate)
            {
                Crashes.Add(e);
            }
        }

        // ---- Activities ----

        internal static void RunLaunch(Launch launch)
        {
            var intent = launch.Intent;
            // Implicit intents are matched on action and data scheme only; categories, MIME types
            // and hosts are not compared, and an intent with no match becomes an outside activity.
            var type = intent.Component ?? ResolveActivity(intent, launch.From == null);
            var top = CurrentActivity;
            if (type == null)
            {
                lock (Gate)
                {
                    PendingOutside.Add(launch);
                }

                Refocus();
                return;
            }

            var leaving = new List<Activity>();
            // Only NewTask with ClearTask, ClearTop (with or without SingleTop) and SingleTop are
            // honoured; launch modes and task affinities on the activity's attribute are not read,
            // and all activities share one stack.
            if (intent.Flags.HasFlag(ActivityFlags.NewTask) && intent.Flags.HasFlag(ActivityFlags.ClearTask))
            {
                leaving.AddRange(Activities);
            }
            else if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing) is Activity existing)
            {
                leaving.AddRange(Activities.Skip(Activities.IndexOf(existing) + 1));
                if (intent.Flags.HasFlag(ActivityFlags.SingleTop))
                {
                    leaving.ForEach(a => Safely(() => Remove(a)));
                    existing.PerformNewIntent(intent);
                    Refocus();
                    return;
                }

                leaving.Add(existing);
            }
            else if (intent.Flags.HasFlag(ActivityFlags.SingleTop) && top?.GetType() == type && !top.IsFinishing)
            {
                MoveActivity(top, Math.Min(top.State, 3));
                top.PerformNewIntent(intent);
                Refocus();
                return;
            }

            if (top != null && top.State == 4)
            {
                MoveActivity(top, 3);
            }

            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.Launch = launch;
            var label = type.GetCustomAttribute<ActivityAttribute>()?.Label;
            activity.Title = label != null && label.StartsWith("@") ? ResolveValue(label) : label;
            Activities.Add(activity);
            MoveActivity(activity, 1);
            if (activity.IsFinishing)
            {
                FinishNow(activity);
            }
            else
            {
                MoveActivity(activity, 4);
                Post(() => BuildOptionsMenu(activity));
            }

            leaving.Where(a => a != activity).ToList().ForEach(a => Safely(() => Remove(a)));
            if (top != null && Activities.Contains(top))
            {
                Safely(() =>
                {
                    if (top.IsFinishing)
                    {
                        Remove(top);
                    }
                    else if (top != CurrentActivity && top.State > 2)
                    {
                        MoveActivity(top, 2);
                    }
                });
            }
        }

        internal static void FinishNow(Activity activity)
        {
            if (!Activities.Contains(activity))
            {
                return;
            }

            var wasTop = activity == CurrentActivity;
            if (activity.State == 4)
            {
                MoveActivity(activity, 3);
            }

            Activities.Remove(activity);
            var next = CurrentActivity;
            if (wasTop && next != null && next.State == 2 && PendingOutside.Count == 0)
            {
                MoveActivity(next, 3);
            }

            if (activity.Launch != null)
            {
                DeliverResult(activity.Launch, activity.ResultCode, activity.ResultData);
            }

            if (wasTop)
            {
                Refocus();
            }

            MoveActivity(activity, -1);
        }

        /// <summary>Brings an activity (and its fragments) to a state, step by step in Android's order.</summary>
        internal static void MoveActivity(Activity a, int target)
        {
            var callbacks = Application?.LifecycleCallbacks ?? new Application.IActivityLifecycleCallbacks[0];
            while (a.State >= 0 && a.State < target)
            {
                switch (a.State)
                {
                    case 0:
                        a.State = 1;
                        a.PerformCreate(null);
                        callbacks.ToList().ForEach(c => c.OnActivityCreated(a, null));
                        break;
                    case 1:
                    case 2:
                        a.State = 3;
                        a.PerformStart();
                        callbacks.ToList().ForEach(c => c.OnActivityStarted(a));
                        break;
                    default:
                        a.State = 4;
                        a.PerformResume();
                        DispatchFragments(a);
                        callbacks.ToList().ForEach(c => c.OnActivityResumed(a));
                        break;
                }
            }

            while (a.State > Math.Max(target, 0) || (target < 0 && a.State >= 0))
            {
                switch (a.State)
                {
                    case 4:
                        a.State = 3;
                        a.PerformPause();
                        callbacks.ToList().ForEach(c => c.OnActivityPaused(a));
                        break;
                    case 3:
                        a.State = 2;
                        a.PerformStop();
                        callbacks.ToList().ForEach(c => c.OnActivityStopped(a));
                        break;
                    default:
                        a.State = -1;
                        a.IsFinishing = true;
                        a.PerformDestroy();
                        a.IsDestroyed = true;
                        if (Snackbar?.View.Context == a)
                        {
                            DismissSnackbar(Snackbar);
                        }

                        Dialogs.Where(d => d.Context == a && !(d is PermissionDialog)).ToList().ForEach(d => d.Dismiss());

                        callbacks.ToList().ForEach(c => c.OnActivityDestroyed(a));
                        break;
                }
            }
        }

        private static void Remove(Activity activity)
        {
            Activities.Remove(activity);
            MoveActivity(activity, -1);
        }

        /// <summary>The top activity is resumed unless an outside activity or a permission dialog covers it.</summary>
        private static void Refocus()
        {
            var top = CurrentActivity;
            if (top == null || top.State < 1)
            {
                return;
            }

            if (PendingOutside.Count > 0)
            {
                MoveActivity(top, Math.Min(top.State, 2));
            }
            else if (Dialogs.OfType<PermissionDialog>().Any())
            {
                MoveActivity(top, Math.Min(top.State, 3));
            }
            else if (!top.IsFinishing)
            {
                MoveActivity(top, 4);
            }
        }

        private static void DeliverResult(Launch launch, Result resultCode, Intent data)
        {
            if (launch.RequestCode < 0)
            {
                return;
            }

            if (launch.ResultTarget != null)
            {
                if (launch.ResultTarget.IsAdded)
                {
                    launch.ResultTarget.OnActivityResult(launch.RequestCode, (int)resultCode, data);
                }
            }
            else if (launch.From is Activity caller && caller.State > 0)
            {
                caller.PerformActivityResult(launch.RequestCode, resultCode, data);
            }
        }

        private static void BuildOptionsMenu(Activity activity)
        {
            if (activity.OptionsMenu != null || activity.State < 1)
            {
                return;
            }

            var menu = new Menu(activity);
            activity.OptionsMenu = menu;
            activity.OnCreateOptionsMenu(menu);
            activity.OnPrepareOptionsMenu(menu);
            // Fragments get OnPrepareOptionsMenu but, unlike on Android, not OnCreateOptionsMenu,
            // so fragments add no items of their own here.
            AllFragments(activity).Where(f => f.HasOptionsMenu).ToList().ForEach(f => f.OnPrepareOptionsMenu(menu));
        }

        private static IEnumerable<Type> AppTypes() => Application?.GetType().Assembly.GetTypes() ?? Type.EmptyTypes;

        /// <summary>The app's activity whose intent filter answers an implicit intent (action and data scheme); from another app, only an exported one.</summary>
        private static Type ResolveActivity(Intent intent, bool fromOutside) => AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) &&
            (!fromOutside || t.GetCustomAttribute<ActivityAttribute>()?.Exported == true) &&
            t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action) &&
                (f.DataScheme == null || (intent.Data != null && ResolveValue(f.DataScheme) == intent.Data.Scheme))));

        // ---- Fragments ----

        /// <summary>Brings an activity's fragments to its state (FragmentActivity calls this from its lifecycle methods).</summary>
        internal static void DispatchFragments(Activity activity)
        {
            if (activity is FragmentActivity host)
            {
                DispatchManager(host.SupportFragmentManager);
            }
        }

        internal static void ExecutePending(FragmentManager manager)
        {
            if (HostState(manager) < 1)
            {
                return;
            }

            // Transactions carry only replacements here, and none is kept on a back stack.
            var transactions = manager.Pending.ToList();
            manager.Pending.Clear();
            foreach (var op in transactions.SelectMany(t => t.Replacements))
            {
                foreach (var old in manager.Fragments.Where(f => f.Id == op.Item1 && f != op.Item2))
                {
                    MoveFragment(old, 0);
                    manager.Removed(old);
                }

                if (!manager.Fragments.Contains(op.Item2))
                {
                    manager.Added(op.Item2, op.Item1, op.Item3);
                }
            }

            foreach (var fragment in manager.Fragments)
            {
                MoveFragment(fragment, HostState(manager));
            }
        }

        private static void DispatchManager(FragmentManager manager)
        {
            if (manager != null)
            {
                ExecutePending(manager);
                manager.Fragments.ToList().ForEach(f => MoveFragment(f, HostState(manager)));
            }
        }

        private static int HostState(FragmentManager manager) =>
            Math.Max(0, manager.ParentFragment?.State ?? (manager.Host?.State ?? 0));

        private static IEnumerable<Fragment> AllFragments(Activity activity) =>
            activity is FragmentActivity host ? Tree(host.SupportFragmentManager) : Enumerable.Empty<Fragment>();

        private static IEnumerable<Fragment> Tree(FragmentManager manager) =>
            manager == null ? Enumerable.Empty<Fragment>() : manager.Fragments.SelectMany(f => new[] { f }.Concat(Tree(f.ChildManagerIfAny)));

        private static void MoveFragment(Fragment f, int target)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    case 0:
                        f.State = 1;
                        f.OnAttach(f.Activity);
                        f.OnCreate(null);
                        break;
                    case 1:
                        f.State = 2;
                        CreateView(f);
                        break;
                    case 2:
                        f.State = 3;
                        f.OnStart();
                        break;
                    default:
                        f.State = 4;
                        f.IsResumed = true;
                        f.OnResume();
                        break;
                }

                DispatchManager(f.ChildManagerIfAny);
            }

            while (f.State > target)
            {
                f.State--;
                DispatchManager(f.ChildManagerIfAny);
                switch (f.State)
                {
                    case 3:
                        f.IsResumed = false;
                        f.OnPause();
                        break;
                    case 2:
                        f.OnStop();
                        break;
                    case 1:
                        f.OnDestroyView();
                        (f.View?.Parent as ViewGroup)?.RemoveView(f.View);
                        f.View = null;
                        break;
                    default:
                        f.OnDestroy();
                        f.OnDetach();
                        break;
                }
            }
        }

        private static void CreateView(Fragment f)
        {
            var manager = f.Manager;
            ViewGroup container = null;
            if (f.Id != 0)
            {
                // A missing container throws Java.Lang.Exception here, where Android throws
                // IllegalArgumentException with this message.
                container = (manager.ParentFragment != null ? manager.ParentFragment.View?.FindViewById(f.Id) : manager.Host?.FindViewById(f.Id)) as ViewGroup
                    ?? throw new Java.Lang.Exception($"No view found for id 0x{f.Id:x} ({ResourceName("Id", f.Id)}) for fragment {f.GetType().Name}");
            }

            var view = f.OnCreateView(LayoutInflater.From(f.Activity), container, null);
            f.View = view;
            if (view != null)
            {
                if (view.Parent == null)
                {
                    container?.AddView(view);
                }

                f.OnViewCreated(view, null);
            }

            f.OnActivityCreated(null);
        }

        // ---- Permissions ----

        internal static void AskPermissions(Launch request)
        {
            lock (Gate)
            {
                PermissionRequests.Add(request);
            }

            var missing = request.Permissions.Where(p => CheckPermission(p) != Permission.Granted).ToArray();
            if (missing.Length == 0)
            {
                Post(() => AnswerPermissions(request));
                return;
            }

            // There is no "don't ask again" choice: each request that holds a permission not
            // granted shows this dialog again.
            new PermissionDialog(request, missing).Show();
            Post(Refocus);
        }

        private static void AnswerPermissions(Launch request)
        {
            lock (Gate)
            {
                PermissionRequests.Remove(request);
            }

            var activity = (Activity)request.From;
            var results = request.Permissions.Select(CheckPermission).ToArray();
            if (request.ResultTarget != null && request.ResultTarget.IsAdded)
            {
                request.ResultTarget.OnRequestPermissionsResult(request.RequestCode, request.Permissions, results);
            }
            else if (request.ResultTarget == null && activity.State > 0)
            {
                activity.OnRequestPermissionsResult(request.RequestCode, request.Permissions, results);
            }

            Refocus();
        }

        private static void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Crash(e);
            }
        }

        /// <summary>The system's "Allow … ?" dialog (positive allows, negative or Back denies).</summary>
        private sealed class PermissionDialog : Dialog
        {
            public PermissionDialog(Launch request, string[] missing) : base(request.From)
            {
                TitleText = "Allow " + (Manifest.Label ?? PackageName) + " to use " +
                    string.Join(", ", missing.Select(p => p.Substring(p.LastIndexOf('.') + 1))) + "?";
                Buttons[ButtonPositive] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>("Allow", (s, e) => Answer(request, missing, true));
                Buttons[ButtonNegative] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>("Deny", (s, e) => Answer(request, missing, false));
                CancelAction = () => Answer(request, missing, false);
            }

            private static void Answer(Launch request, string[] missing, bool granted)
            {
                missing.ToList().ForEach(p => SetPermission(p, granted));
                Post(() => AnswerPermissions(request));
            }
        }

        /// <summary>The UI thread's context: continuations go to the main looper; async void methods are counted until they end.</summary>
        private sealed class UiContext : SynchronizationContext
        {
            private int operations;

            public int Operations => Volatile.Read(ref operations);

            public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsUiThread)
                {
                    d(state);
                    return;
                }

                using (var done = new ManualResetEventSlim())
                {
                    Device.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
            public override void OperationStarted() => Interlocked.Increment(ref operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        }

        /// <summary>The device's worker threads (services, FCM): continuations stay on the pool, every piece of work is counted.</summary>
        private sealed class WorkerContext : SynchronizationContext
        {
            private int operations;

            public int Operations => Volatile.Read(ref operations);

            public override void Post(SendOrPostCallback d, object state)
            {
                OperationStarted();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    SetSynchronizationContext(this);
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        Crash(e);
                    }
                    finally
                    {
                        SetSynchronizationContext(null);
                        OperationCompleted();
                    }
                });
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            public override void OperationStarted() => Interlocked.Increment(ref operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        }
    }
}
