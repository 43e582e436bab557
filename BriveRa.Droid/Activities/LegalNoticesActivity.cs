/*
 * Lists three rows, for legal notices, terms of service and privacy policy, and each row opens
 * GenericWebviewActivity with a title and HTML. The legal notices HTML comes straight from a
 * string resource. The other two pages come from shared HTML templates filled with the configured
 * city name and DPO email. The up arrow finishes the activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using CommonProperties = BriveRa.Common.Properties;
using BriveRa.Configuration;

namespace BriveRa.Droid.Activities
{
    [Android.App.Activity(Label = "@string/legal_notices", Theme = "@style/AppTheme.NoActionBar")]
    public class LegalNoticesActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.legal_notices);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            var tableRowAbout = FindViewById<TableRow>(Resource.Id.tableRowAbout);
            // Each lambda passes its own row id, which OnTableRowSelected switches on to choose
            // the page.
            tableRowAbout.Click += (o, e) => OnTableRowSelected(Resource.Id.tableRowAbout);

            var tableRowTermsOfService = FindViewById<TableRow>(Resource.Id.tableRowTermsOfService);
            tableRowTermsOfService.Click += (o, e) => OnTableRowSelected(Resource.Id.tableRowTermsOfService);

            var tableRowPrivacyPolicy = FindViewById<TableRow>(Resource.Id.tableRowPrivacyPolicy);
            tableRowPrivacyPolicy.Click += (o, e) => OnTableRowSelected(Resource.Id.tableRowPrivacyPolicy);
        }

        /// <summary>
        /// Builds the viewer intent for the chosen row. An id outside the three cases starts the
        /// viewer with no extras.
        /// </summary>
        private void OnTableRowSelected(int viewId)
        {
            Intent intent = new Intent(this, typeof(GenericWebviewActivity));

            switch (viewId)
            {
                case Resource.Id.tableRowAbout:
                    intent.PutExtra(GenericWebviewActivity.BundleKeyTitle, GetString(Resource.String.legal_notices));
                    var legalNoticesContent = GetString(Resource.String.legal_notices_html_content);
                    intent.PutExtra(GenericWebviewActivity.BundleKeyContent, legalNoticesContent);
                    break;
                case Resource.Id.tableRowTermsOfService:
                    intent.PutExtra(GenericWebviewActivity.BundleKeyTitle, GetString(Resource.String.term_of_use));
                    // The template's {0} slot receives the city name and {1} the DPO email, in the
                    // order passed to string.Format below.
                    var tosContent = CommonProperties.Resources.TermsOfServiceHtmlContent;
                    var tosCity = ConfigManager.Instance.Config.CityName;
                    var tosDpoEmail = ConfigManager.Instance.Config.DpoEmail;
                    // string.Format throws FormatException if the template holds an undoubled
                    // literal brace or a slot index above 1.
                    var tosMsg = string.Format(tosContent, tosCity, tosDpoEmail);
                    intent.PutExtra(GenericWebviewActivity.BundleKeyContent, tosMsg);
                    break;
                case Resource.Id.tableRowPrivacyPolicy:
                    intent.PutExtra(GenericWebviewActivity.BundleKeyTitle, GetString(Resource.String.privacy_policy));
                    // The same template and arguments are used by ReadPrivacyPolicyActivity, so
                    // both screens show identical text.
                    var privacyContent = CommonProperties.Resources.PrivacyPolicyHtmlContent;
                    var privacyCity = ConfigManager.Instance.Config.CityName;
                    var privacyDpoEmail = ConfigManager.Instance.Config.DpoEmail;
                    var privacyMsg = string.Format(privacyContent, privacyCity, privacyDpoEmail);
                    intent.PutExtra(GenericWebviewActivity.BundleKeyContent, privacyMsg);
                    break;
            }

            if (intent != null)
            {
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Only the toolbar up arrow is handled, and it finishes the activity. Any other item
        /// returns false.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return false;
        }
    }
}
