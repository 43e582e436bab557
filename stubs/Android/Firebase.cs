// Stand-in for the Firebase Cloud Messaging binding (Firebase.Messaging): the device's token and the
// messaging services the host delivers pushes to.
namespace Firebase.Messaging
{
    using System.Collections.Generic;
    using global::Android.App;
    using AndroidStandIn;

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        internal RemoteMessage(IDictionary<string, string> data) => Data = new Dictionary<string, string>(data);

        public IDictionary<string, string> Data { get; }
    }

    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
        public global::Android.Gms.Tasks.Task GetToken() => global::Android.Gms.Tasks.Task.From(() => Device.FcmToken);
    }
}
