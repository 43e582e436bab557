/*
 * Asks the user to accept the terms before the app goes on. Two buttons open read-only screens for
 * the privacy policy and the terms of use. The accept button stores the accepted terms version in
 * shared preferences, then resumes MainActivity. It forwards either the request id and local flag
 * that the launching intent carried, or that intent's data URI.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using BriveRa.Configuration;
using AndroidX.AppCompat.App;
using Microsoft.AppCenter.Analytics;
using BriveRa.Data.Repository;
using BriveRa.Models.Orm;
using Android.Util;
using BriveRa.Managers;
using BriveRa.Exceptions.Notifications;
using Android.Content.PM;
using BriveRa.Droid.Utils;
using BriveRa.Exceptions;

namespace BriveRa.Droid.Activities
{
    [Activity(Label = "@string/tos")]
    public class AcceptTosActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.accept_tos_activity);
            Button buttonShowPrivacyPolicy = FindViewById<Button>(Resource.Id.abuttonShowPrivacyPolicy);
            Button buttonShowTos = FindViewById<Button>(Resource.Id.abuttonShowTermOfUse);
            Button buttonAccept = FindViewById<Button>(Resource.Id.abuttonAccept);

            buttonShowPrivacyPolicy.Click += delegate
            {
                Intent intent = new Intent(this, typeof(ReadPrivacyPolicyActivity));
                StartActivity(intent);
            };
            buttonShowTos.Click += delegate
            {
                Intent intent = new Intent(this, typeof(ReadTosActivity));
                StartActivity(intent);
            };
            buttonAccept.Click += OnAcceptButtonClicked;
            
        }
        void OnAcceptButtonClicked(object o, System.EventArgs e)
		{
            string preferencesFileName = Resources.GetString(Resource.String.preferences_shared_file_name);
            var sharedPreferences = GetSharedPreferences(preferencesFileName, FileCreationMode.Private);
            string tenantTosVersionPreferenceKey = Resources.GetString(Resource.String.tenant_tos_version);
            int tenantTosVersion = ConfigManager.Instance.Config.TermsOfServiceVersion;
            // Stores the terms version from the tenant configuration under the tenant_tos_version
            // key. Apply writes asynchronously, so the click does not wait on disk.
            sharedPreferences.Edit().PutInt(tenantTosVersionPreferenceKey, tenantTosVersion).Apply();

            var requestId = Intent.GetStringExtra(RequestDetailsActivity.BundleKeyRequestId);
            // When the local flag is missing it defaults to true.
            var isRequestLocal = Intent.GetBooleanExtra(RequestDetailsActivity.BundleKeyIsRequestLocal, true);
            Intent intent = new Intent(this, typeof(MainActivity));
            // SingleTop with ClearTop reuses an existing MainActivity and drops the activities
            // above it instead of stacking a new copy.
            intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);

            // An intent replayed from the recent-apps history forwards nothing, so MainActivity
            // opens without a request or URI.
            if (!Intent.Flags.HasFlag(ActivityFlags.LaunchedFromHistory))
            {
                // Without a request id, the incoming data URI is passed on as it is, even when it
                // is null.
                if (requestId == null)
                {
                    intent.SetData(Intent.Data);
                }
                else
                {
                    intent.PutExtra(RequestDetailsActivity.BundleKeyRequestId, requestId);
                    intent.PutExtra(RequestDetailsActivity.BundleKeyIsRequestLocal, isRequestLocal);
                }
            }

            StartActivity(intent);
            // Finishing removes this screen, so Back from MainActivity does not return to it.
            Finish();
        }
    }
}
