// Stand-ins for Square.Picasso (images given to an ImageView are kept there), Refractored.Controls
// (CircleImageView) and Microsoft.AppCenter (does nothing).
namespace Square.Picasso
{
    using global::Android.Content;
    using global::Android.Widget;

    public interface IDownloader : global::Android.Runtime.IJavaObject
    {
    }

    public class OkHttp3Downloader : Java.Lang.Object, IDownloader
    {
        public OkHttp3Downloader(Context context)
        {
        }
    }

    public class Picasso : Java.Lang.Object
    {
        private static Picasso singleton;

        private Picasso()
        {
        }

        public bool LoggingEnabled { get; set; }

        public static Picasso Get() => singleton ?? (singleton = new Picasso());
        public static void SetSingletonInstance(Picasso picasso) => singleton = picasso;
        public RequestCreator Load(string path) => new RequestCreator(path);
        public RequestCreator Load(Java.IO.File file) => new RequestCreator(file);
        public RequestCreator Load(global::Android.Net.Uri uri) => new RequestCreator(uri);

        public class Builder : Java.Lang.Object
        {
            private bool loggingEnabled;

            public Builder(Context context)
            {
            }

            public Builder LoggingEnabled(bool enabled)
            {
                loggingEnabled = enabled;
                return this;
            }

            /// <summary>
            /// Ignores the downloader; Picasso would fetch images through it.
            /// </summary>
            public Builder Downloader(IDownloader downloader) => this;
            public Picasso Build() => new Picasso { LoggingEnabled = loggingEnabled };
        }
    }

    /// <summary>One image load: its source and size; Into hands the source to the ImageView.</summary>
    public class RequestCreator : Java.Lang.Object
    {
        internal RequestCreator(object source) => Source = source;

        internal object Source { get; }

        internal int TargetWidth { get; private set; }

        internal int TargetHeight { get; private set; }

        public RequestCreator Resize(int targetWidth, int targetHeight)
        {
            TargetWidth = targetWidth;
            TargetHeight = targetHeight;
            return this;
        }

        public RequestCreator CenterCrop() => this;
        /// <summary>
        /// Nothing is fetched, decoded, resized or cropped, and the source goes to the view at
        /// once, unlike Picasso's asynchronous load.
        /// </summary>
        public void Into(ImageView target) => target.SetLoadedImage(Source);
    }
}

namespace Refractored.Controls
{
    using global::Android.Content;
    using global::Android.Util;
    using global::Android.Widget;

    public class CircleImageView : ImageView
    {
        public CircleImageView(Context context) : base(context)
        {
        }

        public CircleImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal int FillColorResource { get; private set; }

        public void SetFillColorResource(int fillColorRes) => FillColorResource = fillColorRes;
    }
}

namespace Microsoft.AppCenter
{
    using System;

    public static class AppCenter
    {
        /// <summary>
        /// Does nothing; App Center would start its SDK and the named services.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
    }
}
