/*
 * Shows the privacy policy in the shared readtos layout, with its own back arrow instead of an
 * action bar. The HTML template is filled with the configured city name and DPO email, then loaded
 * inline into the WebView.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using BriveRa.Configuration;
using CommonProperties = BriveRa.Common.Properties;

namespace BriveRa.Droid.Activities
{
    [Android.App.Activity(Label = "ReadPrivacyPolicyActivity")]
    public class ReadPrivacyPolicyActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.readtos_html_activity);
            FindViewById<TextView>(Resource.Id.toolTitle).SetText(Resource.String.privacy_policy);
            var backArrow = FindViewById<ImageButton>(Resource.Id.backArrow);
            backArrow.Click += (o, e) => Finish();

            var privacypolicy = CommonProperties.Resources.PrivacyPolicyHtmlContent;
            var openDataCity = ConfigManager.Instance.Config.CityName;
            var dpoMail = ConfigManager.Instance.Config.DpoEmail;
            // {0} receives the city name and {1} the DPO email. A stray brace in the template
            // makes string.Format throw here, inside OnCreate.
            var content = string.Format(privacypolicy, openDataCity, dpoMail);
            FindViewById<WebView>(Resource.Id.webView).LoadDataWithBaseURL(null, content, "text/html", "UTF-8", null);
        }
    }
}
