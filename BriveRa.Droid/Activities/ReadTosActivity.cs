/*
 * Shows the terms of use in the shared readtos layout, with its own back arrow. The HTML template
 * is filled with the configured city name and DPO email, then loaded inline into the WebView.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using CommonProperties = BriveRa.Common.Properties;
using BriveRa.Configuration;
namespace BriveRa.Droid.Activities
{
    [Android.App.Activity(Label = "ReadTosActivity")]
    public class ReadTosActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.readtos_html_activity);

            var backArrow = FindViewById<ImageButton>(Resource.Id.backArrow);
            backArrow.Click += (o, e) => Finish();
            FindViewById<TextView>(Resource.Id.toolTitle).SetText(Resource.String.term_of_use);

            var webview = FindViewById<WebView>(Resource.Id.webView);
            var html = CommonProperties.Resources.TermsOfServiceHtmlContent;
            var openDataCity = ConfigManager.Instance.Config.CityName;
            var dpoMail = ConfigManager.Instance.Config.DpoEmail;
            // {0} receives the city name and {1} the DPO email, matching the arguments
            // LegalNoticesActivity passes for the same template.
            var content = string.Format(html, openDataCity, dpoMail);
            webview.LoadDataWithBaseURL(null, content, "text/html", "UTF-8", null);
        }
    }
}
