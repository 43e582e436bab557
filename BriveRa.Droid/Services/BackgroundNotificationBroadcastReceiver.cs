/*
 * Turns a broadcast carrying a notification's message and request id into a system notification.
 * It reads the terms-of-service version the user accepted from the app's private shared
 * preferences and compares it with the configured current version. The result decides whether
 * tapping the notification opens request details or the terms screen. On Android O and later it
 * creates the notification channel before posting.
 */
using Android.Content;
using Android.App;
using Android.Media;
using Android.OS;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using BriveRa.Configuration;
using BriveRa.Droid.Activities;

namespace BriveRa.Droid.Services
{
    public class BackgroundNotificationBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // These keys are the ones MyFcmListenerService fills when it rebroadcasts an FCM
            // message.
            string message = intent.GetStringExtra(MyFcmListenerService.BundleKeyMessage);
            string requestId = intent.GetStringExtra(MyFcmListenerService.BundleKeyRequestId);
            string icon = intent.GetStringExtra(MyFcmListenerService.BundleKeyIcon);

            string appPreferenceKey = context.Resources.GetString(Resource.String.app_preference_key);
            var preferences = context.GetSharedPreferences(appPreferenceKey, FileCreationMode.Private);
            string tosAcceptedVersionPreferenceKey = context.Resources.GetString(Resource.String.tos_accepted_version_app_preference_key);
            // Defaults to 0 when nothing was ever accepted, so any current version above 0 sends
            // the tap to the terms screen.
            int acceptedTosVersion = preferences.GetInt(tosAcceptedVersionPreferenceKey, 0);

            int currentTosVersion = ConfigManager.Instance.Config.TermsOfServiceVersion;

            // Example: accepted 2 and current 3 gives false, so the tap opens AcceptTosActivity;
            // accepted 3 or 4 opens RequestDetailsActivity.
            bool hasAcceptedTerms = acceptedTosVersion >= currentTosVersion;

            Intent notificationIntent = null;
            if (hasAcceptedTerms)
            {
                notificationIntent = new Intent(context, typeof(RequestDetailsActivity));
            }
            else
            {
                notificationIntent = new Intent(context, typeof(AcceptTosActivity));
            }

            // Both targets get the same extras, marking the request as local and carrying its id.
            notificationIntent.PutExtra(RequestDetailsActivity.BundleKeyIsRequestLocal, true);
            notificationIntent.PutExtra(RequestDetailsActivity.BundleKeyRequestId, requestId);
            // ClearTop removes any activities above an existing instance of the target, so the tap
            // returns to that instance rather than stacking another copy.
            notificationIntent.AddFlags(ActivityFlags.ClearTop);

            PendingIntent pendingIntent = null;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                // Request code 0 and id 0 below mean each new notification replaces the previous
                // one, and UpdateCurrent gives its pending intent the new request's extras.
                pendingIntent = PendingIntent.GetActivity(context,
                    0,
                    notificationIntent,
                    PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);
            }
            else
            {
                // Below R the pending intent is OneShot instead of Immutable, so it can be sent
                // only once.
                pendingIntent = PendingIntent.GetActivity(context,
                    0,
                    notificationIntent,
                    PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);
            }
            

            string title = context.Resources.GetString(Resource.String.app_name);
            var channelId = context.Resources.GetString(Resource.String.notification_background_channel_id);

            var notificationBuilder = new NotificationCompat.Builder(context, channelId)
                                          .SetSmallIcon(Resource.Drawable.notification_icon)
                                          .SetContentTitle(title)
                                          .SetContentText(message)
                                          .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                                          .SetAutoCancel(true)
                                          .SetContentIntent(pendingIntent)
                                          .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
            // The accent color is only applied from Lollipop on.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                notificationBuilder.SetColor(ContextCompat.GetColor(context, Resource.Color.cerise));
            }
            
            // Channels exist only from O on; creating one again with the same id updates its name
            // and description instead of adding a second channel.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                CreateNotificationChannel(context, channelId);
            }

            Notification notification = notificationBuilder.Build();
            NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);
            notificationManager.Notify(0, notification);
        }

        /// <summary>
        /// Builds the channel's name and description from the same formatted string, with the app
        /// name in its placeholder, at default importance.
        /// </summary>
        private void CreateNotificationChannel(Context context, string channelId)
        {
            string channelDescriptionFormatString = context.Resources.GetString(Resource.String.notification_channel_description_format);
            var title = context.Resources.GetString(Resource.String.app_name);
            var channelDescription = string.Format(channelDescriptionFormatString, title);

            var importance = NotificationImportance.Default;
            var channel = new NotificationChannel(channelId, channelDescription, importance) { Description = channelDescription };
            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
