// Stand-in for Mono.Android's Android.Widget: text, image and layout views, list views that ask their
// adapters for rows, filters, tabs and toasts.
namespace Android.Widget
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.OS;
    using Android.Text;
    using Android.Util;
    using Android.Views;
    using AndroidStandIn;
    using ICharSequence = Java.Lang.ICharSequence;

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class TextView : View
    {
        private string text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => text;
            set
            {
                var before = text.Length;
                text = value ?? string.Empty;
                TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(text), 0, before, text.Length));
                AfterTextChanged();
            }
        }

        public ICharSequence TextFormatted
        {
            // Android keeps the styling spans of the text, but this stub returns a plain string on
            // get, and a set keeps only the characters and drops any spans.
            get => new Java.Lang.String(text);
            set => Text = value?.ToString();
        }

        public string Hint { get; set; }

        public string Error { get; set; }

        public InputTypes InputType { get; set; } = InputTypes.ClassText;

        public GravityFlags Gravity { get; set; }

        public float TextSize { get; set; } = 14;
        public int CurrentTextColor { get; private set; } = Color.Black;

        public Typeface Typeface { get; private set; }

        internal TypefaceStyle TypefaceStyle { get; private set; }

        internal bool AllCaps { get; private set; }

        internal bool SingleLine { get; private set; }

        internal int TextAppearance { get; set; }

        /// <summary>Compound drawables: resource ids (start, top, end, bottom) or drawables (left, top, right, bottom).</summary>
        internal object[] CompoundDrawables { get; private set; } = new object[4];
        public void SetText(int resid) => Text = Context.GetString(resid);
        public void SetTextColor(Color color) => CurrentTextColor = color;

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
            TypefaceStyle = style;
        }

        public void SetAllCaps(bool allCaps) => AllCaps = allCaps;
        public void SetSingleLine(bool singleLine) => SingleLine = singleLine;

        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom) =>
            CompoundDrawables = new object[] { start, top, end, bottom };

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) =>
            CompoundDrawables = new object[] { left, top, right, bottom };

        /// <summary>Runs after the TextChanged listeners (where Android's own watchers do their after-text work).</summary>
        internal virtual void AfterTextChanged()
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = FocusableInTouchMode = true;
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Focusable = FocusableInTouchMode = true;
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Focusable = FocusableInTouchMode = true;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) => Clickable = true;
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) => Clickable = true;
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Clickable = true;
    }

    public class CheckBox : Button
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public bool Checked { get; set; }

        public void Toggle() => Checked = !Checked;
        internal override void OnPerformClick() => Toggle();
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        /// <summary>What the view shows: a drawable resource id, a Bitmap, a Uri or a Drawable (the last one given).</summary>
        internal object Image { get; private set; }

        internal ScaleType ImageScaleType { get; private set; }

        internal Color? ColorFilter { get; private set; }

        public void SetImageResource(int resId) => Image = resId;
        public void SetImageBitmap(Bitmap bm) => Image = bm;
        public void SetImageURI(Android.Net.Uri uri) => Image = uri;
        public void SetImageDrawable(Drawable drawable) => Image = drawable;

        /// <summary>An image an image loader (Picasso) put in the view: a path, a URL, a File or a Uri.</summary>
        internal void SetLoadedImage(object source) => Image = source;
        /// <summary>
        /// The PorterDuff mode is ignored here and only the color is kept, whereas Android tints
        /// the image by combining the color with that mode.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
        public void SetScaleType(ScaleType scaleType) => ImageScaleType = scaleType;

        public sealed class ScaleType : Java.Lang.Object
        {
            private readonly string name;
            private ScaleType(string name) => this.name = name;
            public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
            public static ScaleType CenterInside { get; } = new ScaleType("CENTER_INSIDE");
            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
            public override string ToString() => name;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) => Clickable = true;
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) => Clickable = true;
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Clickable = true;
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public Orientation Orientation { get; set; }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height) => Weight = weight;

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context) => Orientation = Orientation.Vertical;
        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) => Orientation = Orientation.Vertical;

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context)
        {
        }

        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class TabWidget : LinearLayout
    {
        public TabWidget(Context context) : base(context)
        {
        }

        public TabWidget(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public View GetChildTabViewAt(int index) => GetChildAt(index);
        public int TabCount => ChildCount;
    }

    public class TabHost : FrameLayout
    {
        private readonly List<TabSpec> tabs = new List<TabSpec>();
        private TabWidget tabWidget;
        private int currentTab = -1;

        public TabHost(Context context) : base(context)
        {
        }

        public TabHost(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<TabChangeEventArgs> TabChanged;

        /// <summary>The layout's TabWidget (one is added when the layout has none).</summary>
        public TabWidget TabWidget
        {
            get
            {
                if (tabWidget == null)
                {
                    tabWidget = Find<TabWidget>(this);
                    if (tabWidget == null)
                    {
                        tabWidget = new TabWidget(Context) { Id = TabsId };
                        AddView(tabWidget, 0);
                    }
                }

                return tabWidget;
            }
        }

        public int CurrentTab
        {
            get => currentTab;
            set => SetCurrentTab(value);
        }

        public string CurrentTabTag => currentTab >= 0 && currentTab < tabs.Count ? tabs[currentTab].Tag : null;
        internal IReadOnlyList<TabSpec> Tabs => tabs;

        /// <summary>android.R.id.tabs.</summary>
        internal const int TabsId = 16908307;

        /// <summary>
        /// Setup does nothing in this stub. Android's setup looks for a TabWidget with id
        /// android.R.id.tabs and a content frame, and throws when either is missing. Here the
        /// TabWidget getter finds one on first use, or adds one if there is none.
        /// </summary>
        public void Setup()
        {
        }

        public TabSpec NewTabSpec(string tag) => new TabSpec(tag);

        /// <summary>
        /// This stub accepts a TabSpec with no indicator and never asks for content. Android's
        /// addTab throws when the spec has no indicator, and it also needs a content view, intent
        /// or factory.
        /// </summary>
        public void AddTab(TabSpec tabSpec)
        {
            var index = tabs.Count;
            tabs.Add(tabSpec);
            if (tabSpec.Indicator != null)
            {
                TabWidget.AddView(tabSpec.Indicator);
                tabSpec.Indicator.Click += (s, e) => SetCurrentTab(index);
            }

            if (currentTab == -1)
            {
                SetCurrentTab(0);
            }
        }

        public void SetCurrentTab(int index)
        {
            if (index < 0 || index >= tabs.Count || index == currentTab)
            {
                return;
            }

            currentTab = index;
            OnTabChanged(tabs[index]);
            TabChanged?.Invoke(this, new TabChangeEventArgs(tabs[index].Tag));
        }

        public void SetCurrentTabByTag(string tag) => SetCurrentTab(tabs.FindIndex(t => t.Tag == tag));

        internal virtual void OnTabChanged(TabSpec tab)
        {
        }

        private static T Find<T>(ViewGroup group) where T : View
        {
            foreach (var child in group.Children)
            {
                var found = child as T ?? (child is ViewGroup g ? Find<T>(g) : null);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public class TabSpec : Java.Lang.Object
        {
            internal TabSpec(string tag) => Tag = tag;

            public string Tag { get; }

            internal View Indicator { get; private set; }

            public TabSpec SetIndicator(View view)
            {
                Indicator = view;
                return this;
            }
        }

        public class TabChangeEventArgs : EventArgs
        {
            public TabChangeEventArgs(string tabId) => TabId = tabId;

            public string TabId { get; }
        }
    }

    public class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;

        public AdapterView(Context context) : base(context)
        {
        }

        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
            {
                return false;
            }

            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        /// <summary>Rebuilds the rows from <paramref name="adapter"/>: one GetView call per item, each row a child.</summary>
        internal void FillRows(IListAdapter adapter)
        {
            // Android builds only the rows that fit on screen and passes recycled views as
            // convertView. This stub calls GetView once for every item, with a null convertView
            // each time, and keeps every row as a child.
            RemoveAllViews();
            for (var i = 0; adapter != null && i < adapter.Count; i++)
            {
                var row = adapter.GetView(i, null, this);
                if (row != null)
                {
                    AddView(row);
                }
            }
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public class AbsListView : AdapterView
    {
        private IListAdapter adapter;

        public AbsListView(Context context) : base(context)
        {
        }

        public AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AbsListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public virtual IListAdapter Adapter
        {
            get => adapter;
            set
            {
                Observe(adapter, false);
                adapter = value;
                Observe(adapter, true);
                FillRows(adapter);
            }
        }

        private void Observe(IListAdapter a, bool on)
        {
            if (a is BaseAdapter b)
            {
                if (on)
                {
                    b.Changed += Refill;
                }
                else
                {
                    b.Changed -= Refill;
                }
            }
        }

        private void Refill() => FillRows(adapter);

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h)
            {
            }
        }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context)
        {
        }

        public GridView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public GridView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public int NumColumns { get; set; } = 1;
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public Drawable Divider { get; set; }

        /// <summary>
        /// Ignored by this stub, unlike Android, which stops drawing the divider before footer
        /// views when this is false.
        /// </summary>
        public void SetFooterDividersEnabled(bool footerDividersEnabled)
        {
        }

        /// <summary>
        /// Ignored by this stub, unlike Android, which stops drawing the divider after header views
        /// when this is false.
        /// </summary>
        public void SetHeaderDividersEnabled(bool headerDividersEnabled)
        {
        }
    }

    /// <summary>A two-level list: group rows, and below each expanded group its child rows.</summary>
    public class ExpandableListView : ListView
    {
        private readonly SortedSet<int> expanded = new SortedSet<int>();
        private IExpandableListAdapter adapter;

        public ExpandableListView(Context context) : base(context)
        {
        }

        public ExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ExpandableListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public event EventHandler<GroupExpandEventArgs> GroupExpand;
        public event EventHandler<ChildClickEventArgs> ChildClick;
        public IExpandableListAdapter ExpandableListAdapter => adapter;

        /// <summary>Each row shown, top to bottom: (group, child or -1 for the group row, its view).</summary>
        internal List<Tuple<int, int, View>> Rows { get; } = new List<Tuple<int, int, View>>();

        public void SetAdapter(IExpandableListAdapter adapter)
        {
            if (this.adapter is BaseExpandableListAdapter old)
            {
                old.Changed -= Fill;
            }

            this.adapter = adapter;
            expanded.Clear();
            if (adapter is BaseExpandableListAdapter b)
            {
                b.Changed += Fill;
            }

            Fill();
        }

        /// <summary>
        /// Ignored by this stub. Android draws this drawable beside each group row, or no indicator
        /// when it is null.
        /// </summary>
        public void SetGroupIndicator(Drawable groupIndicator)
        {
        }

        public bool IsGroupExpanded(int groupPosition) => expanded.Contains(groupPosition);

        public bool ExpandGroup(int groupPos)
        {
            if (!expanded.Add(groupPos))
            {
                return false;
            }

            Fill();
            GroupExpand?.Invoke(this, new GroupExpandEventArgs(groupPos));
            return true;
        }

        public bool CollapseGroup(int groupPos)
        {
            if (!expanded.Remove(groupPos))
            {
                return false;
            }

            Fill();
            return true;
        }

        /// <summary>A touch on a group row: it expands or collapses.</summary>
        internal void ClickGroup(int groupPos)
        {
            if (IsGroupExpanded(groupPos))
            {
                CollapseGroup(groupPos);
            }
            else
            {
                ExpandGroup(groupPos);
            }
        }

        /// <summary>A touch on a child row.</summary>
        internal bool ClickChild(int groupPos, int childPos)
        {
            var row = Rows.FirstOrDefault(r => r.Item1 == groupPos && r.Item2 == childPos)?.Item3;
            var args = new ChildClickEventArgs(true, this, row, groupPos, childPos, adapter.GetChildId(groupPos, childPos));
            ChildClick?.Invoke(this, args);
            return ChildClick != null && args.Handled;
        }

        private void Fill()
        {
            RemoveAllViews();
            Rows.Clear();
            var groups = adapter?.GroupCount ?? 0;
            for (var g = 0; g < groups; g++)
            {
                var isExpanded = expanded.Contains(g);
                Add(g, -1, adapter.GetGroupView(g, isExpanded, null, this));
                if (isExpanded)
                {
                    var count = adapter.GetChildrenCount(g);
                    for (var c = 0; c < count; c++)
                    {
                        Add(g, c, adapter.GetChildView(g, c, c == count - 1, null, this));
                    }
                }
            }
        }

        private void Add(int group, int child, View view)
        {
            Rows.Add(Tuple.Create(group, child, view));
            if (view != null)
            {
                AddView(view);
            }
        }

        public class GroupExpandEventArgs : EventArgs
        {
            public GroupExpandEventArgs(int groupPosition) => GroupPosition = groupPosition;

            public int GroupPosition { get; }
        }

        public class ChildClickEventArgs : EventArgs
        {
            public ChildClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, int childPosition, long id)
            {
                Handled = handled;
                Parent = parent;
                ClickedView = clickedView;
                GroupPosition = groupPosition;
                ChildPosition = childPosition;
                Id = id;
            }

            public bool Handled { get; set; }

            public ExpandableListView Parent { get; }

            public View ClickedView { get; }

            public int GroupPosition { get; }

            public int ChildPosition { get; }

            public long Id { get; }
        }
    }

    /// <summary>A drop-down choice: shows the selected item's view; its list rows come from GetDropDownView.</summary>
    public class Spinner : AdapterView
    {
        private ISpinnerAdapter adapter;
        private int selected = InvalidPosition;

        public Spinner(Context context) : base(context)
        {
        }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ISpinnerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                {
                    old.Changed -= Fill;
                }

                adapter = value;
                if (adapter is BaseAdapter b)
                {
                    b.Changed += Fill;
                }

                selected = adapter != null && adapter.Count > 0 ? 0 : InvalidPosition;
                Fill();
            }
        }

        public int SelectedItemPosition => selected;
        public Java.Lang.Object SelectedItem => selected >= 0 ? adapter?.GetItem(selected) : null;

        /// <summary>The rows of the open drop-down list (GetDropDownView for each item).</summary>
        internal List<View> DropDownRows()
        {
            var rows = new List<View>();
            for (var i = 0; adapter != null && i < adapter.Count; i++)
            {
                rows.Add(adapter.GetDropDownView(i, null, this));
            }

            return rows;
        }

        public void SetSelection(int position)
        {
            selected = adapter == null || position < 0 || position >= adapter.Count ? InvalidPosition : position;
            Fill();
        }

        private void Fill()
        {
            RemoveAllViews();
            if (adapter != null && selected >= adapter.Count)
            {
                selected = adapter.Count - 1;
            }

            if (selected >= 0)
            {
                var view = adapter.GetView(selected, null, this);
                if (view != null)
                {
                    AddView(view);
                }
            }
        }
    }

    public class AutoCompleteTextView : EditText
    {
        private IListAdapter adapter;
        private bool blockCompletion;

        public AutoCompleteTextView(Context context) : base(context)
        {
        }

        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AutoCompleteTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                {
                    old.Changed -= OnDataSetChanged;
                }

                adapter = value;
                if (adapter is BaseAdapter b)
                {
                    b.Changed += OnDataSetChanged;
                }
            }
        }

        /// <summary>
        /// Android's setThreshold turns zero or negative values into 1. This setter stores them as
        /// given, so a value of 0 or less makes EnoughToFilter true even for empty text.
        /// </summary>
        public int Threshold { get; set; } = 2;

        public int DropDownWidth { get; set; }

        public bool IsPopupShowing { get; private set; }

        /// <summary>The suggestion rows of the open drop-down (GetView for each item).</summary>
        internal List<View> DropDownRows { get; } = new List<View>();
        public virtual bool EnoughToFilter() => Text.Length >= Threshold;

        public void ShowDropDown()
        {
            DropDownRows.Clear();
            for (var i = 0; adapter != null && i < adapter.Count; i++)
            {
                DropDownRows.Add(adapter.GetView(i, null, null));
            }

            IsPopupShowing = true;
        }

        public void DismissDropDown()
        {
            IsPopupShowing = false;
            DropDownRows.Clear();
        }

        /// <summary>A touch on suggestion <paramref name="position"/>: the text becomes that item, then ItemClick.</summary>
        internal void PerformCompletion(int position)
        {
            var item = adapter.GetItem(position);
            blockCompletion = true;
            Text = ((adapter as IFilterable)?.Filter.ConvertResultToString(item) ?? (ICharSequence)new Java.Lang.String(item?.ToString()))?.ToString();
            blockCompletion = false;
            var row = position < DropDownRows.Count ? DropDownRows[position] : null;
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, row, position, adapter.GetItemId(position)));
            DismissDropDown();
        }

        protected virtual void PerformFiltering(ICharSequence text, int keyCode) => (adapter as IFilterable)?.Filter.InvokeFilter(text);

        internal override void AfterTextChanged()
        {
            if (blockCompletion)
            {
                return;
            }

            if (EnoughToFilter())
            {
                if (adapter is IFilterable)
                {
                    PerformFiltering(new Java.Lang.String(Text), 0);
                }
            }
            else
            {
                DismissDropDown();
            }
        }

        private void OnDataSetChanged()
        {
            if (adapter != null && adapter.Count > 0 && EnoughToFilter() && IsFocused)
            {
                ShowDropDown();
            }
            else
            {
                DismissDropDown();
            }
        }
    }

    public interface IListAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface ISpinnerAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);

        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public interface IExpandableListAdapter : Android.Runtime.IJavaObject
    {
        int GroupCount { get; }

        bool HasStableIds { get; }

        int GetChildrenCount(int groupPosition);

        Java.Lang.Object GetGroup(int groupPosition);

        Java.Lang.Object GetChild(int groupPosition, int childPosition);

        long GetGroupId(int groupPosition);

        long GetChildId(int groupPosition, int childPosition);

        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

        bool IsChildSelectable(int groupPosition, int childPosition);
    }

    public interface IFilterable : Android.Runtime.IJavaObject
    {
        Filter Filter { get; }
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        protected BaseAdapter()
        {
        }

        internal event Action Changed;

        public abstract int Count { get; }

        public virtual bool HasStableIds => false;
        public virtual bool IsEmpty => Count == 0;
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual int GetItemViewType(int position) => 0;
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => Java.Lang.Boxed.Wrap(this[position]);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        protected BaseExpandableListAdapter()
        {
        }

        internal event Action Changed;

        public abstract int GroupCount { get; }

        public abstract bool HasStableIds { get; }

        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    /// <summary>
    /// Filters on a worker thread and publishes on the calling thread's looper (the main one); a new
    /// request drops the requests still waiting.
    /// </summary>
    public abstract class Filter : Java.Lang.Object
    {
        private readonly object gate = new object();
        private long latest;

        protected Filter()
        {
        }

        public void InvokeFilter(string constraint) => InvokeFilter(constraint == null ? null : new Java.Lang.String(constraint));

        public void InvokeFilter(ICharSequence constraint)
        {
            var request = Interlocked.Increment(ref latest);
            var handler = new Handler(Looper.MyLooper() ?? Looper.MainLooper);
            Task.Run(() =>
            {
                lock (gate)
                {
                    if (request != Interlocked.Read(ref latest))
                    {
                        return;
                    }

                    FilterResults results;
                    try
                    {
                        results = PerformFiltering(constraint);
                    }
                    catch (Exception e)
                    {
                        Device.Log("E", "Filter", e.ToString());
                        results = new FilterResults();
                    }

                    handler.Post(() => PublishResults(constraint, results));
                }
            });
        }

        public virtual ICharSequence ConvertResultToString(Java.Lang.Object resultValue) => resultValue == null ? new Java.Lang.String(string.Empty) : new Java.Lang.String(resultValue.ToString());
        protected abstract FilterResults PerformFiltering(ICharSequence constraint);
        protected abstract void PublishResults(ICharSequence constraint, FilterResults results);

        public class FilterResults : Java.Lang.Object
        {
            public Java.Lang.Object Values { get; set; }

            public int Count { get; set; }
        }
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(Context context, string text, ToastLength duration)
        {
            Context = context;
            Text = text;
            Duration = duration;
        }

        internal Context Context { get; }

        internal string Text { get; }

        public ToastLength Duration { get; set; }

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context, context.GetString(resId), duration);
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text, duration);
        /// <summary>As on Android, a toast is shown only from a thread with a looper (here the UI thread).</summary>
        public void Show() => Device.ShowToast(Device.IsUiThread ? this : throw new Java.Lang.Exception("Can't toast on a thread that has not called Looper.prepare()"));
    }
}
