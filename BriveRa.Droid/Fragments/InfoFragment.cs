/*
 * Builds the information screen. It sets the activity title from the formatted app name and shows
 * the Twitter and Facebook rows only when their configured links are non-blank. It also wires the
 * website and about rows and appends a row showing the current tenant id. Row clicks either open
 * the configured link through Tools.StartBrowserIntent or start AboutActivity. The foreground
 * broadcast receiver is registered in OnResume and unregistered in OnPause.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using BriveRa.Droid.Activities;
using BriveRa.Droid.Managers;
using BriveRa.Droid.Utils;
using Net = Android.Net;


namespace BriveRa.Droid.Fragments
{
	internal class InfoFragment : Fragment
	{
		private View _baseMenu;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Container of the hosting activity, passed to the broadcast receiver registration in
			// OnResume.
			_baseMenu = Activity.FindViewById(Resource.Id.frame_container);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_info, container, attachToRoot: false) as TableLayout;
			var formatName = GetString(Resource.String.app_name);
			var cityName = GetString(Resource.String.city_name);
			// app_name is used as a format string that receives city_name as its argument.
			var groupName = String.Format(formatName, cityName);
			Activity.Title = groupName;

			var twitterRow = view.FindViewById<TableRow>(Resource.Id.twitter);
			// The Twitter row keeps the layout's own visibility unless a non-blank link is
			// configured; only then is it made visible and given a click handler. The Facebook row
			// below follows the same rule.
			if (!String.IsNullOrWhiteSpace(Configuration.ConfigManager.Instance.Config.CityTwitterLink))
			{
				twitterRow.Visibility = ViewStates.Visible;
				twitterRow.Click += OnTwitterRowClicked;
			}

			var facebookRow = view.FindViewById<TableRow>(Resource.Id.facebook);
			if (!String.IsNullOrWhiteSpace(Configuration.ConfigManager.Instance.Config.CityFacebookLink))
			{
				facebookRow.Visibility = ViewStates.Visible;
				facebookRow.Click += OnFacebookRowClicked;
			}

			var webRow = view.FindViewById<TableRow>(Resource.Id.siteweb);
			// The website and about rows get their click handlers regardless of configuration.
			webRow.Click += OnWebSiteRowClicked;

			var aboutRow = view.FindViewById<TableRow>(Resource.Id.apropos);
			aboutRow.Click += OnAboutRowClicked;

			// This row is built in code rather than in the layout, with sizes passed through
			// Tools.ToPixel: a height of 48, padding of 16 horizontally and 8 vertically, and a
			// minimum height of 48.
			var rowTenantInfo = new TableRow(Activity)
			{
				LayoutParameters = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent, Tools.ToPixel(48)) // should take 2 lines
			};
			rowTenantInfo.SetPadding(Tools.ToPixel(16), Tools.ToPixel(8), Tools.ToPixel(16), Tools.ToPixel(8));
			rowTenantInfo.SetMinimumHeight(Tools.ToPixel(48));
			var textViewTenantInfo = new TextView(Activity)
			{
				Text = TenantHelper.GetTenantId(Activity),
				LayoutParameters = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
				Gravity = GravityFlags.CenterVertical,
				TextSize = 16
			};
			TextViewCompat.SetTextAppearance(textViewTenantInfo, Resource.Style.MainText);
			rowTenantInfo.AddView(textViewTenantInfo);
			// Added after the rows inflated from the layout, so it appears last in the table.
			view.AddView(rowTenantInfo, new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));

			return view;
		}

		public override void OnResume()
		{
			base.OnResume();
			// Enregistrement pour message inter-fragment.
			MainApplication.Current.RegisterForegroundBroadcastReceiver(Activity, _baseMenu);
		}

		public override void OnPause()
		{
			base.OnPause();
			MainApplication.Current.UnregisterForegroundBroadcastReceiver();
		}

		private void OnTwitterRowClicked(object sender, EventArgs e)
		{
			// The link is read from configuration at click time, not when the view is created.
			Net.Uri twitterIntentUri = Net.Uri.Parse(Configuration.ConfigManager.Instance.Config.CityTwitterLink);
			Tools.StartBrowserIntent(Activity, twitterIntentUri);
		}

		private void OnFacebookRowClicked(object sender, EventArgs e)
		{
			Net.Uri facebookIntentUri = Net.Uri.Parse(Configuration.ConfigManager.Instance.Config.CityFacebookLink);
			Tools.StartBrowserIntent(Activity, facebookIntentUri);
		}

		private void OnWebSiteRowClicked(object sender, EventArgs e)
		{
			Net.Uri webSiteIntentUri = Net.Uri.Parse(Configuration.ConfigManager.Instance.Config.CityWebSiteLink);
			Tools.StartBrowserIntent(Activity, webSiteIntentUri);
		}

		private void OnAboutRowClicked(object sender, EventArgs e)
		{
			StartActivity(new Android.Content.Intent(Activity, typeof(AboutActivity)));
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
		}
	}
}
