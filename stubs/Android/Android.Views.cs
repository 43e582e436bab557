// Stand-in for Mono.Android's Android.Views and Android.Views.InputMethods: the view tree, menus, the window.
namespace Android.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Android.App;
    using Android.Content;
    using Android.Content.Res;
    using Android.Graphics;
    using Android.OS;
    using Android.Util;
    using AndroidStandIn;

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = -2147483648,
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        Start = 8388611,
        End = 8388613,
    }

    [Flags]
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        AdjustResize = 16,
        AdjustPan = 32,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float x;
        private readonly float y;

        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        public MotionEventActions Action { get; }

        /// <summary>
        /// Keeps only action, x and y here; downTime, eventTime and metaState are ignored, whereas
        /// Android's MotionEvent records them.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y);
        public float GetX() => x;
        public float GetY() => y;
    }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        private ViewStates visibility;
        private int measuredWidth;
        private int measuredHeight;
        public View(Context context) => Context = context;

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public Context Context { get; }

        public virtual int Id { get; set; } = NoId;

        public Java.Lang.Object Tag { get; set; }

        public IViewParent Parent { get; internal set; }

        public Resources Resources => Context.Resources;

        public virtual ViewStates Visibility
        {
            get => visibility;
            set => visibility = value;
        }

        public virtual bool Enabled { get; set; } = true;

        public bool Clickable { get; set; }

        public bool Focusable { get; set; }

        public bool FocusableInTouchMode { get; set; }

        public bool Selected { get; set; }

        public bool IsFocused => Owner?.CurrentFocus == this;
        public bool HasFocus => IsFocused || (this is ViewGroup group && group.Children.Any(c => c.HasFocus));
        public IBinder WindowToken => Owner?.Window.Token;

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right { get; private set; }

        public int Bottom { get; private set; }

        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth => measuredWidth;
        public int MeasuredHeight => measuredHeight;

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public int MinimumHeight { get; private set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>The colour given by SetBackgroundColor (or a background resource id given by SetBackgroundResource).</summary>
        internal int? BackgroundColor { get; private set; }

        internal int BackgroundResource { get; private set; }

        /// <summary>The activity whose window shows this view's tree.</summary>
        internal Activity Owner => Context as Activity;

        public bool IsShown
        {
            // A visible view with no parent counts as shown here, unlike Android, which returns
            // false for a view that is not attached to a window.
            get
            {
                for (View v = this; v != null; v = v.Parent as View)
                {
                    if (v.Visibility != ViewStates.Visible)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View RootView
        {
            get
            {
                var v = this;
                while (v.Parent is View p)
                {
                    v = p;
                }

                return v;
            }
        }

        public bool PerformClick()
        {
            OnPerformClick();
            if (Click == null)
            {
                return false;
            }

            Click(this, EventArgs.Empty);
            return true;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch != null && Enabled)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }

            // A lone Up clicks here, and a Down on a clickable view returns false; Android clicks
            // only after a press that began with Down, and it consumes Down on clickable views,
            // even disabled ones.
            if (e.Action == MotionEventActions.Up && Enabled && (Clickable || Click != null))
            {
                if (Focusable && FocusableInTouchMode)
                {
                    RequestFocus();
                }

                return PerformClick();
            }

            return false;
        }

        public bool RequestFocus()
        {
            var owner = Owner;
            // Focusable is not checked here, unlike Android, where a view that is not focusable
            // (or not focusable in touch mode while in touch mode) refuses focus.
            if (owner == null || Visibility != ViewStates.Visible || !Enabled)
            {
                return false;
            }

            owner.SetFocus(this);
            return true;
        }

        public void ClearFocus()
        {
            if (IsFocused)
            {
                Owner.SetFocus(null);
            }
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;
        public virtual void SetBackgroundColor(Color color) => BackgroundColor = color.ToArgb();
        public virtual void SetBackgroundResource(int resid) => BackgroundResource = resid;

        /// <summary>
        /// Empty in this stub; Android cancels the view's running animation.
        /// </summary>
        public void ClearAnimation()
        {
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        /// <summary>
        /// Only records the bounds here; Android's layout also calls onLayout, which places the
        /// children.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
        }

        /// <summary>
        /// Differs from Android's default, which uses the spec size for both AtMost and Exactly:
        /// with a height spec of AtMost 500 and MinimumHeight 48, this stub measures 48 where
        /// Android measures 500.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), Math.Max(MinimumHeight, MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Exactly ? MeasureSpec.GetSize(heightMeasureSpec) : MinimumHeight));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            this.measuredWidth = measuredWidth;
            this.measuredHeight = measuredHeight;
        }

        /// <summary>What a view does on a click before its listeners run (a check box toggles).</summary>
        internal virtual void OnPerformClick()
        {
        }

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;
        internal void RaiseFocusChange(bool hasFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs(true, hasFocus));

        public static class MeasureSpec
        {
            private const int ModeMask = unchecked((int)0xC0000000);
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool handled, bool hasFocus)
            {
                Handled = handled;
                HasFocus = hasFocus;
            }

            public bool Handled { get; set; }

            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public int ChildCount => children.Count;
        internal IReadOnlyList<View> Children => children;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public int IndexOfChild(View child) => children.IndexOf(child);
        public void AddView(View child) => AddView(child, -1, child.LayoutParameters);
        public void AddView(View child, int index) => AddView(child, index, child.LayoutParameters);
        public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        /// <summary>
        /// Throws a plain Java.Lang.Exception, where Android throws IllegalStateException, and an
        /// index past the end appends here, where Android throws IndexOutOfBoundsException.
        /// </summary>
        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.Exception("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }

            child.LayoutParameters = @params ?? child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            child.Parent = this;
            children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
            {
                Detach(view);
            }
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in children)
            {
                Detach(child);
            }

            children.Clear();
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }

            foreach (var child in children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private static void Detach(View view)
        {
            view.Parent = null;
            if (view.HasFocus)
            {
                view.Owner?.SetFocus(null);
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        internal LayoutInflater(Context context) => Context = context;

        public Context Context { get; }

        public static LayoutInflater From(Context context) => (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Device.Inflate(Context, resource, root, attachToRoot);
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        int Size();

        IMenuItem Add(int titleRes);

        IMenuItem Add(string title);

        IMenuItem Add(int groupId, int itemId, int order, int titleRes);

        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem FindItem(int id);

        IMenuItem GetItem(int index);

        void RemoveItem(int id);

        void Clear();
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }

        int GroupId { get; }

        int Order { get; }

        bool IsChecked { get; }

        bool IsCheckable { get; }

        bool IsVisible { get; }

        bool IsEnabled { get; }

        Java.Lang.ICharSequence TitleFormatted { get; }

        IMenuItem SetChecked(bool @checked);

        IMenuItem SetCheckable(bool checkable);

        IMenuItem SetVisible(bool visible);

        IMenuItem SetEnabled(bool enabled);

        IMenuItem SetTitle(int title);

        IMenuItem SetTitle(string title);

        IMenuItem SetIcon(int iconRes);

        void SetShowAsAction(ShowAsAction actionEnum);
    }

    /// <summary>A menu as a list of items (options menus, bottom navigation menus).</summary>
    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        private readonly Context context;
        private readonly List<MenuItem> items = new List<MenuItem>();
        public Menu(Context context) => this.context = context;
        internal IReadOnlyList<MenuItem> Items => items;

        /// <summary>Whether checking one item unchecks the others (bottom navigation).</summary>
        internal bool Exclusive { get; set; }

        public int Size() => items.Count;
        public IMenuItem Add(int titleRes) => Add(0, 0, 0, titleRes);
        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, context.GetString(titleRes));

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(this, groupId, itemId, order, title);
            var index = items.FindIndex(i => i.Order > order);
            items.Insert(index < 0 ? items.Count : index, item);
            return item;
        }

        public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => items[index];
        public void RemoveItem(int id) => items.RemoveAll(i => i.ItemId == id);
        public void Clear() => items.Clear();

        internal void Checked(MenuItem item)
        {
            if (Exclusive)
            {
                items.Where(i => i != item).ToList().ForEach(i => i.SetChecked(false));
            }
        }

        internal MenuItem Item(int id) => items.FirstOrDefault(i => i.ItemId == id);
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        private readonly Menu menu;
        private bool isChecked;

        public MenuItem(Menu menu, int groupId, int itemId, int order, string title)
        {
            this.menu = menu;
            GroupId = groupId;
            ItemId = itemId;
            Order = order;
            Title = title;
        }

        public int ItemId { get; }

        public int GroupId { get; }

        public int Order { get; }

        public string Title { get; private set; }

        public int Icon { get; private set; }

        public ShowAsAction ShowAsAction { get; private set; }

        public bool IsChecked => isChecked;

        public bool IsCheckable { get; private set; }

        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public Java.Lang.ICharSequence TitleFormatted => Title == null ? null : new Java.Lang.String(Title);

        public IMenuItem SetChecked(bool @checked)
        {
            isChecked = @checked;
            if (@checked)
            {
                menu.Checked(this);
            }

            return this;
        }

        public IMenuItem SetCheckable(bool checkable)
        {
            IsCheckable = checkable;
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return this;
        }

        public IMenuItem SetTitle(int title) => SetTitle(Device.GetString(title));

        public IMenuItem SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public IMenuItem SetIcon(int iconRes)
        {
            Icon = iconRes;
            return this;
        }

        public void SetShowAsAction(ShowAsAction actionEnum) => ShowAsAction = actionEnum;
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        public void GetSize(Point outSize)
        {
            outSize.X = Device.DisplayMetrics.WidthPixels;
            outSize.Y = Device.DisplayMetrics.HeightPixels;
        }

        /// <summary>
        /// Copies only the pixel size; Android also fills density, densityDpi and the other fields.
        /// </summary>
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = Device.DisplayMetrics.WidthPixels;
            outMetrics.HeightPixels = Device.DisplayMetrics.HeightPixels;
        }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Activity activity)
        {
            // Here the decor view is the content frame itself; in Android it is the window's top
            // view, with android.R.id.content nested inside it.
            DecorView = new Android.Widget.FrameLayout(activity) { Id = Android.Resource.Id.Content };
        }

        /// <summary>The window's root: the content frame (android.R.id.content) that SetContentView fills.</summary>
        public ViewGroup DecorView { get; }

        internal SoftInput SoftInputMode { get; private set; }

        internal IBinder Token { get; } = new Binder();
        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }
}

namespace Android.Views.InputMethods
{
    using Android.OS;

    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
    }

    public enum ShowFlags
    {
        None = 0,
        Implicit = 1,
        Forced = 2,
    }

    /// <summary>The soft keyboard: only whether it is shown.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal bool KeyboardShown { get; private set; }

        /// <summary>
        /// Reports whether the keyboard flag is set, unlike Android, where it tells whether any
        /// view is currently active for the input method.
        /// </summary>
        public bool IsActive => KeyboardShown;

        /// <summary>
        /// Ignores the token and flags here; Android hides only if the token belongs to the window
        /// that has input focus.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            var wasShown = KeyboardShown;
            KeyboardShown = false;
            return wasShown;
        }

        /// <summary>
        /// Always shows and returns true here; Android returns false when the view is not the one
        /// the input method currently serves.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            KeyboardShown = true;
            return true;
        }
    }
}
