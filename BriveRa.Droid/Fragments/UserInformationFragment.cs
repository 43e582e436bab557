/*
 * Shows and edits the user's first name, last name, email and phone, keeping them in a private
 * shared-preferences file, and lets the user sign in with Google or Twitter to fill the form from
 * a social profile; the Facebook button is hidden. Stored values fill the fields when the view is
 * created. Each field is written back when it loses focus, and all four are offered for saving
 * after a confirmation on pause or from the menu. Google sign-in goes through
 * StartActivityForResult and OnActivityResult into the static GoogleAuthenticator, while Twitter
 * opens an authenticator UI built with this fragment as its callback target. The
 * OnAuthenticationCompleted callbacks fetch the current profile from the account manager and pass
 * it to UpdateForm, which swaps the login section for a logout section and locks the fields the
 * profile filled; the logout dialog reverses this.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Android.Graphics;
using Android.Icu.Util;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using BriveRa.Authentication.Common;
using BriveRa.Authentication.Common.Enums;
using BriveRa.Authentication.Facebook;
using BriveRa.Authentication.Google;
using BriveRa.Authentication.Twitter;
using BriveRa.Configuration;
using BriveRa.Droid.Activities;
using BriveRa.Droid.Adapters;
using BriveRa.Droid.Controls;
using BriveRa.Droid.Utils;
using BriveRa.Models.Validation;
using Google.Android.Material.Snackbar;
using Google.Android.Material.Tabs;
using Java.IO;
using Java.Lang;
using NLog;
using Refractored.Controls;
using Xamarin.Auth;
using IOException = System.IO.IOException;

namespace BriveRa.Droid.Fragments
{
    /// <summary>
    /// Implements the three authentication callback interfaces so each authenticator built in the
    /// click handlers can report back to this same instance.
    /// </summary>
    public class UserInformationFragment : Fragment, IFacebookAuthentication, IGoogleAuthentication, ITwitterAuthentication
    {
        private View _root = null;
        private InformationFieldView _fieldFirstName = null, _fieldLastName = null, _fieldEmail = null, _fieldPhone = null;
        private ImageButton _facebookLoginButton = null;
        private CircleImageView _profileImage;
        private LinearLayout _loginButtonsLinearLayout, _logOutButtonsLinearLayout;
        private LinearLayout _messageSub1LinearLayout;
        private LinearLayout _messageSub2LinearLayout;
        private LinearLayout _messageSub3LinearLayout;
        private View _infoSeparatorView;
        private Button _logOutMediaSocialButton;
        private ImageButton _googleLoginButton;
        private ImageButton _twitterLoginButton;
        private TextView _messageMainTextView;
        private View _baseMenu;
        /// <summary>
        /// Static so OnActivityResult can reach the authenticator made by the latest Google button
        /// click; it stays null until the first click, and each click replaces it.
        /// </summary>
        public static GoogleAuthenticator GoogleAuthenticator;
        private GoogleSignInClient _googleSignInClient;
        private ConfigManager _configManager;
        static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Set before any authenticator UI is built in the click handlers.
            Xamarin.Auth.CustomTabsConfiguration.CustomTabsClosingMessage = null;
            _configManager = ConfigManager.Instance;
            string googleId = _configManager.Config.GoogleClientWebId;
            // A comma-separated list used without trimming: a configured value of "a,b" requests
            // two scopes, "a" and "b".
            string[] googleScope = _configManager.Config.GoogleLoginScope.Split(',');
            GoogleSignInOptions.Builder gsoBuilder = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                .RequestEmail()
                .RequestIdToken(googleId);
            foreach (var scope in googleScope)
            {
                gsoBuilder.RequestScopes(new Scope(scope));
            }
            GoogleSignInOptions gso = gsoBuilder.Build();
            // Needs the attached Activity; the same client serves every Google sign-in started
            // from this fragment.
            _googleSignInClient = GoogleSignIn.GetClient(Activity, gso);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _root = inflater.Inflate(Resource.Layout.user_information, container, false);
            _baseMenu = Activity.FindViewById(Resource.Id.navigation_bar);
            _messageMainTextView = _root.FindViewById<TextView>(Resource.Id.messageMainTextView);
            _fieldFirstName = _root.FindViewById<InformationFieldView>(Resource.Id.fieldFirstName);
            _fieldLastName = _root.FindViewById<InformationFieldView>(Resource.Id.fieldLastName);
            _fieldEmail = _root.FindViewById<InformationFieldView>(Resource.Id.fieldEmail);
            _fieldPhone = _root.FindViewById<InformationFieldView>(Resource.Id.fieldPhone);
            this.HasOptionsMenu = false;

            // Each field commits its own preference key as soon as it loses focus, independent of
            // the save dialog.
            _fieldFirstName.OnFocusOut += SaveUserInformationFirstName;
            _fieldLastName.OnFocusOut += SaveUserInformationLastName;
            _fieldEmail.OnFocusOut += SaveUserInformationEmail;
            _fieldPhone.OnFocusOut += SaveUserInformationPhone;

            _logOutMediaSocialButton = _root.FindViewById<Button>(Resource.Id.disconnectFromMediaButton);
            _logOutMediaSocialButton.SetAllCaps(false);
            _logOutMediaSocialButton.SetTextColor(Color.White);

            _facebookLoginButton = _root.FindViewById<ImageButton>(Resource.Id.facebookLoginButton);
            // The Facebook button is hidden and gets no click handler, so only Google and Twitter
            // sign-in start from this view.
            _facebookLoginButton.Visibility = ViewStates.Gone;

            _googleLoginButton = _root.FindViewById<ImageButton>(Resource.Id.googleLoginButton);
            _googleLoginButton.Click += OnGoogleLoginButtonClicked;

            _twitterLoginButton = _root.FindViewById<ImageButton>(Resource.Id.twitterLoginButton);
            _twitterLoginButton.Click += OnTwitterLoginButtonClicked;

            _logOutMediaSocialButton.Click += OnDisconnectFromMediaButtonClicked;

            _loginButtonsLinearLayout = _root.FindViewById<LinearLayout>(Resource.Id.loginButtons);
            _profileImage = _root.FindViewById<CircleImageView>(Resource.Id.profileImage);

            _logOutButtonsLinearLayout = _root.FindViewById<LinearLayout>(Resource.Id.logout);
            _messageSub1LinearLayout = _root.FindViewById<LinearLayout>(Resource.Id.messageSub1LinearLayout);
            _messageSub2LinearLayout = _root.FindViewById<LinearLayout>(Resource.Id.messageSub2LinearLayout);
            _messageSub3LinearLayout = _root.FindViewById<LinearLayout>(Resource.Id.messageSub3LinearLayout);
            _infoSeparatorView = _root.FindViewById<View>(Resource.Id.infoSeparatorView);
            // Runs last because it reads and writes the views looked up above.
            LoadStoredUser();
            return _root;
        }

        private void LoadStoredUser()
        {
            IAccountProfileProvider accountProvider = MainApplication.Current.AccountManager.CurrentAccountProfileProvider;
            if (accountProvider != null)
            {
                // Prefill runs before UpdateForm, so profile values overwrite the stored ones for
                // every field the profile supplies.
                PrefillWithAvailableUserInformation();
                UpdateForm(accountProvider.GetAccountProfile());
            }
            else
            {
                // No signed-in provider: the logout section is hidden and the form shows only the
                // stored values.
                _logOutButtonsLinearLayout.Visibility = ViewStates.Gone;
                PrefillWithAvailableUserInformation();
            }
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // The values are logging arguments, so logging does not fail when data is null.
            Log.Debug("{0} onActivityResult:{1}:{2}:{3}", Tag, requestCode, resultCode, data);

            // Only the Google sign-in request is handled; any other request code just reaches the
            // base class and the log.
            if (requestCode == Constants.GoogleSignIn)
            {
                try
                {
                    var result = Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
                    if (result.Status.IsSuccess)
                    {
                        var user = new Common.Authentication.Google.AndroidUser
                        {
                            DisplayName = result.SignInAccount.DisplayName,
                            Email = result.SignInAccount.Email,
                            FamilyName = result.SignInAccount.FamilyName,
                            GivenName = result.SignInAccount.GivenName,
                            Id = result.SignInAccount.Id,
                            IdToken = result.SignInAccount.IdToken,
                            PhotoUrl = result.SignInAccount.PhotoUrl?.ToString()
                        };
                        // OnGoogleLoginButtonClicked creates GoogleAuthenticator with this
                        // fragment as its target before the sign-in intent starts.
                        GoogleAuthenticator.OnAuthenticationCompleted(result.SignInAccount.IdToken, user);
                    }
                    else
                    {
                        Log.Error("Could retrieve the user infos from google. Access was probably denied, is the ClientID valid ?");
                        Log.Error(result.Status.StatusMessage ?? result.Status.StatusCode.ToString());
                        Snackbar.Make(_baseMenu, Resource.String.AUTHENTICATION_FAILED, Snackbar.LengthLong).Show();
                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception, including one thrown while reading the result, goes through
                    // the same failure path the other providers use, so the snackbar shows.
                    OnAuthenticationFailed(ex.Message, ex);
                }
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // Register foreground broadcast receiver on resume
            MainApplication.Current.RegisterForegroundBroadcastReceiver(Activity, _baseMenu);
        }

        public override void OnPause()
        {
            // Saving runs before base.OnPause. SaveUserInformation only shows its confirmation
            // when a field differs from the stored values.
            SaveUserInformation();
            base.OnPause();

            // Unregister current foreground broadcast receiver
            MainApplication.Current.UnregisterForegroundBroadcastReceiver();
        }

        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            // Cleared first, so repeated preparations never stack more than one save item.
            menu.Clear();
            var menuItemSavePerson = menu.Add(Resource.String.SAVE_USER_INFORMATION);
            menuItemSavePerson.SetIcon(Resource.Drawable.checked_icon);
            menuItemSavePerson.SetShowAsAction(ShowAsAction.Always);
            base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Hides the keyboard before the dialog. Selecting any item, not only the save item,
            // opens this confirmation.
            Tools.HideKeyboard(Activity.CurrentFocus);
            var builder = new AlertDialog.Builder(Context);
            builder.SetMessage(Resource.String.QUESTION_SAVE_USER_INFO);
            builder.SetPositiveButton(Resource.String.YES, (o, e) =>
            {
                // SaveUserInformation asks a second time, but only if the fields still differ from
                // what is stored.
                SaveUserInformation();
            });
            builder.SetNegativeButton(Resource.String.CANCEL, (o, e) => { });
            builder.Show();
            return base.OnOptionsItemSelected(item);
        }
        /// <summary>
        /// The token itself is not used: the profile is fetched again from the account manager, and
        /// a null result leaves the form unchanged.
        /// </summary>
        public async void OnAuthenticationCompleted(FacebookOAuthToken token)
        {
            UpdateForm(await GetAccountProfileAsync());
        }

        public async void OnAuthenticationCompleted(GoogleOAuthToken token)
        {
            UpdateForm(await GetAccountProfileAsync());
        }

        public async void OnAuthenticationCompleted(TwitterOAuthToken token)
        {
            UpdateForm(await GetAccountProfileAsync());
        }

        /// <summary>
        /// The message is compared exactly; any other text, including an exception message passed
        /// from OnActivityResult, shows the snackbar.
        /// </summary>
        public void OnAuthenticationFailed(string message, System.Exception exception)
        {
            // Do not display snackbar when user cancel permission request
            if (message != "OAuth Error = Permissions+error")
            {
                Snackbar.Make(_baseMenu, Resource.String.AUTHENTICATION_FAILED, Snackbar.LengthLong).Show();
            }
        }

        public void OnAuthenticationCanceled()
        {
        }

        /// <summary>
        /// A key that has never been stored reads as an empty string, so a first run shows four
        /// empty fields.
        /// </summary>
        private void PrefillWithAvailableUserInformation()
        {
            string preferencesKey = Resources.GetString(Resource.String.user_information_file);
            var prefs = Activity.GetSharedPreferences(preferencesKey, FileCreationMode.Private);
            string firstNamePreferencesKey = Resources.GetString(Resource.String.user_information_file_first_name);
            string lastNamePreferencesKey = Resources.GetString(Resource.String.user_information_file_last_name);
            string emailPreferencesKey = Resources.GetString(Resource.String.user_information_file_email);
            string phonePreferencesKey = Resources.GetString(Resource.String.user_information_file_phone);

            string firstName = prefs.GetString(firstNamePreferencesKey, string.Empty);
            _fieldFirstName.Content = firstName;

            string lastName = prefs.GetString(lastNamePreferencesKey, string.Empty);
            _fieldLastName.Content = lastName;

            string email = prefs.GetString(emailPreferencesKey, string.Empty);
            _fieldEmail.Content = email;

            string phone = prefs.GetString(phonePreferencesKey, string.Empty);
            _fieldPhone.Content = phone;
        }

        /// <summary>
        /// The values are captured now, so the dialog saves what the fields held when it was
        /// opened, even if they change before the answer.
        /// </summary>
        private void SaveUserInformation()
        {
            string preferencesKey = Resources.GetString(Resource.String.user_information_file);
            var prefs = Context.GetSharedPreferences(preferencesKey, FileCreationMode.Private);
            // The editor only gathers changes; nothing reaches storage unless Commit runs in the
            // positive-button handler.
            var editor = prefs.Edit();

            string firstName = _fieldFirstName.Content;
            string lastName = _fieldLastName.Content;
            string email = _fieldEmail.Content;
            string phone = _fieldPhone.Content;
            // The keys are read now too: the answer can come after this fragment has left.
            string firstNamePreferencesKey = Resources.GetString(Resource.String.user_information_file_first_name);
            string lastNamePreferencesKey = Resources.GetString(Resource.String.user_information_file_last_name);
            string emailPreferencesKey = Resources.GetString(Resource.String.user_information_file_email);
            string phonePreferencesKey = Resources.GetString(Resource.String.user_information_file_phone);

            AlertDialog.Builder builder = new AlertDialog.Builder(Context);
            builder.SetMessage(Resource.String.QUESTION_SAVE_USER_INFO);
            builder.SetPositiveButton(Resource.String.YES, (o, e) =>
            {
                editor.PutString(firstNamePreferencesKey, firstName);
                editor.PutString(lastNamePreferencesKey, lastName);
                editor.PutString(emailPreferencesKey, email);
                editor.PutString(phonePreferencesKey, phone);

                // A non-blank email that the validator rejects blocks the whole save, and none of
                // the four values is committed. A blank or whitespace-only email passes.
                if (!string.IsNullOrWhiteSpace(email) && !Validator.IsEmailValid(email))
                {
                    Snackbar.Make(_baseMenu, Resource.String.EMAIL_BAD_FORMAT, Snackbar.LengthLong).Show();
                }
                else
                {
                    // Commit writes synchronously and returns false on failure, which is the case
                    // the snackbar reports.
                    if (!editor.Commit())
                    {
                        Snackbar.Make(_baseMenu, Resource.String.SAVED_USER_INFORMATION_FAILED, Snackbar.LengthLong).Show();
                    }
                }
            });
            // Asked only when a field differs from what is stored, as each field is also kept when
            // it loses focus.
            if (CompareUnsavedData())
                builder.Show();
        }

        /// <summary>
        /// Focus-out handler that commits only the first-name key, with no validation, so an
        /// emptied field overwrites a stored name with an empty string.
        /// </summary>
        public void SaveUserInformationFirstName(object sender, EventArgs e)
        {
            string preferencesKey = Resources.GetString(Resource.String.user_information_file);

            var prefs = Context.GetSharedPreferences(preferencesKey, FileCreationMode.Private);
            var editor = prefs.Edit();

            string firstName = _fieldFirstName.Content;

            string firstNamePreferencesKey = Resources.GetString(Resource.String.user_information_file_first_name);

            editor.PutString(firstNamePreferencesKey, firstName);

            if (!editor.Commit())
            {
                Snackbar.Make(_baseMenu, Resource.String.SAVED_USER_INFORMATION_FAILED, Snackbar.LengthLong).Show();
            }
        }

        /// <summary>
        /// Works like the first-name handler, for the last-name key.
        /// </summary>
        public void SaveUserInformationLastName(object sender, EventArgs e)
        {
            string preferencesKey = Resources.GetString(Resource.String.user_information_file);

            var prefs = Context.GetSharedPreferences(preferencesKey, FileCreationMode.Private);
            var editor = prefs.Edit();

            string lastName = _fieldLastName.Content;

            string lastNamePreferencesKey = Resources.GetString(Resource.String.user_information_file_last_name);

            editor.PutString(lastNamePreferencesKey, lastName);

            if (!editor.Commit())
            {
                Snackbar.Make(_baseMenu, Resource.String.SAVED_USER_INFORMATION_FAILED, Snackbar.LengthLong).Show();
            }
        }

        /// <summary>
        /// Works like the other focus-out handlers, except that a non-blank email the validator
        /// rejects is not stored and focus returns to the field.
        /// </summary>
        public void SaveUserInformationEmail(object sender, EventArgs e)
        {
            string preferencesKey = Resources.GetString(Resource.String.user_information_file);

            var prefs = Context.GetSharedPreferences(preferencesKey, FileCreationMode.Private);
            var editor = prefs.Edit();

            string email = _fieldEmail.Content;

            string emailPreferencesKey = Resources.GetString(Resource.String.user_information_file_email);

            editor.PutString(emailPreferencesKey, email);

            if (!string.IsNullOrWhiteSpace(email) && !Validator.IsEmailValid(email))
            {
                Snackbar.Make(_baseMenu, Resource.String.EMAIL_BAD_FORMAT, Snackbar.LengthLong).Show();
                // The stored email keeps its previous value while focus stays on the rejected
                // entry.
                _fieldEmail.RequestFocus();
                return;
            }
            else
            {
                if (!editor.Commit())
                {
                    Snackbar.Make(_baseMenu, Resource.String.SAVED_USER_INFORMATION_FAILED, Snackbar.LengthLong).Show();
                }
            }
        }

        /// <summary>
        /// The phone number is stored as typed, without validation.
        /// </summary>
        public void SaveUserInformationPhone(object sender, EventArgs e)
        {
            string preferencesKey = Resources.GetString(Resource.String.user_information_file);

            var prefs = Context.GetSharedPreferences(preferencesKey, FileCreationMode.Private);
            var editor = prefs.Edit();

            string phone = _fieldPhone.Content;

            string phonePreferencesKey = Resources.GetString(Resource.String.user_information_file_phone);

            editor.PutString(phonePreferencesKey, phone);

            if (!editor.Commit())
            {
                Snackbar.Make(_baseMenu, Resource.String.SAVED_USER_INFORMATION_FAILED, Snackbar.LengthLong).Show();
            }
        }

        /// <summary>
        /// Returns true when any of the four fields differs from its stored value, with a missing
        /// key read as empty. The comparison is ordinal and case-sensitive, so "Ann" against a
        /// stored "ann" counts as modified, while an empty field with nothing stored does not.
        /// </summary>
        private bool CompareUnsavedData()
        {
            bool isModified = false;
            string preferencesKey = Resources.GetString(Resource.String.user_information_file);
            var prefs = Activity.GetSharedPreferences(preferencesKey, FileCreationMode.Private);
            string firstNamePreferencesKey = Resources.GetString(Resource.String.user_information_file_first_name);
            string lastNamePreferencesKey = Resources.GetString(Resource.String.user_information_file_last_name);
            string emailPreferencesKey = Resources.GetString(Resource.String.user_information_file_email);
            string phonePreferencesKey = Resources.GetString(Resource.String.user_information_file_phone);

            // Save old value
            string firstName = prefs.GetString(firstNamePreferencesKey, string.Empty);
            string lastName = prefs.GetString(lastNamePreferencesKey, string.Empty);
            string email = prefs.GetString(emailPreferencesKey, string.Empty);
            string phone = prefs.GetString(phonePreferencesKey, string.Empty);

            if (_fieldFirstName.Content != firstName) isModified = true;
            if (_fieldLastName.Content != lastName) isModified = true;
            if (_fieldEmail.Content != email) isModified = true;
            if (_fieldPhone.Content != phone) isModified = true;

            return isModified;
        }


        /// <summary>
        /// A null profile (no provider) leaves the form as it is. All optional sections are hidden
        /// first, then only the logout section is shown again.
        /// </summary>
        private async void UpdateForm(AccountProfile accountProfile)
        {
            if (accountProfile == null)
                return;

            // A null part concatenates as empty, so a profile with first name "Ann" and no last
            // name shows "Ann " here.
            _messageMainTextView.Text = accountProfile.FirstName + " " + accountProfile.LastName;
            _messageMainTextView.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
            // Picks the logout button's glyph and background by provider; any other provider value
            // leaves the button as it was.
            switch (accountProfile.Provider)
            {
                case Provider.Facebook:
                    _logOutMediaSocialButton.SetCompoundDrawablesRelativeWithIntrinsicBounds(Resource.Drawable.facebook_glyph_white, 0, 0, 0);
                    _logOutMediaSocialButton.SetBackgroundColor(Color.ParseColor("#3B5998"));
                    break;
                case Provider.Google:
                    _logOutMediaSocialButton.SetCompoundDrawablesRelativeWithIntrinsicBounds(Resource.Drawable.google_glyph_white, 0, 0, 0);
                    _logOutMediaSocialButton.SetBackgroundColor(Color.ParseColor("#dc4a3d"));
                    break;
                case Provider.Twitter:
                    _logOutMediaSocialButton.SetCompoundDrawablesRelativeWithIntrinsicBounds(Resource.Drawable.twitter_icon, 0, 0, 0);
                    _logOutMediaSocialButton.SetBackgroundColor(Color.ParseColor("#28a1f0"));
                    break;
            }

            _logOutButtonsLinearLayout.Visibility = ViewStates.Gone;
            _loginButtonsLinearLayout.Visibility = ViewStates.Gone;
            _messageSub1LinearLayout.Visibility = ViewStates.Gone;
            _messageSub2LinearLayout.Visibility = ViewStates.Gone;
            _messageSub3LinearLayout.Visibility = ViewStates.Gone;
            _infoSeparatorView.Visibility = ViewStates.Gone;

            _logOutButtonsLinearLayout.Visibility = ViewStates.Visible;
            // Downloads off the UI thread. The form below is filled only after the image fetch
            // finishes or fails.
            Bitmap imageBitmap = await GetImageBitmapFromUrl(accountProfile.Picture);
            _profileImage.SetImageBitmap(imageBitmap);
            string firstName = accountProfile.FirstName;

            // Focus moves forward past each field the profile fills. For example, with a first and
            // last name but no email, focus ends on the email field. Fields filled here are
            // disabled so they cannot be edited. The phone is never taken from the profile and
            // stays editable.
            _fieldFirstName.RequestFocus();
            if (!string.IsNullOrWhiteSpace(firstName))
            {
                _fieldFirstName.Content = firstName;
                _fieldFirstName.Enabled = false;
                _fieldLastName.RequestFocus();
            }
            string lastName = accountProfile.LastName;
            if (!string.IsNullOrWhiteSpace(lastName))
            {
                _fieldLastName.Content = lastName;
                _fieldLastName.Enabled = false;
                _fieldEmail.RequestFocus();
            }
            string email = accountProfile.Email;
            if (!string.IsNullOrWhiteSpace(email))
            {
                _fieldEmail.Content = email;
                _fieldEmail.Enabled = false;
                _fieldPhone.RequestFocus();
            }
        }

        private void OnFacebookLoginButtonClicked(object sender, System.EventArgs e)
        {
            // Requests the "email" scope. The Xamarin.Auth UI starts as a plain activity, so the
            // result arrives through the authenticator's callbacks on this fragment, not through
            // OnActivityResult.
            var facebookAuth = new FacebookAuthenticator(GetString(Resource.String.facebook_app_id), "email", GetString(Resource.String.facebook_redirect_url), this);
            var auth = facebookAuth.GetAuthenticator();
            var intent = auth.GetUI(Context);
            StartActivity(intent);
        }

        private void OnGoogleLoginButtonClicked(object sender, System.EventArgs e)
        {
            // Created before the intent starts so OnActivityResult has a target; because each
            // click replaces it, only the latest authenticator receives a result.
            GoogleAuthenticator = new GoogleAuthenticator(this);
            var signInIntent = _googleSignInClient.SignInIntent;
            StartActivityForResult(signInIntent, Constants.GoogleSignIn);
        }

        private void OnTwitterLoginButtonClicked(object sender, System.EventArgs e)
        {
            // The consumer key, secret and redirect come from string resources. As with Facebook,
            // the result returns through the callbacks on this fragment.
            var twitterAuth = new TwitterAuthenticator(GetString(Resource.String.twitter_consumer_key), GetString(Resource.String.twitter_consumer_secret), GetString(Resource.String.twitter_redirect_url), this);
            var auth = twitterAuth.GetAuthenticator();
            var intent = auth.GetUI(Context);
            StartActivity(intent);
        }

        private async Task<AccountProfile> GetAccountProfileAsync()
        {

            // A null provider gives a null profile, which UpdateForm ignores.
            IAccountProfileProvider accountProviderProfile = await MainApplication.Current.AccountManager.GetAccountProfileFromProvider(true);
            if (accountProviderProfile != null)
            {
                return accountProviderProfile.GetAccountProfile();
            }

            return null;
        }


        private async Task<Bitmap> GetImageBitmapFromUrl(string url)
        {
            // The grey placeholder is decoded first and is what gets returned when the download
            // throws, for example on an unusable url, or when it returns no bytes.
            Bitmap imageBitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.account_grey);

            try
            {
                using (var webClient = new WebClient())
                {
                    var imageBytes = await webClient.DownloadDataTaskAsync(url);
                    if (imageBytes != null && imageBytes.Length > 0)
                    {
                        imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                        // The fill color changes only when bytes were actually downloaded; the
                        // placeholder keeps the current fill.
                        _profileImage.SetFillColorResource(ConstantsOpen311.ColorOrange);
                    }
                }
            }
            catch (System.Exception)
            {
                // Every failure ends in this snackbar and the placeholder bitmap, and the
                // exception is not rethrown to UpdateForm.
                Snackbar.Make(_baseMenu, Resource.String.TEXT_MESSAGE_USER_PICTURE_FAILED, Snackbar.LengthLong).Show();
            }

            return imageBitmap;
        }


        /// <summary>
        /// Nothing changes until the user confirms in the dialog.
        /// </summary>
        private void OnDisconnectFromMediaButtonClicked(object sender, System.EventArgs e)
        {
            var builder = new AlertDialog.Builder(Context);
            builder.SetTitle(Resource.String.QUESTION_LOGOUT);
            builder.SetPositiveButton(Resource.String.YES_MEDIA_SOCIAL, (o, eargs) =>
            {
                // After logout the view returns to the signed-out layout. The field contents are
                // kept, and the phone field, which UpdateForm never disables, needs no
                // re-enabling.
                MainApplication.Current.AccountManager.Logout();
                _fieldFirstName.Enabled = true;
                _fieldLastName.Enabled = true;
                _fieldEmail.Enabled = true;
                _loginButtonsLinearLayout.Visibility = ViewStates.Visible;
                _messageSub1LinearLayout.Visibility = ViewStates.Visible;
                _messageSub2LinearLayout.Visibility = ViewStates.Visible;
                _messageSub3LinearLayout.Visibility = ViewStates.Visible;
                _infoSeparatorView.Visibility = ViewStates.Visible;
                _logOutButtonsLinearLayout.Visibility = ViewStates.Gone;
                _messageMainTextView.Text = GetString(Resource.String.TEXT_MESSAGE_NO_ONNECTED_TO_MEDIA);
                _messageMainTextView.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
                _profileImage.SetImageResource(Resource.Drawable.account_grey);
                _profileImage.SetFillColorResource(Resource.Color.text_grey_light_background);
            });
            builder.SetNegativeButton(Resource.String.CANCEL, (o, eargs) => { });
            builder.Show();
        }
    }
}
