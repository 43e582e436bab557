/*
 * Hosts the two request lists as tabs: a FragmentTabHost backed by the child fragment manager
 * swaps MyRequestsFragment and FollowedRequestsFragment into the tab panel container. Each tab
 * indicator is inflated from a shared layout holding one text view. On every tab change, all
 * titles are reset to the neutral color, then the current one is set to the primary color.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using static Android.Widget.TabHost;
using Fragment = AndroidX.Fragment.App.Fragment;
using Java.Lang;
using Class = Java.Lang.Class;
using String = Java.Lang.String;
using Color = Android.Graphics.Color;

namespace BriveRa.Droid.Fragments
{
    public class RequestsTabsFragment : Fragment
    {
        private View _root;
        private FragmentTabHost _tabHost;

        /// <summary>
        /// Tags identify each tab within the host; they must differ from one another.
        /// </summary>
        private const string MyRequestsTabTag = "myRequests";

        private const string FollowedRequestsTabTag = "followed";

        [Obsolete]
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _root = inflater.Inflate(Resource.Layout.fragment_tabs_my_requests, container, false);
            _tabHost = (FragmentTabHost)_root.FindViewById(Resource.Id.tabHost);

            // We give the real Activity to the
            // FragmentTabHost from the Android support library, instead of the Fragment itself.
            // Doing this, we're stuck with the FragmentManager from the Support Library,
            // which will allow us to navigate between the two tabs.
            _tabHost.Setup(Activity, ChildFragmentManager, Resource.Id.tabpanelContainer);
            _tabHost.SetBackgroundColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.white)));
            // Tabs are added in this order, so index 0 is My requests and index 1 is Followed.
            // SetSelectedTabColor relies on CurrentTab matching the indicator's child index.
            SetNewTab(_tabHost, MyRequestsTabTag, Resource.String.tab_my_requests, Class.FromType(typeof(MyRequestsFragment)));
            SetNewTab(_tabHost, FollowedRequestsTabTag, Resource.String.tab_followed, Class.FromType(typeof(FollowedRequestsFragment))); 

            _tabHost.TabChanged += OnTabChanged;
            // The handler is attached after the tabs are added, so the initial tab is colored here
            // directly.
            SetSelectedTabColor();

            return _root;
        }

        [Obsolete]
        private void OnTabChanged(object sender, TabChangeEventArgs e)
        {
            // Resets every indicator to the neutral color first, so only the newly current tab
            // ends up highlighted; null children are skipped.
            for (var i = 0; i < _tabHost.TabWidget.ChildCount; i++)
            {
                var child = _tabHost.TabWidget.GetChildTabViewAt(i);
                if (child != null)
                {
                    var title = child.FindViewById<TextView>(Resource.Id.tabsTextView);
                    title.SetTextColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.black10)));
                }
            }
            SetSelectedTabColor();
        }

        [Obsolete]
        private void SetSelectedTabColor()
        {
            // CurrentTab is used as a child index of the tab widget, which holds because each tab
            // contributes exactly one indicator view.
            var tab = _tabHost.TabWidget.GetChildAt(_tabHost.CurrentTab);
            var title = tab.FindViewById<TextView>(Resource.Id.tabsTextView);
            title.SetTextColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.primaryColor)));

        }

        [Obsolete]
        private void SetNewTab(TabHost tabHost, string tag, int title, Java.Lang.Class fragmentClass)
        {
            var spec = tabHost.NewTabSpec(tag);
            spec.SetIndicator(GetTabIndicator(tabHost.Context, title));
            // The host instantiates the given fragment class when the tab is first selected; no
            // arguments bundle is passed.
            _tabHost.AddTab(spec, fragmentClass, null);
        }

        private static View GetTabIndicator(Context context, int title)
        {
            // Inflated without a parent; the tab host attaches the view when the spec is added.
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.tabs_bg, null);
            var tv = (TextView)view.FindViewById(Resource.Id.tabsTextView);
            tv.SetText(title);

            return view;
        }

    }
}
