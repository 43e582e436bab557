/*
 * Shows the about screen for the app. It sets up a toolbar with an up arrow, titles the activity
 * by formatting a string resource with the application name, and shows the version as
 * "versionName.versionCode" read from the package manager. Tapping the legal notices row opens
 * LegalNoticesActivity, and the up arrow finishes the activity.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using BriveRa.Configuration;
using NLog;

namespace BriveRa.Droid.Activities
{
    [Android.App.Activity(Label = "@string/about_xxx", Theme = "@style/AppTheme.NoActionBar")]
    public class AboutActivity : AppCompatActivity
    {
        /// <summary>
        /// Shared by all instances and used only when reading the version code throws.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.about);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            //Set version app name
            var aboutTitleFormat = GetString(Resource.String.about_xxx);
            var applicationName = GetString(Resource.String.application_name);
            // The about_xxx resource is both the activity label and a format string, and its {0}
            // slot receives the application name.
            var aboutActivityTitle = String.Format(aboutTitleFormat, applicationName);
            Title = aboutActivityTitle;

            //Set Version Label
            var textViewVersion = FindViewById<TextView>(Resource.Id.textViewVersion);
            PackageInfo packageInfo = PackageManager.GetPackageInfo(PackageName, 0);
            string versionName = packageInfo.VersionName;
            // Starting at 0 keeps the version label printable when the read below throws.
            long versionCode = 0;
            try
            {
#pragma warning disable CS0618 // Le type ou le membre est obsolète
                versionCode = packageInfo.LongVersionCode;
#pragma warning restore CS0618 // Le type ou le membre est obsolète
            }
            catch(Exception e)
            {
                // Any exception while reading the code is logged, and the label then falls back to
                // a code of 0.
                Log.Error(e, "Erreur dans le LongVersionCode", e.Message);
                versionCode = 0;
            }
            // Example: versionName "2.1" with code 34 gives "2.1.34", and a failed code read gives
            // "2.1.0".
            textViewVersion.Text = string.Format("{0}.{1}", versionName, versionCode);

            //On Legal notices click
            var tableRowLegalNotices = FindViewById<TableRow>(Resource.Id.tableRowLegalNotices);
            tableRowLegalNotices.Click += OnLegalNoticesRowClicked;
        }

        void OnLegalNoticesRowClicked(object sender, EventArgs e)
        {
            var intent = new Android.Content.Intent(this, typeof(Activities.LegalNoticesActivity));
            StartActivity(intent);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the toolbar up arrow enabled in OnCreate, and finishing returns to whichever
            // screen launched this one. Other items return false so they stay unhandled here.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return false;
        }
    }
}
