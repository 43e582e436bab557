/*
 * Shows caller-supplied HTML in a WebView under a toolbar. Its title and content both come from
 * intent extras set under the two public keys. The up arrow finishes the activity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Content;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace BriveRa.Droid.Activities
{
    [Android.App.Activity(Theme = "@style/AppTheme.NoActionBar")]
    public class GenericWebviewActivity : AppCompatActivity
    {
        /// <summary>
        /// Extra keys shared with callers such as LegalNoticesActivity. Both extras are read once
        /// in OnCreate, and a missing extra yields null.
        /// </summary>
        public static readonly string BundleKeyTitle = "title";
        public static readonly string BundleKeyContent = "content";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.generic_webview);
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            string title = Intent.GetStringExtra(BundleKeyTitle);
            Title = title;
            string content = Intent.GetStringExtra(BundleKeyContent);
            // The content is loaded as an inline document with no base URL, so a '#' or '%' in the
            // HTML is text, not URL syntax; the encoding names its charset.
            FindViewById<WebView>(Resource.Id.webView).LoadDataWithBaseURL(null, content, "text/html", "UTF-8", null);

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
