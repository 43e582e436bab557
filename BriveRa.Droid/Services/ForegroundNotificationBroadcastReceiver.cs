/*
 * Shows an indefinite snackbar when a notification broadcast arrives, with an action that opens
 * request details for the request id it carries. SnackbarParentView and Context must be set by the
 * code that registers the receiver before any broadcast comes in. The details intent is built from
 * the Context property, not from the context argument of OnReceive.
 */
using System;
using Android.Content;
using Google.Android.Material.Snackbar;
using Android.Views;
using BriveRa.Droid.Activities;
using BriveRa.Managers;
using NLog;

namespace BriveRa.Droid.Services
{
    public class ForegroundNotificationBroadcastReceiver : BroadcastReceiver
    {
        public View SnackbarParentView { get; set; }

        public Context Context { get; set; }

        public override void OnReceive(Context context, Intent intent)
        {
            LogManager.GetCurrentClassLogger().Info("Message de broadcast intercepté par ForegroundNotificationBroadcastReceiver");

            string requestId = intent.GetStringExtra(MyFcmListenerService.BundleKeyRequestId);

            Intent requestDetailsIntent = new Intent(Context, typeof(RequestDetailsActivity));
            requestDetailsIntent.PutExtra(RequestDetailsActivity.BundleKeyIsRequestLocal, true);
            requestDetailsIntent.PutExtra(RequestDetailsActivity.BundleKeyRequestId, requestId);

            // An indefinite snackbar stays until it is dismissed, replaced or its action is
            // tapped.
            Snackbar snackbar = Snackbar.Make(this.SnackbarParentView, Resource.String.notification_message, Snackbar.LengthIndefinite);
            snackbar.SetAction(Resource.String.notification_message_view, (v) =>
            {
                Context.StartActivity(requestDetailsIntent);
            });
            snackbar.Show();
        }
    }
}
