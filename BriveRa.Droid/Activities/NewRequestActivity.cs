/*
 * Collects a new Open311 service request on one screen and sends it for the tenant named in the
 * launching intent. OnCreate reads the address, coordinates, zoom, icon name and a JSON-serialized
 * service from the intent, then builds a form whose extra fields follow the service's attribute
 * definitions. It also prefills contact fields from shared preferences and downloads a static map
 * picture while the form is built. On a tap of the send button, BuildRequest checks the form and
 * fills the shared _request and _photos, and the request is posted through the tenant's georeport
 * manager. After a successful post, the request, its photos and the map picture are stored
 * locally, and a notification is sent.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.CoordinatorLayout.Widget;
using Ralvaza.Open311.Models.Georeport;
using BriveRa.Authentication.Common;
using BriveRa.Data.Repository;
using BriveRa.Droid.Adapters;
using BriveRa.Droid.Broadcast;
using BriveRa.Droid.Controllers;
using BriveRa.Droid.Managers;
using BriveRa.Droid.Utils;
using BriveRa.Exceptions;
using BriveRa.Managers;
using BriveRa.Models;
using BriveRa.Models.Geo;
using BriveRa.Models.Orm;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Snackbar;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace BriveRa.Droid.Activities
{
    /// <summary>
    /// The screen is locked to portrait, and orientation changes are declared as handled by the
    /// activity, so Android does not recreate it on rotation. The soft keyboard starts hidden.
    /// </summary>
    [Android.App.Activity(Label = "",
                         Theme = "@style/AppTheme.NoActionBar",
                         ConfigurationChanges =
                         Android.Content.PM.ConfigChanges.Orientation,
                         ScreenOrientation =
                         Android.Content.PM.ScreenOrientation.Portrait,
                         WindowSoftInputMode =
                         Android.Views.SoftInput.StateAlwaysHidden)]
    public class NewRequestActivity : AppCompatActivity
    {
        /// <summary>
        /// 1024 × 1024 bytes. CompressPhotoInJpeg halves its target size and starts again whenever
        /// a JPEG reaches this size.
        /// </summary>
        private const int oneMegaOctet = 1048576;

        #region Properties

        /// <summary>
        /// Intent extra names that callers must use. The service extra must hold the JSON form of
        /// an Open311Service, because OnCreate deserializes it with Json.NET.
        /// </summary>
        public static readonly String BundleKeyScreenshot = "screenshot";
        public static readonly String BundleKeyRequestAddress = "requestAddress";
        public static readonly String BundleKeyLatitude = "latitude";
        public static readonly String BundleKeyLongitude = "longitude";
        public static readonly String BundleKeyZoom = "zoom";
        public static readonly String BundleKeyService = "service";
        public static readonly String BundleKeyAttributes = "attribute";
        public static readonly String BundleKeyIcon = "icon";
        public static readonly String BundleKeyTenant = "tenant";
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Picks the georeport manager from GeoreportManagerFactory, both for the locale lookup in
        /// OnCreate and for posting the request.
        /// </summary>
        private string _tenant;
        private string _locale;
        private PhotoSelector _photoSelector;

        private LinearLayout _layoutFields;
        private FloatingActionButton _sendButton;
        private CoordinatorLayout _coordinator;
        /// <summary>
        /// Maps each attribute code to the view built for it. BuildSpecificFields fills it with
        /// Add, so two attributes with the same code throw while the form is built.
        /// </summary>
        private Dictionary<string, View> _specificFieldViews;
        private Open311Service _service;
        private ProgressDialog _progressDialog;
        /// <summary>
        /// One request object is reused for every send attempt. BuildRequest overwrites its fields
        /// and clears email, phone and attributes before refilling them, so values from a failed
        /// attempt are not carried over.
        /// </summary>
        private GeoreportRequestServicePost _request;
        /// <summary>
        /// Holds only the dates chosen in date pickers, keyed by attribute code. BuildRequest
        /// treats a date attribute with no entry here as empty.
        /// </summary>
        private Dictionary<string, object> _attributes;
        /// <summary>
        /// BuildRequest replaces this list with one compressed JPEG per selected photo, in
        /// selection order. The same bytes are posted and then written to the app's files.
        /// </summary>
        private List<byte[]> _photos;
        /// <summary>
        /// The downloaded map with the service icon drawn on it. It is stored together with the
        /// request.
        /// </summary>
        private Bitmap _screenshot;
        private string _iconName;

        #endregion Properties

        #region Event Handling

        /// <summary>
        /// The method runs synchronously up to the locale await, so the layout, toolbar and address
        /// are already set. Building the fields and wiring the send button happen only after that
        /// lookup resumes the method.
        /// </summary>
        [Obsolete]
        protected async override void OnCreate(Bundle savedInstanceState)
        {                     
            base.OnCreate(savedInstanceState);

            // Fresh state for each creation of the activity. BuildRequest and the date pickers
            // fill these collections later.
            _request = new GeoreportRequestServicePost();
            _attributes = new Dictionary<string, object>();
            _specificFieldViews = new Dictionary<string, View>();
            _photos = new List<byte[]>();

            SetContentView(Resource.Layout.activity_new_request);

            _coordinator = FindViewById<CoordinatorLayout>(Resource.Id.newrequest_coordinator);

            // Made the support action bar so the up arrow shown below can be handled in
            // OnOptionsItemSelected.
            AndroidX.AppCompat.Widget.Toolbar toolbar = FindViewById<global::AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            _tenant = Intent.GetStringExtra(BundleKeyTenant);

            // Get informations from the intent
            string requestAddress = Intent.GetStringExtra(BundleKeyRequestAddress);
            FindViewById<TextView>(Resource.Id.request_address).Text = requestAddress;
            string serializedService = Intent.GetStringExtra(BundleKeyService);
            // The service drives the title, the required contact fields, the attribute fields and
            // the service code sent with the request.
            _service = JsonConvert.DeserializeObject<Open311Service>(serializedService);

            _locale = await GeoreportManagerFactory.GetTenantGeoreportManager(_tenant).GetCurrentCompatibleLocaleAsync();

            // Configure toolbar
            Title = _service.ServiceName;

            // Get the coordinates of the service request
            double latitude = Intent.GetDoubleExtra(BundleKeyLatitude, 0);
            // Missing coordinate extras default to 0. A missing zoom defaults to 18.
            double longitude = Intent.GetDoubleExtra(BundleKeyLongitude, 0);
            GeoCoordinate coordinate = new GeoCoordinate(latitude, longitude);
            float zoom = Intent.GetFloatExtra(BundleKeyZoom, 18);

            // Setup request
            _request.lat = latitude.ToString(CultureInfo.InvariantCulture);
            // Invariant culture keeps a dot as the decimal separator. For example, 46.5 is sent as
            // "46.5" and not "46,5" under a French locale.
            _request.Long = longitude.ToString(CultureInfo.InvariantCulture);
            _request.address_string = requestAddress;
            // Set to null explicitly so that no device identifier is sent with the request.
            _request.device_id = null;

            _iconName = Intent.GetStringExtra(BundleKeyIcon);

            ImageView screenshotView = FindViewById<ImageView>(Resource.Id.request_screenshot);


            // The map picture spans the full display width in pixels, with a fixed height of 328
            // converted by Tools.ToPixel.
            Display display = this.WindowManager.DefaultDisplay;
            Android.Graphics.Point size = new Android.Graphics.Point();
            display.GetSize(size);
            int width = size.X;
            int height = Tools.ToPixel(328);

            // The download starts here but is awaited only at the end of OnCreate, so the form is
            // built while the map loads.
            Task<Bitmap> loadScreenshot = new GoogleStaticMapService(this).GetMap(coordinate,
                                                                                   width,
                                                                                   height,
                                                                                   zoom);

            SetupPhotoSection();

            // Must be found before BuildSpecificFields runs, because that method adds the
            // attribute views to this layout.
            _layoutFields = FindViewById<LinearLayout>(Resource.Id.layout_fields);

            SetupRequiredStaticFields();

            BuildSpecificFields();

            PrefillWithAvailableUserInformation();

            // Configure button
            _sendButton = FindViewById<FloatingActionButton>(Resource.Id.sendButton);
            // Wired last, so taps made before this point do nothing.
            _sendButton.Click += OnSendButtonClicked;

            // A failed map download only shows a snackbar; _screenshot then stays null and the
            // request is stored without a map picture.
            try
            {
                Bitmap bitmap = await loadScreenshot;
                // Draws the icon named by the intent extra onto the downloaded map before it is
                // shown and kept for saving.
                Bitmap bitmapWithIcon = Tools.AddIconToMap(this, bitmap, _iconName, true);
                _screenshot = bitmapWithIcon;
                screenshotView.SetImageBitmap(bitmapWithIcon);
            }
            catch (Exception)
            {
                Snackbar.Make(_coordinator, BriveRa.Resource.String.error_screenshot_request, Snackbar.LengthLong).Show();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Registers the receiver only while the screen is in the foreground, using the
            // coordinator for display. OnPause undoes the registration.
            MainApplication.Current.RegisterForegroundBroadcastReceiver(this, _coordinator);
        }

        protected override void OnPause()
        {
            base.OnPause();
            MainApplication.Current.UnregisterForegroundBroadcastReceiver();
        }

      
        #region Listener

        /// <summary>
        /// Reads the same four preference keys that SaveUserInfosIfAsked writes, from a private
        /// preferences file whose name comes from a string resource. A missing key gives an empty
        /// field.
        /// </summary>
        private void PrefillWithAvailableUserInformation()
        {
            string preferencesKey = Resources.GetString(BriveRa.Resource.String.preferences_request_user_file);
            ISharedPreferences preferences = GetSharedPreferences(preferencesKey, FileCreationMode.Private);

            // Firstname
            string firstNamePrefKey = Resources.GetString(BriveRa.Resource.String.preferences_request_user_firstname);
            string firstName = preferences.GetString(firstNamePrefKey, string.Empty);
            FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldFirstName).Content = firstName;

            // Lastname
            string lastNamePrefKey = Resources.GetString(BriveRa.Resource.String.preferences_request_user_lastname);
            string lastName = preferences.GetString(lastNamePrefKey, string.Empty);
            FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldLastName).Content = lastName;

            // Email
            string emailPrefKey = Resources.GetString(BriveRa.Resource.String.preferences_request_user_email);
            string email = preferences.GetString(emailPrefKey, string.Empty);
            FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldEmail).Content = email;

            // Phone
            string phonePrefKey = Resources.GetString(BriveRa.Resource.String.preferences_request_user_phone);
            string phone = preferences.GetString(phonePrefKey, string.Empty);
            FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldPhone).Content = phone;

            // The load-infos checkbox layout is shown only when all four stored values are blank.
            // For example, a stored phone alone hides it.
            View layoutLoad = FindViewById(Resource.Id.request_layout_checkbox_main_load);
            if (string.IsNullOrWhiteSpace(firstName) && string.IsNullOrWhiteSpace(lastName) && string.IsNullOrWhiteSpace(email) && string.IsNullOrWhiteSpace(phone))
                layoutLoad.Visibility = ViewStates.Visible;
            else
                layoutLoad.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// BuildRequest checks the form first, and its continuation either posts the request or
        /// shows the validation error. UI work inside the continuations goes through RunOnUiThread.
        /// The outer await ends once the post is started; the nested continuations are not awaited
        /// here.
        /// </summary>
        private async void OnSendButtonClicked(object sender, EventArgs e)
        {
            await BuildRequest().ContinueWith((r) =>
            {
                // The form passed every check, and _request and _photos are filled.
                if (r.Exception == null)
                {
                    // Preferences are saved before posting, so they are kept even if the post then
                    // fails.
                    SaveUserInfosIfAsked();

                    RunOnUiThread(() => _progressDialog = ProgressDialog.Show(this, null, GetString(Resource.String.sending_request)));

                    GeoreportManager georeportManager = GeoreportManagerFactory.GetTenantGeoreportManager(_tenant);

                    // Posts the filled request with the compressed photo bytes. The continuation
                    // handles both success and failure of the post.
                    georeportManager.PostRequest(_request, _photos).ContinueWith((Task<GeoreportResponseServicePostRequest> t) =>
                    {
                        // The progress dialog is closed whatever the outcome of the post.
                        RunOnUiThread(() => _progressDialog.Dismiss());

                        if (t.Exception == null)
                        {
                            //save request
                            GeoreportRequest newRequest = BriveRa.Utils.Tools.ToGeoreportRequest(_request, t.Result, _service, _iconName);
                            // The request is saved a first time right away. It is saved again
                            // further down, with the other flag value, once the map file path is
                            // known.
                            Task saveData = MainApplication.Current.RequestRepository.SaveItemAsync(newRequest, true);

                            // save request photos
                            Task<List<string>> savePhoto = SavePhotosToAppPhotoFolder(_photos);

                            // save screenshot, when the map was downloaded
                            MemoryStream sbitmap = new MemoryStream();
                            _screenshot?.Compress(Bitmap.CompressFormat.Png, 100, sbitmap);
                            // With no map, a completed null result takes the place of the file
                            // save. mapPath is then null, and no map Photo row is written.
                            Task<string> savePhotoMap = _screenshot == null ? Task.FromResult<string>(null) : SavePhotoToAppPhotoFolder(_screenshot);

                            // Waits for the photo files, the map file and the first database save.
                            // If any of them fails, only a toast is shown: no photo rows are
                            // written and no notification is sent.
                            Task.WhenAll(savePhoto, savePhotoMap, saveData).ContinueWith(async (q) =>
                            {
                                if (q.Exception != null)
                                {
                                    RunOnUiThread(() => Toast.MakeText(this, BriveRa.Resource.String.error_process_request, ToastLength.Short).Show());
                                }
                                else
                                {
                                    // These tasks have already completed, so awaiting them only
                                    // reads their results.
                                    List<string> paths = await savePhoto;
                                    string mapPath = await savePhotoMap;
                                    newRequest.ScreenshotPath = mapPath;
                                    await MainApplication.Current.RequestRepository.SaveItemAsync(newRequest, false);

                                    // Each photo row is linked to the service_request_id returned
                                    // by the server, not to a local id.
                                    IEnumerable<Photo> photos = paths.Select(s => new Photo() { Path = s, RequestId = t.Result.service_request_id });
                                    await MainApplication.Current.PhotoRepository.SaveItemsAsync(photos, true);
                                    if (mapPath != null)
                                    {
                                        Photo photoMap = new Photo() { Path = mapPath, RequestId = t.Result.service_request_id };
                                        await MainApplication.Current.PhotoRepository.SaveItemAsync(photoMap, true);
                                    }

                                    // The notification is sent only after the request and all
                                    // photo rows have been stored.
                                    new NotificationService(this).SendNotificationSuccessOfRequest(newRequest);
                                }
                            }).ConfigureAwait(false);
                        }
                        else
                        {
                            // A failed post shows an alert with the exception message. Its OK
                            // button only closes the alert, and the form stays filled for another
                            // try.
                            RunOnUiThread(() =>
                            {
                                Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this);
                                Android.App.AlertDialog alert = dialog.Create();
                                alert.SetTitle(BriveRa.Resource.String.error_title);
                                alert.SetMessage(t.Exception.Message);
                                alert.SetButton(Resources.GetString(BriveRa.Resource.String.ok_button_title), (c, ev) => { });
                                alert.Show();
                            });
                        }
                    });
                }
                else if (r.Exception is AggregateException && r.Exception.InnerException != null)
                {
                    _progressDialog?.Dismiss();

                    Exception exception = r.Exception.InnerException;
                    Log.Error(exception, exception.Message);
                    RunOnUiThread(() => Toast.MakeText(this, exception.Message, ToastLength.Short).Show());
                }
            });
        }

        #endregion Listener

        #region Helper

        #region Photo management

        private void SetupPhotoSection()
        {
            // BuildRequest reads PhotoUris from the selector. OnActivityResult and
            // OnRequestPermissionsResult forward camera and gallery results to it.
            _photoSelector = new PhotoSelector(this, _coordinator, FindViewById(Android.Resource.Id.Content));
        }

        #endregion Photo management

        /// <summary>
        /// Marks the contact fields the service options require. BuildRequest enforces the same
        /// rules on its own when the request is built.
        /// </summary>
        private void SetupRequiredStaticFields()
        {
            // The LastName option makes both first and last name required, matching the check in
            // BuildRequest.
            if (_service.Options.HasFlag(Open311ServiceOption.LastName))
            {

                Controls.InformationFieldView firstnameField = FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldFirstName);
                Controls.InformationFieldView lastnameField = FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldLastName);

                firstnameField.Required = true;
                lastnameField.Required = true;
            }

            if (_service.Options.HasFlag(Open311ServiceOption.Email))
            {
                Controls.InformationFieldView emailField = FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldEmail);

                emailField.Required = true;
            }

            if (_service.Options.HasFlag(Open311ServiceOption.Phone))
            {
                Controls.InformationFieldView phoneField = FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldPhone);

                phoneField.Required = true;
            }
        }

        private void BuildSpecificFields()
        {
            // A service with no attributes returns early, leaving the attribute section's
            // visibility as the layout defines it.
            if (_service.Attributes.Count == 0)
            {
                return;
            }


            View fieldParent = FindViewById<ViewGroup>(Resource.Id.inc_request_specific_attribute_fields);
            fieldParent.Visibility = ViewStates.Visible;

            for (int i = 0; i < _service.Attributes.Count; i++)
            {
                Open311ServiceAttributeDefinition attribute = _service.Attributes[i];
                View field = null;

                // A datatype without a case here leaves field null. That attribute then gets no
                // view, so it is neither sent nor checked for Required.
                switch (attribute.Datatype)
                {
                    // String gives a one-line text field that capitalises sentences.
                    case Open311ServiceAttributeType.String:
                        field = new Controls.InformationFieldView(this)
                        {
                            Title = attribute.Description,
                            Required = attribute.Required,
                            Orientation = Orientation.Vertical
                        };

                        ((Controls.InformationFieldView)field).Enabled = true;
                        ((Controls.InformationFieldView)field).SingleLine = true;
                        ((Controls.InformationFieldView)field).InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences;
                        break;

                    // Text differs from String only by allowing several lines.
                    case Open311ServiceAttributeType.Text:
                        field = new Controls.InformationFieldView(this)
                        {
                            Title = attribute.Description,
                            Required = attribute.Required,
                            Orientation = Orientation.Vertical
                        };

                        ((Controls.InformationFieldView)field).Enabled = true;
                        ((Controls.InformationFieldView)field).SingleLine = false;
                        ((Controls.InformationFieldView)field).InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences | InputTypes.TextFlagMultiLine;
                        break;

                    // Number uses a numeric keyboard that accepts a decimal point and a sign. The
                    // entered text is sent as it is, with no parsing.
                    case Open311ServiceAttributeType.Number:
                        field = new Controls.InformationFieldView(this)
                        {
                            Title = attribute.Description,
                            Required = attribute.Required,
                            Orientation = Orientation.Vertical
                        };

                        ((Controls.InformationFieldView)field).Enabled = true;
                        ((Controls.InformationFieldView)field).SingleLine = true;
                        ((Controls.InformationFieldView)field).InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned | InputTypes.TextVariationNormal;
                        break;

                    // DateTime uses an inflated layout whose title gets " (mandatory)" appended,
                    // in lowercase, when the attribute is required.
                    case Open311ServiceAttributeType.DateTime:
                        field = LayoutInflater.Inflate(Resource.Layout.item_field_date_time, null);
                        TextView fieldTitle = field.FindViewById<TextView>(Resource.Id.request_field_title);
                        fieldTitle.Text = attribute.Description;

                        if (attribute.Required)
                        {
                            string mandatory = this.Resources.GetString(BriveRa.Resource.String.mandatory).ToLower();
                            fieldTitle.Text = fieldTitle.Text + $" ({mandatory})";
                        }

                        TextView textDate = field.FindViewById<TextView>(Resource.Id.textsetDate);

                        // The picker opens on today's date. Android months start at 0, so
                        // DateTime.Month is reduced by one; for example, March (3) becomes 2.
                        DateTime today = DateTime.Now;

                        // Each pick shows the date in the current culture's long date pattern
                        // ("D"). It stores the date in _attributes, replacing any earlier pick for
                        // the same code.
                        DatePickerDialog datePicker = new DatePickerDialog(this, (sender, e) =>
                        {
                            textDate.Text = e.Date.ToString("D");
                            if (_attributes.ContainsKey(attribute.Code))
                                _attributes[attribute.Code] = e.Date;
                            else
                                _attributes.Add(attribute.Code, e.Date);
                        }, today.Year, today.Month - 1, today.Day);

                        textDate.Click += (sender, e) =>
                        {
                            // Show dialog
                            datePicker.Show();
                        };
                        break;

                    // List uses a spinner over the attribute's values. BuildRequest reads the
                    // selected item back through the adapter and treats NoAttributeSelectedKey as
                    // no choice.
                    case Open311ServiceAttributeType.List:
                        View itemView = LayoutInflater.Inflate(Resource.Layout.item_field_list, null);

                        Spinner spinner = itemView.FindViewById<Spinner>(Resource.Id.spinner_list);
                        TextView textView = itemView.FindViewById<TextView>(Resource.Id.request_field_title);
                        textView.Text = attribute.Description;

                        if (attribute.Required)
                        {
                            string mandatory = this.Resources.GetString(BriveRa.Resource.String.mandatory).ToLower();
                            textView.Text = textView.Text + $" ({mandatory})";
                        }

                        spinner.Adapter = new AttributeSpinnerAdapter(this, attribute.Values);

                        field = itemView;
                        break;
                }

                // Each view is registered under its code and then added to the fields layout, with
                // left and top margins of 56 and 16 converted to pixels.
                if (field != null)
                {
                    _specificFieldViews.Add(attribute.Code, field);
                    LinearLayout.LayoutParams layout = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    layout.LeftMargin = Tools.ToPixel(56);
                    layout.TopMargin = Tools.ToPixel(16);
                    _layoutFields.AddView(field, layout);
                }
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order: photo, description, names, email, phone, then
        /// attributes. It throws on the first problem, and _request keeps whatever was written
        /// before that point. The selected photos are compressed only when every check has passed.
        /// </summary>
        private async Task BuildRequest()
        {
            // The Media option requires at least one selected photo.
            if (_service.Options.HasFlag(Open311ServiceOption.Media) && _photoSelector.PhotoUris.Count == 0)
            {
                var cameraLabelExplainGallery = Resources.GetString(BriveRa.Resource.String.request_camera_label_explain_gallery);
                throw new MissingInformationException(Resources.GetString(BriveRa.Resource.String.request_camera_label_explain),
                    cameraLabelExplainGallery,
                    false);
            }

            #region Service code

            _request.service_code = _service.ServiceCode;

            #endregion Service code

            #region Description

            string description = FindViewById<EditText>(Resource.Id.request_description).Text;

            // Text made only of whitespace counts as an empty description.
            if (string.IsNullOrWhiteSpace(description))
            {
                throw new MissingInformationException(Resources.GetString(Resource.String.error_empty_request_adress));
            }

            _request.description = description;

            #endregion Description

            #region Name
            string firstName = FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldFirstName).Content;
            string lastName = FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldLastName).Content;

            // If options contains first name or last name, they are mandatory
            if (_service.Options.HasFlag(Open311ServiceOption.LastName))
            {
                if (string.IsNullOrWhiteSpace(firstName))
                {
                    throw new MissingInformationException(Resources.GetString(Resource.String.error_empty_request_firstname));
                }

                if (string.IsNullOrWhiteSpace(lastName))
                {
                    throw new MissingInformationException(Resources.GetString(Resource.String.error_empty_request_lastname));
                }
            }

            // Names are copied even when the service does not require them, so they may be empty
            // strings.
            _request.first_name = firstName;
            _request.last_name = lastName;

            #endregion Name

            #region Email

            string email = FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldEmail).Content;

            // If option contains the email
            if (_service.Options.HasFlag(Open311ServiceOption.Email))
            {
                bool isEmailEmpty = string.IsNullOrWhiteSpace(email);

                if (isEmailEmpty)
                {
                    throw new MissingInformationException(Resources.GetString(Resource.String.error_empty_request_email));
                }
            }

            // An email is checked for format whenever one is given, even when the service does not
            // require it; a cleared field sends none.
            _request.email = null;
            if (!string.IsNullOrWhiteSpace(email))
            {
                if (BriveRa.Utils.Tools.IsEmailAddressValid(email))
                {
                    _request.email = email;
                }
                else
                {
                    throw new InvalidInformationException(Resources.GetString(Resource.String.error_empty_request_email));
                }
            }

            #endregion Email

            #region Phone

            string phone = FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldPhone).Content;

            // If option contains the phone
            if (_service.Options.HasFlag(Open311ServiceOption.Phone))
            {
                bool isPhoneEmpty = string.IsNullOrWhiteSpace(phone);

                if (isPhoneEmpty)
                {
                    throw new MissingInformationException(Resources.GetString(Resource.String.error_empty_request_phone));
                }
            }

            // A phone number that is given must be at least 4 characters long, with no other
            // format check. For example, "123" is rejected and "1234" is accepted.
            _request.phone = null;
            if (!string.IsNullOrWhiteSpace(phone))
            {
                if (phone.Length < 4)
                {
                    throw new InvalidInformationException(Resources.GetString(Resource.String.error_empty_request_phone));
                }

                _request.phone = phone;
            }

            #endregion Phone

            #region Account

            // account_id is written only when a profile provider exists.
            IAccountProfileProvider provider = MainApplication.Current.AccountManager.CurrentAccountProfileProvider;
            if (provider != null)
                _request.account_id = provider.GetAccountProfile().Id;

            #endregion Account

            #region Specific fields

            // Cleared so that repeated send attempts do not add the same pairs again.
            _request.attributes.Clear();

            foreach (var fieldView in _specificFieldViews)
            {
                string code = fieldView.Key;
                View view = fieldView.Value;

                // Single throws if the service lists two attributes with the same code or none;
                // the Add on _specificFieldViews already throws on a duplicate code while the form
                // is built.
                Open311ServiceAttributeDefinition attributeDefinition = _service.Attributes.Single(a => a.Code == code);

                bool isAttributeEmpty = false;

                switch (attributeDefinition.Datatype)
                {
                    case Open311ServiceAttributeType.Text:
                    case Open311ServiceAttributeType.Number:
                    case Open311ServiceAttributeType.String:
                        // String, Text and Number values are added even when blank, so an optional
                        // empty field is sent as a pair with an empty value. Date and list
                        // attributes are left out when empty.
                        string content = ((Controls.InformationFieldView)view).Content;

                        if (string.IsNullOrWhiteSpace(content))
                        {
                            isAttributeEmpty = true;
                        }

                        _request.attributes.Add(new KeyValuePair<string, string>(code, content));
                        break;

                    case Open311ServiceAttributeType.DateTime:
                        DateTime? date = null;
                        if (_attributes.ContainsKey(attributeDefinition.Code))
                            date = (DateTime)_attributes[attributeDefinition.Code];

                        if (!date.HasValue)
                        {
                            isAttributeEmpty = true;
                        }
                        else
                        {
                            // The date is converted with ToUniversalTime and formatted with the
                            // "s" pattern (yyyy-MM-ddTHH:mm:ss), and a Z is appended.
                            _request.attributes.Add(new KeyValuePair<string, string>(attributeDefinition.Code, date.Value.ToUniversalTime().ToString("s") + "Z"));
                        }
                        break;

                    case Open311ServiceAttributeType.List:
                        Spinner spinnerView = view.FindViewById<Spinner>(Resource.Id.spinner_list);
                        // The cast requires the spinner's adapter, set in BuildSpecificFields, to
                        // derive from BaseAdapter<Open311ServiceAttributeValue>. The adapter is
                        // indexed by the selected position.
                        Open311ServiceAttributeValue selectedValue = (((Android.Widget.BaseAdapter<Open311ServiceAttributeValue>)spinnerView.Adapter))[spinnerView.SelectedItemPosition];

                        if (selectedValue.Key == AttributeSpinnerAdapter.NoAttributeSelectedKey)
                            isAttributeEmpty = true;
                        else
                            _request.attributes.Add(new KeyValuePair<string, string>(attributeDefinition.Code, selectedValue.Key));
                        break;
                }

                // Checked after each attribute, so the first empty required attribute, in
                // dictionary order, stops the build with its description.
                if (isAttributeEmpty && attributeDefinition.Required)
                {
                    throw new MissingInformationException(Resources.GetString(Resource.String.error_empty_request_specificfield), attributeDefinition.Description, true);
                }
            }

            #endregion Specific fields

            #region Photos

            List<Task<byte[]>> compressTasks = new List<Task<byte[]>>();
            List<byte[]> photosBytes = new List<byte[]>();

            foreach (Android.Net.Uri item in _photoSelector.PhotoUris)
            {
                // Each photo is compressed concurrently, fitting within 1280 × 1024 as the
                // starting target.
                Task<byte[]> compressTask = CompressPhotoInJpeg(item, 1280, 1024);
                compressTasks.Add(compressTask);
            }

            byte[][] compressedPhotos = await Task.WhenAll(compressTasks.ToArray());

            // Results are read from the tasks in the order of the URIs, so photo order matches the
            // selection order.
            foreach (Task<byte[]> compressTask in compressTasks)
            {
                photosBytes.Add(compressTask.Result);
            }

            // _photos is replaced only after every compression has finished.
            _photos = photosBytes;
            #endregion Photos
        }

        /// <summary>
        /// Writes only when the checkbox is checked. A blank field is not written, so a value
        /// stored earlier for that key is kept. Apply updates memory at once and writes to disk in
        /// the background.
        /// </summary>
        private void SaveUserInfosIfAsked()
        {
            if (!FindViewById<CheckBox>(Resource.Id.checkbox_save_infos).Checked)
            {
                return;
            }

            string preferencesFileName = Resources.GetString(BriveRa.Resource.String.preferences_request_user_file);
            ISharedPreferencesEditor editor = this.GetSharedPreferences(preferencesFileName, FileCreationMode.Private).Edit();

            String firstName = FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldFirstName).Content;
            String lastName = FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldLastName).Content;
            String email = FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldEmail).Content;
            String phone = FindViewById<Controls.InformationFieldView>(Resource.Id.informationFieldPhone).Content;

            if (!string.IsNullOrWhiteSpace(firstName))
            {
                string firstNameKey = Resources.GetString(BriveRa.Resource.String.preferences_request_user_firstname);
                editor.PutString(firstNameKey, firstName);
            }

            if (!string.IsNullOrWhiteSpace(lastName))
            {
                string lastNameKey = Resources.GetString(BriveRa.Resource.String.preferences_request_user_lastname);
                editor.PutString(lastNameKey, lastName);
            }

            if (!string.IsNullOrWhiteSpace(email))
            {
                string emailKey = Resources.GetString(BriveRa.Resource.String.preferences_request_user_email);
                editor.PutString(emailKey, email);
            }

            if (!string.IsNullOrWhiteSpace(phone))
            {
                string phoneKey = Resources.GetString(BriveRa.Resource.String.preferences_request_user_phone);
                editor.PutString(phoneKey, phone);
            }

            editor.Apply();
        }

        /// <summary>
        /// Decodes a sampled bitmap for the target size and encodes it as JPEG at quality 80. If
        /// encoding fails, it returns an empty array. If the result reaches 1 MiB, it starts over
        /// from the URI at half the size, for example 1280 × 1024, then 640 × 512, then 320 × 256,
        /// until the result is smaller.
        /// </summary>
        private async Task<byte[]> CompressPhotoInJpeg(Android.Net.Uri uri, int width, int height)
        {
            Bitmap resizedBitmap = Tools.DecodeSampledBitmapFromUri(uri, width, height);

            // The stream stays open until the awaited continuation has read it, because the await
            // happens inside the using block.
            using (MemoryStream stream = new MemoryStream())
            {
                var bytes = await resizedBitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, 80, stream).ContinueWith(t =>
                {
                    if (!t.Result)
                    {
                        return new byte[0];
                    }

                    if (stream.Length >= oneMegaOctet)
                    {
                        return CompressPhotoInJpeg(uri, width / 2, height / 2).Result;
                    }

                    return BriveRa.Utils.Tools.ReadFully(stream);
                }).ConfigureAwait(false);

                return bytes;
            }
        }

        /// <summary>
        /// Writes the bitmap as JPEG at quality 80 under a fresh name in the images folder, and
        /// returns that path for the map Photo row.
        /// </summary>
        private async Task<string> SavePhotoToAppPhotoFolder(Bitmap bitmap)
        {
            string path = GeneratePhotoFullPath();

            await SaveBitmapInJpeg(path, bitmap);

            return path;
        }

        /// <summary>
        /// Writes the photos one after another, so the paths come back in the same order as the
        /// bytes. The first failure stops the loop and propagates, and files already written stay
        /// on disk.
        /// </summary>
        private async Task<List<string>> SavePhotosToAppPhotoFolder(List<byte[]> photos)
        {
            List<string> paths = new List<string>();

            foreach (byte[] item in photos)
            {
                string fullPath = GeneratePhotoFullPath();
                try
                {
                    await SaveFile(fullPath, item).ConfigureAwait(false);
                }
                catch (Exception)
                {

                    throw;
                }


                paths.Add(fullPath);
            }

            return paths;
        }

        private async Task SaveBitmapInJpeg(string path, Bitmap bitmap)
        {
            // CreateNew throws if the file already exists. The GUID names from
            // GeneratePhotoFullPath keep paths distinct.
            using (Stream photoOutputStream = new FileStream(path, FileMode.CreateNew))
            {
                await bitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, 80, photoOutputStream).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds the path FilesDir/images/&lt;guid&gt;.jpg and creates the images folder on first
        /// use. Mkdir creates only that one level under the app's files directory.
        /// </summary>
        private string GeneratePhotoFullPath()
        {
            string photoName = Guid.NewGuid().ToString();

            photoName += ".jpg";

            string path = System.IO.Path.Combine(FilesDir.Path, "images");

            Java.IO.File folder = new Java.IO.File(path);
            if (!folder.Exists())
            {
                try
                {
                     folder.Mkdir();
                }
                catch (Exception)
                {

                    throw;
                }
               
            }

            return System.IO.Path.Combine(path, photoName);
        }

        /// <summary>
        /// Failures are logged with the path and rethrown, so the WhenAll in the send flow sees
        /// them.
        /// </summary>
        private async Task SaveFile(string path, byte[] content)
        {
            try
            {
                using (FileStream file = new FileStream(path, FileMode.CreateNew))
                {
                    await file.WriteAsync(content, 0, content.Length).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Erreur lors de la sauvegarde du fichier '{0}'.", path);
                throw;
            }
        }

        #endregion Helper

        #region Activity Methods

        /// <summary>
        /// The up arrow closes the screen without sending. Other menu items are reported as not
        /// handled.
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

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
        }

        /// <summary>
        /// Only camera and gallery results are forwarded to the photo selector.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == Utils.Constants.TakePhotoFromCameraIntentRequestCode || requestCode == Utils.Constants.TakePhotoFromGalleryIntentRequestCode)
            {
                _photoSelector.OnActivityResult(requestCode, resultCode, data);
            }
        }

        /// <summary>
        /// Reports Canceled to the caller before the default back handling finishes the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            SetResult(Result.Canceled);
            base.OnBackPressed();
        }

        /// <summary>
        /// Only the camera permission result is forwarded, so the photo selector can continue after
        /// permission is granted or denied.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == Utils.Constants.CameraPermissionRequestCode)
            {
                _photoSelector.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        #endregion Activity Methods

        #endregion Event Handling
    }
}
