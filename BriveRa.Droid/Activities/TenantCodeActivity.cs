/*
 * Launches the app and picks the tenant. If shared preferences already hold a tenant, it forwards
 * straight to MainActivity. Otherwise, once the typed code reaches the required length, it
 * uppercases the code and resolves it to a tenant id through MultiTenantsManager, then saves that
 * id. When stored requests belong to a different tenant, it unsubscribes notifications, deletes
 * photo files and clears the Photo and Request tables before starting MainActivity. Failures show
 * a snackbar whose retry action reruns the whole check with the same code.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using BriveRa.Common.Exceptions;
using BriveRa.Data.Repository;
using BriveRa.Exceptions.Notifications;
using BriveRa.Managers;
using BriveRa.Droid.Utils;
using Google.Android.Material.Snackbar;
using Java.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using BriveRa.Models.Orm;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using NotificationManager = BriveRa.Managers.NotificationManager;


namespace BriveRa.Droid.Activities
{
    [Activity(Label = "@string/app_name", MainLauncher = true, Icon = "@drawable/application_icon", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/SplashTheme", ConfigurationChanges = ConfigChanges.Orientation)]
    public class TenantCodeActivity : AppCompatActivity
    {
        #region Fields

        /// <summary>
        /// Tag for Android log calls.
        /// </summary>
        private static readonly string Tag = "TenantCodeActivity";

        /// <summary>
        /// Set only after a successful lookup and save, then compared with the tenant of the
        /// locally stored requests.
        /// </summary>
        private string _tenant;
        /// <summary>
        /// The current error snackbar. Each failure replaces it, and the next text change dismisses
        /// it.
        /// </summary>
        private Snackbar _snack;

        #endregion Fields

        #region Override Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            string preferencesFileName = Resources.GetString(Resource.String.preferences_shared_file_name);
            ISharedPreferences sharedPreferences = GetSharedPreferences(preferencesFileName, FileCreationMode.Private);

            string tenantPreferenceKey = Resources.GetString(Resource.String.tenant_key);
            string tenant = sharedPreferences.GetString(tenantPreferenceKey, null);

            // A tenant already chosen skips the input screen, and the return prevents the input
            // layout from being inflated.
            if (tenant != null)
            {
                Intent intent = new Intent(this, typeof(MainActivity));
                StartActivity(intent);
                Finish();
                return;
            }

            // Leaves the launcher splash theme for the dialog theme. This call must come before
            // SetContentView to affect the inflated views.
            SetTheme(Resource.Style.DialogTheme);
            SetContentView(Resource.Layout.tenant_code_input_view);
            this.SetTitle(Resource.String.tenant_code_request_message_activity);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            EditText editText = FindViewById<EditText>(Resource.Id.edittext);
            editText.RequestFocus();
            // Opens the soft keyboard on the field that just took focus.
            Window.SetSoftInputMode(SoftInput.StateVisible);
            editText.TextChanged += OnTenantCodeEditTextTextChanged;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Check which menu item was selected
            if (item.ItemId == Resource.Id.action_validate)
            {
                Log.Debug(Tag, "TenantCodeFragment", "validate menu item selected");
                StartActivity(new Intent(this, typeof(MainActivity)));
            }

            return base.OnOptionsItemSelected(item);
        }

        #endregion Override Methods

        #region Events

        /// <summary>
        /// Runs on every edit, and only text exactly TenantCodeLength long triggers a lookup.
        /// Typing the character that reaches the length starts the check, while one more character
        /// only dismisses the snackbar.
        /// </summary>
        private async void OnTenantCodeEditTextTextChanged(object sender, TextChangedEventArgs e)
        {
            _snack?.Dismiss();

            if (e.Text.ToString().Length == MultiTenantsManager.TenantCodeLength)
            {
                // Uppercasing lets lowercase input match, so "ab12cd" is looked up as "AB12CD".
                var code = e.Text.ToString().ToUpperInvariant();
                Log.Info(Tag, "Code du tenant = " + code + ".");
                Tools.HideKeyboard(CurrentFocus);
                await CheckTenantAndGoToNextActivityAsync(code);
            }
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// Returns true only when both the lookup and the save succeed. The loader shown first is
        /// hidden on each failure path but stays visible on success, since the caller then finishes
        /// the activity. Each exception type picks its snackbar text, and the catch-all shows the
        /// literal word "exception". Retry reruns the check with this same code, not with the
        /// field's current text.
        /// </summary>
        private async Task<bool> TryCheckAndSaveTenantCodeAsync(string code)
        {
            Log.Debug(Tag, Tag, $"Entrée dans {nameof(TryCheckAndSaveTenantCodeAsync)}.");
            var success = false;

            try
            {
                Log.Debug(Tag, "Activation du loader.");
                SetLoaderVisibility(ViewStates.Visible);
                Log.Info(Tag, $"Recherche du tenant pour code '{code}.…");
                var tenantId = await MultiTenantsManager.FindTenantByCodeAsync(code);
                Log.Info(Tag, $"Le code '{code}' correspond au tenant '{tenantId}'.");

                Log.Info(Tag, "Sauvegarde du tenant dans les shared preferences…");
                var prefFileName = Resources.GetString(Resource.String.preferences_shared_file_name);
                var prefs = GetSharedPreferences(prefFileName, FileCreationMode.Private).Edit();
                var tenantPreferenceKey = Resources.GetString(Resource.String.tenant_key);
                prefs.PutString(tenantPreferenceKey, tenantId);
                // Apply saves asynchronously. _tenant is assigned only after the save has been
                // issued.
                prefs.Apply();
                Log.Info(Tag, $"Sauvegarde appliquée.");

                _tenant = tenantId;
                success = true;
            }
            catch (InvalidTenantCodeException exc)
            {
                Log.Error(Tag, exc.Message);
                SetLoaderVisibility(ViewStates.Invisible);
                // LengthIndefinite keeps the message up until retry or the next text change
                // dismisses it.
                _snack = Snackbar.Make(FindViewById(Resource.Id.frame), Resource.String.tenant_code_error, Snackbar.LengthIndefinite)
                    .SetAction(Resource.String.retry, async view => { await CheckTenantAndGoToNextActivityAsync(code); });
                _snack.Show();
            }
            catch (TenantCodeNotFoundException exc)
            {
                Log.Error(Tag, exc.Message);
                SetLoaderVisibility(ViewStates.Invisible);
                _snack = Snackbar.Make(FindViewById(Resource.Id.frame), Resource.String.tenant_code_not_found, Snackbar.LengthIndefinite)
                    .SetAction(Resource.String.retry, async view => { await CheckTenantAndGoToNextActivityAsync(code); });
                _snack.Show();
            }
            catch (Exception exc)
            {
                Log.Error(Tag, exc.Message);
                SetLoaderVisibility(ViewStates.Invisible);
                _snack = Snackbar.Make(FindViewById(Resource.Id.frame), "exception", Snackbar.LengthIndefinite)
                    .SetAction(Resource.String.retry, async view => { await CheckTenantAndGoToNextActivityAsync(code); });
                _snack.Show();
            }

            return success;
        }

        /// <summary>
        /// Stops at once when the check fails, because the snackbar already offers a retry.
        /// Otherwise it reconciles local data with the new tenant and moves on to MainActivity.
        /// </summary>
        private async Task CheckTenantAndGoToNextActivityAsync(string code)
        {
            Log.Debug(Tag, $"Entrée dans {nameof(CheckTenantAndGoToNextActivityAsync)}.");
            if (!await TryCheckAndSaveTenantCodeAsync(code)) return;

            RequestRepository requestRepository = MainApplication.Current.RequestRepository;
            PhotoRepository photoRepository = MainApplication.Current.PhotoRepository;

            (bool found, string tenant) = await MultiTenantsManager.TryFindCurrentTenantAsync(requestRepository);

            // Local data is wiped only when stored requests exist and belong to another tenant.
            // Example: requests saved under tenant A with a new code resolving to B are wiped. No
            // stored requests, or the same tenant, keeps everything.
            if (found && _tenant != tenant)
            {
                Log.Info(Tag, "Le tenant local est différent du nouveau tenant.");
                Log.Info(Tag, "Désabonnement de toutes les demandes…");

                NotificationManager notificationManager = NotificationManager.Instance;

                try
                {
                    // Unsubscribes using the old tenant. A failure is only logged, and the wipe
                    // still goes on.
                    await notificationManager.UnsubscribeToAllTagsAsync(tenant);
                    Log.Info(Tag, "Le désabonnement aux demande a réussi.");
                }
                catch (NotificationTagSubscriptionException exc)
                {
                    Log.Error(Tag, "Le désabonnement aux demandes a échoué. Message de l'exception : '" + exc.Message + "'.\nStack:\n " + exc.StackTrace);
                }

                // The files go first because DeletePhotosFromAppFolder reads their paths from the
                // Photo table, and clearing the table first would leave the files behind.
                await DeletePhotosFromAppFolder();
                Log.Debug(Tag, "Vidage des tables Photo et Request");
                await photoRepository.Clear();
                await requestRepository.Clear();
            }

            Log.Info(Tag, "Démarrage de l'Activity MainActivity…");
            Intent intent = new Intent(this, typeof(MainActivity));
            StartActivity(intent);
            Log.Info(Tag, "Finish() de l'Activity TenantCodeActivity.");
            Finish();
        }

        /// <summary>
        /// Deletes each file whose path the Photo table holds. A false result from File.Delete,
        /// which also occurs for a file that no longer exists, is logged and the loop goes on.
        /// Failures only change the final log line and are never thrown.
        /// </summary>
        private async Task DeletePhotosFromAppFolder()
        {
            Log.Info(Tag, "Suppression des photos liées aux demandes.");
            PhotoRepository photoRepository = MainApplication.Current.PhotoRepository;

            bool noError = true;
            var photos = await photoRepository.FindAll();
            foreach (Photo photo in photos)
            {
                Log.Debug(Tag, $"Suppression de la photo '{photo.Path}'…");

                if (!new File(photo.Path).Delete())
                {
                    noError = false;
                    Log.Error(Tag, $"la suppression de la photo '{photo.Path}' a échoué.");
                }
            }

            string successOrErrors = noError ? "avec succès" : "avec des erreurs";
            Log.Info(Tag, $"La suppression des photos s'est terminée {successOrErrors}.");
        }

        /// <summary>
        /// The progress bar and its info text are always shown or hidden together.
        /// </summary>
        private void SetLoaderVisibility(ViewStates state)
        {
            FindViewById<Android.Widget.ProgressBar>(Resource.Id.progressBar).Visibility = state;
            FindViewById<TextView>(Resource.Id.textViewInfo).Visibility = state;
        }
        #endregion Methods
    }
}
