// Stand-in for the Google.Android.Material binding: snackbars, the bottom navigation bar, the floating action button.
namespace Google.Android.Material.Snackbar
{
    using System;
    using global::Android.Views;
    using AndroidStandIn;

    public abstract class BaseTransientBottomBar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthLong = 0;
        public const int LengthShort = -1;
        public bool IsShown => Device.Snackbar == this;
        public void Show() => Device.ShowSnackbar((Snackbar)this);
        public void Dismiss() => Device.DismissSnackbar((Snackbar)this);
    }

    public sealed class Snackbar : BaseTransientBottomBar
    {
        private Snackbar(View view, string text, int duration)
        {
            View = view;
            Text = text;
            Duration = duration;
        }

        /// <summary>The view the snackbar was made from.</summary>
        internal View View { get; }

        internal string Text { get; }

        internal int Duration { get; }

        internal string ActionText { get; private set; }

        internal Action<View> Action { get; private set; }

        public static Snackbar Make(View view, int resId, int duration) => Make(view, view?.Resources.GetString(resId), duration);

        /// <summary>
        /// Only a null view is refused here, thrown as Java.Lang.Exception, whereas Material throws
        /// IllegalArgumentException, and does so also when it finds no suitable parent layout above
        /// a non-null view.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) =>
            view == null ? throw new Java.Lang.Exception("No suitable parent found from the given view. Please provide a valid view.") : new Snackbar(view, text, duration);

        public Snackbar SetAction(int resId, Action<View> clickHandler) => SetAction(View.Resources.GetString(resId), clickHandler);

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            ActionText = text;
            Action = clickHandler;
            return this;
        }

        /// <summary>A touch on the action: its handler runs and the snackbar goes.</summary>
        internal void ClickAction()
        {
            Action?.Invoke(View);
            Dismiss();
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    using System;
    using System.Linq;
    using global::Android.Content;
    using global::Android.Util;
    using global::Android.Views;
    using global::Android.Widget;

    public static class LabelVisibilityMode
    {
        public const int LabelVisibilityAuto = -1;
        public const int LabelVisibilitySelected = 0;
        public const int LabelVisibilityLabeled = 1;
        public const int LabelVisibilityUnlabeled = 2;
    }

    public class BottomNavigationView : FrameLayout
    {
        private readonly Menu menu;

        public BottomNavigationView(Context context) : this(context, null)
        {
        }

        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs) => menu = new Menu(context) { Exclusive = true };
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        /// <summary>The bar's items (filled from the menu resource the layout names).</summary>
        public IMenu Menu => menu;
        public int LabelVisibilityMode { get; set; } = -1;

        public int SelectedItemId
        {
            get => menu.Items.FirstOrDefault(i => i.IsChecked)?.ItemId ?? 0;
            set => Select(value);
        }

        /// <summary>A touch on the item with this id (or SelectedItemId set): the listeners decide whether it becomes checked.</summary>
        internal void Select(int itemId)
        {
            var item = menu.FindItem(itemId);
            if (item == null)
            {
                return;
            }

            var args = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, args);
            if (NavigationItemSelected == null || args.Handled)
            {
                item.SetChecked(true);
            }
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    using global::Android.Content;
    using global::Android.Util;
    using global::Android.Widget;

    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context)
        {
        }

        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Google.Android.Material.AppBar
{
    internal static class Placeholder
    {
    }
}

namespace Google.Android.Material.Dialog
{
    internal static class Placeholder
    {
    }
}

namespace Google.Android.Material.Navigation
{
    internal static class Placeholder
    {
    }
}

namespace Google.Android.Material.Tabs
{
    internal static class Placeholder
    {
    }
}
