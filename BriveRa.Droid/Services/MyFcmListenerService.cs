/*
 * Receives FCM data messages, checks their message-kind and message-args fields and builds a
 * localized message text. It then refreshes the named request from the server into the local
 * repository and rebroadcasts message, request id and icon through LocalBroadcastManager. A
 * message that fails validation is logged and dropped. A failed refresh is only logged, and the
 * broadcast still goes out with a null icon. The broadcast action is the package name plus
 * .BROADCAST_NOTIFICATION, and its extras use the BundleKey constants that the broadcast receivers
 * read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.App;

using Android.OS;
using Firebase.Messaging;
using Ralvaza.Open311.Models.Notification;
using Newtonsoft.Json;
using BriveRa.Managers;
using NLog;

namespace BriveRa.Droid.Services
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFcmListenerService : FirebaseMessagingService
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        // Extra keys shared with the broadcast receivers; BundleKeyIcon carries the icon name of
        // the refreshed request.
        public static readonly string BundleKeyRequestId = "requestId";
        public static readonly string BundleKeyTitle = "title";
        public static readonly string BundleKeyMessage = "message";
        public static readonly string BundleKeyIcon = "icon";

        /// <summary>
        /// Entry point du service afin de gérer les notifications.
        /// </summary>
        public override async void OnMessageReceived(RemoteMessage remoteMessage)
        {
            var data = remoteMessage.Data;

            if (!data.ContainsKey("message-kind"))
            {
                Log.Error("Notification reçue mais le type de message n'était pas précisé. Abandon du traitement de la notification.");
                return;
            }

            string messageKindString = data["message-kind"];

            int messageKindNumber = -1;
            // Both checks must pass: "2" is accepted only if 2 is a defined
            // NotificationMessageKind value, while "abc" or an undefined number drops the message.
            if (!(int.TryParse(messageKindString, out messageKindNumber) && Enum.IsDefined(typeof(NotificationMessageKind), messageKindNumber)))
            {
                Log.Error("Notification reçue avec un type de message '{0}' mais celui-ci est inconnu. Abandon du traitement de la notification.", messageKindString);
                return;
            }

            NotificationMessageKind messageKind = (NotificationMessageKind)messageKindNumber;

            // A missing message-args reads as null, which the deserialisation below rejects, so
            // the notification is dropped.
            data.TryGetValue("message-args", out string messageArgsString);
            List<string> messageArgs = null;
            try
            {
                // Expects a JSON array of strings, for example ["x"], which gives one argument.
                messageArgs = JsonConvert.DeserializeObject<List<string>>(messageArgsString);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Erreur lors de la deserialisation de 'message-args'. Abandon du traitement de la notification.");
                return;
            }

            // Every kind except Test needs exactly one argument, because the cases below read
            // messageArgs[0].
            if (messageKind != NotificationMessageKind.Test
                && messageArgs.Count != 1)
            {
                Log.Error("Notification reçue avec le type de message '{0}' ({1}) mais il y a plus d'un argument de message ce qui est incohérent.", Enum.GetName(typeof(NotificationMessageKind), messageKind), messageKind);
                return;
            }

            string message = string.Empty;
            switch (messageKind)
            {
                case NotificationMessageKind.OpenRequestStateChanged:
                    // The single argument is used as the text unchanged.
                    message = messageArgs[0];
                    break;
                case NotificationMessageKind.NewRequestCreated:
                    string newRequestCreatedPattern = this.Resources.GetString(Resource.String.notification_new_request_created);
                    string ward = messageArgs[0];
                    // The argument fills the {0} placeholder of the localized pattern.
                    message = string.Format(newRequestCreatedPattern, ward);
                    break;
                case NotificationMessageKind.Test:
                    message = this.Resources.GetString(Resource.String.notification_ping);
                    break;
                case NotificationMessageKind.RequestCommentCreated:
                    string requestCommentCreatedPattern = this.Resources.GetString(Resource.String.notification_request_comment_created);
                    string requestTitle = messageArgs[0];
                    message = string.Format(requestCommentCreatedPattern, requestTitle);
                    break;
                // Reached only by a kind that is defined in the enum but has no case above.
                default:
                    Log.Warn("Notification reçue avec un type de message ({0}) mais celui-ci est inconnu. Abandon du traitement de la notification.", messageKindNumber);
                    return;
            }

            // A missing request id is only logged; processing goes on and the request lookup gets
            // no id.
            data.TryGetValue("request-id", out string requestId);
            if (string.IsNullOrEmpty(requestId))
            {
                Log.Error("Aucun identifiant de demande Open311 précisé dans la notification.");
            }

            BriveRa.Models.Orm.GeoreportRequest request = null;
            try
            {
                // Fetches the request from the server and stores it in the local repository,
                // returning it so its icon can be passed on.
                request = await GeoreportRequestManager.SynchronizeLocalWithRemote(MainApplication.Current.RequestRepository, requestId)
                                                           .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Erreur lors de la réception de la demande suite à une notification.");
            }

            try
            {
                BroadcastNotification(requestId, message, request?.Icon);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Erreur lors de la diffusion de la notification.");
            }
        }

        // Packs the three values into one bundle; SendBroadcastSync runs every matching registered
        // receiver on this thread before it returns.
        private void BroadcastNotification(string requestId, string message, string icon)
        {
            Intent broadcastIntent = new Intent();
            Bundle bundle = new Bundle();

            bundle.PutString(BundleKeyMessage, message);
            bundle.PutString(BundleKeyRequestId, requestId);
            bundle.PutString(BundleKeyIcon, icon);

            broadcastIntent.PutExtras(bundle);
            // Receivers must register for this exact action to get the message.
            string action = ApplicationContext.PackageName + ".BROADCAST_NOTIFICATION";
            broadcastIntent.SetAction(action);
            AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.GetInstance(this).SendBroadcastSync(broadcastIntent);
        }
    }
}
