using Android.App;
using Android.Content;

using Firebase.Messaging;

namespace BriveRa.Droid.Services
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseMessagingService
    {
        // Hands token registration to the job service, since network work should not run inside
        // the messaging callback.
        void notifyTokenRefresh()
        {
            // Fire an Intent to start the registration process using JobIntentService
            Intent intent = new Intent(this, typeof(RegistrationJobIntentService));
            RegistrationJobIntentService.EnqueueWork(this, intent);
        }

        // Runs whenever Firebase issues a new token, including on first install; the token text is
        // written to the system log.
        public override void OnNewToken(string s)
        {
            // Called when a new token is generated.
            Android.Util.Log.Error("NEW_TOKEN", s);
            notifyTokenRefresh();
        }
    }
}
