namespace BriveRa.Droid.Utils
{
    /// <summary>
    /// Request codes of the activities and permissions the app asks for, and the bundle keys they
    /// hand back.
    /// </summary>
    public static class Constants
    {
        public const int NewRequestIntentRequestCode = 1;
        public const int LocationPermissionRequestCode = 2;
        public const int LocationSettingsIntentRequestCode = 3;
        public const int CameraPermissionRequestCode = 4;
        public const int TakePhotoFromCameraIntentRequestCode = 5;
        public const int TakePhotoFromGalleryIntentRequestCode = 6;
        public const int GoogleSignIn = 9001;

        public const string BundleKeyRequestId = "requestId";
    }

    public static class ConstantsOpen311
    {
        /// <summary>
        /// The colour resource that fills the profile picture's frame once a picture is shown.
        /// </summary>
        public const int ColorOrange = Resource.Color.orange;
    }

    /// <summary>
    /// Wraps a .NET value so that it can travel where Android wants a Java object, such as a
    /// filter's results.
    /// </summary>
    public class JavaObjectWrapper<T> : Java.Lang.Object
    {
        public T Obj { get; set; }
    }
}
