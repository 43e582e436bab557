using System;
using System.Text;
using Android.Content;
using Android.Content.PM;
using Android.App;
using Android.Gms.Extensions;
using BriveRa.Droid.Managers;
using BriveRa.Managers;
using AndroidX.Core.App;
using NLog;
using Firebase.Messaging;
using NotificationManager = BriveRa.Managers.NotificationManager;

namespace BriveRa.Droid.Services
{
    /// <summary>
    /// The Name must match the service declaration in the manifest or EnqueueWork fails.
    /// </summary>
    [Service(Exported = true, Name = "fr.ralvaza.elisecitydev.RegistrationJobIntentService")]
    class RegistrationJobIntentService : JobIntentService
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// All work shares job id 1000, so enqueued requests are serialized in one job.
        /// </summary>
        static int MY_JOB_Service_ID = 1000;

        public static void EnqueueWork(Context context, Intent work)
        {
            Java.Lang.Class clsWork = Java.Lang.Class.FromType(typeof(RegistrationJobIntentService));
            try
            {
                JobIntentService.EnqueueWork(context, clsWork, MY_JOB_Service_ID, work);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Exception: {0}", ex.Message);
            }
        }


        private string _projectNumber;

        private const string BundleKeyGoogleProjectNumber = "GoogleProjectNumber";

        /// <summary>
        /// Each run fetches the FCM token, then registers it with the tenant; any failure turns
        /// notifications off. The work runs on the job's background thread and waits for each
        /// step, so the job ends only once the token is registered.
        /// </summary>
        protected override void OnHandleWork(Intent intent)
        {
            try
            {
                string googleProjectNumber = this.PackageManager.GetApplicationInfo(this.PackageName, PackageInfoFlags.MetaData).MetaData.GetString(BundleKeyGoogleProjectNumber);
                if (string.IsNullOrWhiteSpace(googleProjectNumber))
                {
                    // A missing GoogleProjectNumber metadata entry is rethrown after logging,
                    // ending the work with an exception.
                    throw new ArgumentNullException("Le numéro du projet Google est introuvable dans AndroidManifest.xml");
                }

                this._projectNumber = googleProjectNumber;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Erreur dans le OnHandleIntent.");
                throw;
            }

            try
            {
                // Get a registration token for the application
                Log.Debug("Getting FCM Token...");

                // The token is not deleted first: a fresh token triggers OnNewToken, which would
                // enqueue this work again.
                Java.Lang.Object token = Android.Gms.Tasks.TasksClass.Await(Firebase.Messaging.FirebaseMessaging.Instance.GetToken());

                Log.Trace("FCM Registration Token successfully retrieved: '{0}'.", token);

                try
                {
                    string tenantId = TenantHelper.GetTenantId(this);

                    Log.Info("Registering to notification via PrinetorCloud…");

                    NotificationManager.Instance.RegisterAsync(tenantId, token.ToString()).Wait();

                    Log.Info("Registration to notification successfully done.");
                }
                catch (Exception ex)
                {
                    NotificationManager.Instance.NotificationEnabled = false;
                    Log.Error(ex, "Failed to register to notification hub");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get a registration token");
                NotificationManager.Instance.NotificationEnabled = false;
                return;
            }
        }
    }
}
