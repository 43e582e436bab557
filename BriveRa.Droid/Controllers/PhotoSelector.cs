/*
 * Lets the user add photos to an ImageGridAdapter grid from the camera or the gallery, chosen in a
 * dialog. It keeps the add and remove buttons visible or hidden to match how many photos the grid
 * holds. The hosting activity must pass on OnRequestPermissionsResult and OnActivityResult,
 * because the camera path may first ask for permissions and both paths return through activity
 * results matched by request code. For the camera, a temporary JPEG file is created and its
 * content URI is given as the output. The file URI is kept because the result may carry only a
 * thumbnail. Removing a photo shows a snackbar whose undo adds the photo back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.CoordinatorLayout.Widget;
using BriveRa.Droid.Adapters;
using BriveRa.Droid.Models;
using BriveRa.Droid.Utils;
using NLog;
using Uri = Android.Net.Uri;

namespace BriveRa.Droid.Controllers
{
    public class PhotoSelector : Java.Lang.Object, IDialogInterfaceOnClickListener
    {
        static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private readonly Context _context;
        private readonly View _view;
        private readonly CoordinatorLayout _coordinator;
        private readonly Button _buttonAddPhoto;
        private readonly Button _buttonRemovePhoto;
        private readonly ImageGridAdapter _adapter;
        /// <summary>
        /// True from the moment permissions are requested until OnRequestPermissionsResult runs.
        /// Meanwhile AskPermission and GetPhotoFromCamera return early.
        /// </summary>
        private bool _isAskingPermission;
        /// <summary>
        /// File URI of the newest camera temp file. OnActivityResult uses it when the camera result
        /// has no data URI.
        /// </summary>
        private Uri _lastCameraPhotoUri;

        public List<Uri> PhotoUris => _adapter.PhotoUris;

        public PhotoSelector(Context context, CoordinatorLayout coordinator, View parent) : base()
        {
            _context = context;
            _view = parent;
            _coordinator = coordinator;
            _buttonRemovePhoto = _view.FindViewById<Button>(Resource.Id.buttonRemovePhoto);
            _buttonAddPhoto = _view.FindViewById<Button>(Resource.Id.buttonAddPhoto);
            _adapter = new ImageGridAdapter(_context);
            // Built once and shown again on each add tap. Item index 0 is the camera and 1 is the
            // gallery, as handled in OnClick.
            var alertDialog = new AlertDialog.Builder(context)
                                             .SetTitle(Resource.String.addPhotoFromDialogTitle)
                                             .SetItems(Resource.Array.addPhotoDialogChoices, this)
                                             .Create();
            alertDialog.SetCanceledOnTouchOutside(true);
            _buttonAddPhoto.Click += (o, e) => { alertDialog.Show(); };
            _buttonRemovePhoto.Click += OnRemovePhotoButtonClicked;
            var gridView = _view.FindViewById<GridView>(Resource.Id.gridviewImages);
            gridView.Adapter = _adapter;
        }

        private void OnRemovePhotoButtonClicked(object sender, EventArgs e)
        {
            // RemoveLastPhoto throws on an empty grid. Hiding the remove button once the grid
            // empties keeps this from being reached through the button.
            var deleted = _adapter.RemoveLastPhoto();
            // A removal always leaves room, so the add button comes back even if it was hidden
            // when the grid was full.
            _buttonAddPhoto.Visibility = ViewStates.Visible;
            if (_adapter.Count == 0)
                _buttonRemovePhoto.Visibility = ViewStates.Gone;

            var snackbar = Google.Android.Material.Snackbar.Snackbar.Make(_coordinator, Resource.String.removedPhotoMessage, Google.Android.Material.Snackbar.Snackbar.LengthLong);
            // The undo captures the removed photo. AddPhoto ignores it if the grid has filled up
            // in the meantime.
            snackbar.SetAction(Resource.String.undoSnackAction, _ => {
                _adapter.AddPhoto(deleted);
                if (_adapter.IsFull)
                    DisableActionButtons();
                _buttonRemovePhoto.Visibility = ViewStates.Visible;
            });
            snackbar.Show();
        }

        public void OnLibraryButtonTouched() => GetPhotoFromGallery();

        public void OnCameraButtonTouched() => GetPhotoFromCamera();

        private void AskPermission()
        {
            if (_isAskingPermission)
                return;

            var permissionCheckCamera = ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.Camera);
            var permissionCheckWrite = ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.WriteExternalStorage);
            var listPermissionsNeeded = new List<string>();

            // Only permissions still denied are requested. If none are, the flag stays false and
            // the camera launches at once.
            if (permissionCheckCamera == Android.Content.PM.Permission.Denied)
                listPermissionsNeeded.Add(Android.Manifest.Permission.Camera);
            if (permissionCheckWrite == Android.Content.PM.Permission.Denied)
                listPermissionsNeeded.Add(Android.Manifest.Permission.WriteExternalStorage);

            if (listPermissionsNeeded.Count > 0)
            {
                // The context is cast to Activity, so this class needs an Activity as its context
                // for requests and results.
                _isAskingPermission = true;
                (_context as Activity).RequestPermissions(listPermissionsNeeded.ToArray(), Utils.Constants.CameraPermissionRequestCode);
            }
        }

        public void GetPhotoFromGallery()
        {
            // Opens a picker for images in external media storage. If no activity can be started,
            // the exception is logged and a snackbar tells the user.
            var galleryIntent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
            try
            {
                (_context as Activity).StartActivityForResult(galleryIntent, Utils.Constants.TakePhotoFromGalleryIntentRequestCode);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex.Message);
                Google.Android.Material.Snackbar.Snackbar.Make(_view, Resource.String.noGalleryAppFound, Google.Android.Material.Snackbar.Snackbar.LengthLong).Show();
            }
        }

        public void GetPhotoFromCamera()
        {
            // While permissions are being requested the camera waits; a grant launches it from
            // OnRequestPermissionsResult.
            AskPermission();
            if (_isAskingPermission)
                return;
            var cameraIntent = new Intent(MediaStore.ActionImageCapture);

            try
            {
                // If no file can be made (storage not mounted, or an exception), the intent goes
                // out with no output extra. The result is then read from the returned data.
                var image = CreateImageFile();
                if (image != null)
                {
                    // The authority is the package name plus ".provider". It must match a
                    // FileProvider declared for the app, or GetUriForFile throws and the catch
                    // below logs it.
                    var tempImageUri = FileProvider.GetUriForFile(_context, _context.PackageName + ".provider", image);
                    // Put the photo in the intent file output.
                    cameraIntent.PutExtra(MediaStore.ExtraOutput, tempImageUri);
                    // These flags let the camera app write the full image into the app's content
                    // URI.
                    cameraIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                    cameraIntent.AddFlags(ActivityFlags.GrantWriteUriPermission);
                    // Save the image Uri. The intent will only give us a small thumbnail back.
                    _lastCameraPhotoUri = Uri.FromFile(image);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex.Message);
            }
            // Launched even when file creation failed. A missing camera app shows the failure
            // snackbar.
            try
            {
                (_context as Activity).StartActivityForResult(cameraIntent, Utils.Constants.TakePhotoFromCameraIntentRequestCode);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex.Message);
                Google.Android.Material.Snackbar.Snackbar.Make(_view, Resource.String.takePictureFailedMessage, Google.Android.Material.Snackbar.Snackbar.LengthLong).Show();
            }
        }

        private Java.IO.File CreateImageFile()
        {
            var externalStorageState = Android.OS.Environment.ExternalStorageState;
            // Test if the SD card is mounted.
            if (externalStorageState == Android.OS.Environment.MediaMounted)
            {
                // The sortable pattern gives year-month-dayThour:minute:second. The colons become
                // hyphens so the text can be used in a file name.
                string now = DateTime.Now.ToString("s").Replace(":", "-"); // Format "s" is the sortable pattern.
                string filename = "prinetorOpen311_" + now;
                // Get directory where the images are stored.
                var storageDir = _context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
                var folderName = _context.GetString(Resource.String.app_name).Replace(' ', '_'); // Application's name with underscores.
                var mediaStorageDir = new Java.IO.File(storageDir, folderName);
                // Create the storage directory if it does not exist.
                if (!mediaStorageDir.Mkdir() && !mediaStorageDir.Exists())
                {
                    Log.Error($"Could not create the picture storage directory in : {mediaStorageDir.AbsolutePath}");
                    mediaStorageDir = storageDir;
                }
                // Create the image file.
                var image = Java.IO.File.CreateTempFile(filename, ".jpg", mediaStorageDir);
                return image.AbsoluteFile;
            }
            else
            {
                Log.Error($"Could not access external storage, the media is not mounted. Storage state : {externalStorageState}");
                // A null return leaves the camera intent with no output file.
                return null;
            }
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == Utils.Constants.CameraPermissionRequestCode)
            {
                var permissionGranted = grantResults.Length > 0;
                // All requested permissions must be granted; the loop stops at the first refusal.
                // An empty result array (a dismissed request) counts as refused.
                for (var i = 0; i < grantResults.Length && permissionGranted; i++)
                    permissionGranted = grantResults[i] == Android.Content.PM.Permission.Granted;
                // Cleared whatever the outcome, so the next camera tap can ask again after a
                // refusal.
                _isAskingPermission = false;
                // Calling again runs AskPermission, which now finds nothing denied, so the camera
                // intent is launched.
                if (permissionGranted) // Si l'application a reçu ces permissions, on lance la caméra.
                    GetPhotoFromCamera();
            }
        }

        public void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == Utils.Constants.TakePhotoFromCameraIntentRequestCode)
            {
                if (resultCode == Result.Ok)
                {
                    // A result that arrives when the grid is already full is dropped without a
                    // message.
                    if (_adapter.IsFull)
                        return;

                    Uri fileUri;
                    if (data != null)
                    {
                        // Android 9 : Photo is not null, but data contains only a thumbnail.
                        // Android 10 : Photo is sometimes null, data returned a thumbnail.
                        fileUri = data.Data; // Broke on Android Q, Android provides a null value for image URi.
                        if (fileUri == null)
                            fileUri = _lastCameraPhotoUri;

                        if (data.Extras?.ContainsKey("data") == true)
                        {
                            var extras = data.Extras;
                            if (extras.ContainsKey("data"))
                            {
                                // The "data" extra is the bitmap the camera sent back. It is used
                                // as the thumbnail directly, while fileUri points at the full
                                // image.
                                var thumbnail = (Bitmap)extras.Get("data");
                                _adapter.AddPhotoWithThumbnail(thumbnail, fileUri);
                            }
                        }
                        else
                        {
                            // With no thumbnail extra, the adapter builds the photo from the URI
                            // at cell size.
                            _adapter.AddPhotoFromUri(fileUri);
                        }
                    }
                    else
                    {
                        // Last chance if the image is null, try to use the lastCameraUri if it was filled.
                        fileUri = _lastCameraPhotoUri;
                        _adapter.AddPhotoFromUri(fileUri);
                    }

                    // Any accepted camera result means at least one photo, so the remove button is
                    // shown.
                    _buttonRemovePhoto.Visibility = ViewStates.Visible;
                    if (_adapter.IsFull)
                        DisableActionButtons();
                }
            }
            if (requestCode == Utils.Constants.TakePhotoFromGalleryIntentRequestCode)
            {
                if (resultCode == Result.Ok)
                {
                    if (_adapter.IsFull)
                        return;

                    // The URI of the image the user picked in the gallery.
                    Uri imageUri = data.Data;
                    _buttonRemovePhoto.Visibility = ViewStates.Visible;

                    // Verify that path exists.
                    var stream = _context.ContentResolver.OpenInputStream(imageUri);
                    stream.Close();

                    _adapter.AddPhotoFromUri(imageUri);

                    if (_adapter.IsFull)
                        DisableActionButtons();
                }
            }
        }

        private void DisableActionButtons()
        {
            _buttonAddPhoto.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Both choices close the dialog. Indexes other than 0 and 1 only dismiss it.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
            switch (which)
            {
                case 0: // Camera
                    OnCameraButtonTouched();
                    break;
                case 1: // Library
                    OnLibraryButtonTouched();
                    break;
                default:
                    break;
            }
            dialog.Dismiss();
        }
    }
}
