// Stand-in for Mono.Android's Android.App: activities, the application, services, dialogs, notifications, manifest attributes.
namespace Android.App
{
    using System;
    using System.Collections.Generic;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using AndroidStandIn;

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    public class Activity : ContextWrapper
    {
        private View focused;

        public Activity()
        {
            Window = new Window(this);
        }

        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Window = new Window(this);
        }

        public Intent Intent { get; set; }

        public Window Window { get; }

        public IWindowManager WindowManager => Device.WindowManager;
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public string Title { get; set; }

        public View CurrentFocus => focused;

        public bool IsFinishing { get; internal set; }

        public bool IsDestroyed { get; internal set; }

        /// <summary>The options menu the runtime built with OnCreateOptionsMenu (null before).</summary>
        internal IMenu OptionsMenu { get; set; }

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal Intent ResultData { get; private set; }

        /// <summary>Where the runtime has brought it: 0 new, 1 created, 2 stopped, 3 started (paused), 4 resumed, -1 destroyed.</summary>
        internal int State { get; set; }

        /// <summary>The StartActivity call that made it (where its result goes).</summary>
        internal Device.Launch Launch { get; set; }

        public void SetTitle(int titleId) => Title = GetString(titleId);
        public virtual void SetContentView(int layoutResID) => SetContentView(Device.Inflate(this, layoutResID, null, false));

        public virtual void SetContentView(View view)
        {
            Window.DecorView.RemoveAllViews();
            Window.DecorView.AddView(view);
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public void RunOnUiThread(Action action) => Device.RunOnUiThread(action);
        public void StartActivityForResult(Intent intent, int requestCode) => Device.StartActivity(this, intent, requestCode, null);
        public void RequestPermissions(string[] permissions, int requestCode) => Device.RequestPermissions(this, permissions, requestCode, null);
        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish() => Device.Finish(this);
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>
        /// This stub leaves the body empty and does not check base calls. Android, unlike it,
        /// throws SuperNotCalledException when an override of OnCreate, OnStart, OnResume, OnPause,
        /// OnStop or OnDestroy skips the base call.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        // Entry points for the device runtime, which plays the system's part in the lifecycle.
        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformSaveInstanceState(Bundle state) => OnSaveInstanceState(state);
        internal void PerformRestoreInstanceState(Bundle state) => OnRestoreInstanceState(state);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal void SetFocus(View view)
        {
            var old = focused;
            if (old == view)
            {
                return;
            }

            focused = view;
            old?.RaiseFocusChange(false);
            view?.RaiseFocusChange(true);
        }
    }

    public class Application : ContextWrapper
    {
        private readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();
        public Application() => Device.Application = this;
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) => Device.Application = this;
        public static Context Context => Device.Application;
        internal IReadOnlyList<IActivityLifecycleCallbacks> LifecycleCallbacks => callbacks.ToArray();

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Add(callback);
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => callbacks.Remove(callback);

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityDestroyed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityStarted(Activity activity);

            void OnActivityStopped(Activity activity);
        }
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    public sealed class ActionBar : Java.Lang.Object
    {
    }

    /// <summary>A dialog window; shown and dismissed through the device's dialog log.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal const int ButtonPositive = -1;
        internal const int ButtonNegative = -2;
        internal const int ButtonNeutral = -3;
        public Dialog(Context context) => Context = context;

        public Context Context { get; }

        public bool IsShowing { get; private set; }

        internal string TitleText { get; set; }

        internal string MessageText { get; set; }

        internal string[] Items { get; set; }

        internal IDialogInterfaceOnClickListener ItemsListener { get; set; }

        internal bool Cancelable { get; set; } = true;

        internal bool CanceledOnTouchOutside { get; set; }

        /// <summary>What canceling (Back) does besides dismissing.</summary>
        internal Action CancelAction { get; set; }

        internal SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons { get; } =
            new SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

        public virtual void SetTitle(int titleId) => TitleText = Context.GetString(titleId);
        public virtual void SetTitle(string title) => TitleText = title;
        public void SetCancelable(bool flag) => Cancelable = flag;
        /// <summary>
        /// This stub only stores the flag. Android's setCanceledOnTouchOutside(true) also makes a
        /// non-cancelable dialog cancelable.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;

        public virtual void Show()
        {
            if (!IsShowing)
            {
                IsShowing = true;
                Device.ShowDialog(this);
            }
        }

        /// <summary>
        /// This stub dismisses the dialog here. Android's hide only makes the dialog invisible,
        /// without dismissing it.
        /// </summary>
        public void Hide() => Dismiss();
        public void Cancel()
        {
            CancelAction?.Invoke();
            Dismiss();
        }

        public void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                Device.DismissDialog(this);
            }
        }

        /// <summary>A touch on list item <paramref name="which"/> (0 and up) or on a button (-1 positive, -2 negative, -3 neutral).</summary>
        internal virtual void Click(int which)
        {
            if (which >= 0)
            {
                ItemsListener?.OnClick(this, which);
                Dismiss();
            }
            else if (Buttons.TryGetValue(which, out var button))
            {
                button.Value?.Invoke(this, new DialogClickEventArgs(which));
                Dismiss();
            }
        }
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message) => MessageText = message;
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => Buttons[ButtonPositive] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);

        public class Builder : AndroidStandIn.DialogBuilder<AlertDialog, Builder>
        {
            public Builder(Context context) : base(context)
            {
            }

            public Builder SetItems(int itemsId, IDialogInterfaceOnClickListener listener) => Step(d =>
            {
                d.Items = Context.Resources.GetStringArray(itemsId);
                d.ItemsListener = listener;
            });

            protected override AlertDialog NewDialog() => new AlertDialog(Context);
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public static ProgressDialog Show(Context context, string title, string message)
        {
            var dialog = new ProgressDialog(context);
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.Show();
            return dialog;
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            Year = year;
            MonthOfYear = monthOfYear;
            DayOfMonth = dayOfMonth;
            Buttons[ButtonPositive] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>("OK", (s, e) => callBack?.Invoke(this, new DateSetEventArgs(Year, MonthOfYear, DayOfMonth)));
            Buttons[ButtonNegative] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>("Cancel", null);
        }

        /// <summary>The date the picker shows (month 0-11, as Android counts).</summary>
        internal int Year { get; set; }

        internal int MonthOfYear { get; set; }

        internal int DayOfMonth { get; set; }

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year;
            MonthOfYear = month;
            DayOfMonth = dayOfMonth;
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; }

            public int MonthOfYear { get; }

            public int DayOfMonth { get; }

            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000,
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            Context = context;
            RequestCode = requestCode;
            Intent = intent;
            Flags = flags;
        }

        internal Context Context { get; }

        internal int RequestCode { get; }

        internal Intent Intent { get; }

        internal PendingIntentFlags Flags { get; }

        private static readonly Dictionary<(int, Type, string, string), PendingIntent> existing = new Dictionary<(int, Type, string, string), PendingIntent>();

        /// <summary>As on Android: an equal intent (target, action and data; extras aside) with the same request code gets the pending intent made before, extras and all, unless UpdateCurrent replaces them.</summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // The key compares only request code, component, action and data. Android's intent
            // equality also compares type, package and categories. A new pending intent replaces
            // the stored one instead of updating its extras in place.
            var key = (requestCode, intent.Component, intent.Action, intent.Data?.ToString());
            lock (existing)
            {
                return existing.TryGetValue(key, out var pending) && !flags.HasFlag(PendingIntentFlags.UpdateCurrent)
                    ? pending : existing[key] = new PendingIntent(context, requestCode, intent, flags);
            }
        }

        /// <summary>
        /// This stub ignores the flags when sending. On Android, a OneShot pending intent is
        /// canceled after its first send, and later sends throw CanceledException.
        /// </summary>
        public void Send() => Device.StartActivity(Context, Intent, -1, null);
    }

    /// <summary>A built notification (what NotificationCompat.Builder gathered).</summary>
    public class Notification : Java.Lang.Object
    {
        internal string ChannelId { get; set; }

        internal int SmallIcon { get; set; }

        internal string Title { get; set; }

        internal string Text { get; set; }

        internal string BigText { get; set; }

        internal bool AutoCancel { get; set; }

        internal PendingIntent ContentIntent { get; set; }

        internal Android.Net.Uri Sound { get; set; }

        internal int Color { get; set; }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
        /// <summary>
        /// This stub replaces a channel with the same id outright. Android keeps the existing
        /// channel and updates only some settings, such as its name and description.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;
        public void Notify(int id, Notification notification) => Device.Notify(id, notification);
        public void Cancel(int id) => Device.CancelNotification(id);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }

        public bool Exported { get; set; }

        public string Icon { get; set; }

        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Name { get; set; }

        public bool NoHistory { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public string Theme { get; set; }

        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Icon { get; set; }

        public string Label { get; set; }

        public string Name { get; set; }

        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }

        public string Name { get; set; }

        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataHost { get; set; }

        public string DataScheme { get; set; }

        public string Icon { get; set; }

        public string Label { get; set; }
    }
}
