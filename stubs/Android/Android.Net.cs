// Stand-in for Mono.Android's Android.Net (Uri), Android.Provider, Android.Media and Android.Webkit.
namespace Android.Net
{
    using System.Text.RegularExpressions;

    /// <summary>A URI kept as the text it was parsed from, split as RFC 3986 reads it.</summary>
    public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        public abstract string Scheme { get; }

        public abstract string EncodedAuthority { get; }

        public abstract string Authority { get; }

        public abstract string Host { get; }

        public abstract string Path { get; }

        public abstract string EncodedPath { get; }

        public abstract string LastPathSegment { get; }

        public static Uri Parse(string uriString) => new StringUri(uriString);
        public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + System.Uri.EscapeUriString(file.AbsolutePath.Replace('\\', '/')));
        public override bool Equals(object obj) => obj is Uri other && other.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();

        private sealed class StringUri : Uri
        {
            private static readonly Regex Parts = new Regex("^(?:([a-zA-Z][a-zA-Z0-9+.-]*):)?(?://([^/?#]*))?([^?#]*)");
            private readonly string text;
            private readonly Match parts;

            public StringUri(string text)
            {
                // A null string throws Java.Lang.Exception here, where Android's Uri.parse throws
                // NullPointerException.
                this.text = text ?? throw new Java.Lang.Exception("uriString");
                parts = Parts.Match(text);
            }

            public override string Scheme => Part(1);
            public override string EncodedAuthority => Part(2);
            public override string Authority => Decode(Part(2));
            public override string Host => Authority == null ? null : Regex.Replace(Authority, "^[^@]*@|:\\d+$", string.Empty);
            public override string EncodedPath => Part(3);
            public override string Path => Decode(Part(3));

            public override string LastPathSegment
            {
                get
                {
                    var segments = Path?.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
                    return segments == null || segments.Length == 0 ? null : segments[segments.Length - 1];
                }
            }

            public override string ToString() => text;
            private string Part(int group) => parts.Groups[group].Success ? parts.Groups[group].Value : null;
            private static string Decode(string s) => s == null ? null : System.Uri.UnescapeDataString(s);
        }
    }
}

namespace Android.Provider
{
    using Android.Content;
    using AndroidStandIn;

    public sealed class Settings
    {
        public sealed class Secure
        {
            public const string AndroidId = "android_id";
            /// <summary>
            /// Only the Android ID is known; every other setting gives null, unlike Android, which
            /// returns its stored value.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? Device.AndroidId : null;
        }
    }

    public sealed class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public sealed class Images
        {
            public sealed class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }

    public sealed class Telephony
    {
    }
}

namespace Android.Media
{
    using System.IO;

    public enum Orientation
    {
        Undefined = 0,
        Normal = 1,
        FlipHorizontal = 2,
        Rotate180 = 3,
        FlipVertical = 4,
        Transpose = 5,
        Rotate90 = 6,
        Transverse = 7,
        Rotate270 = 8,
    }

    /// <summary>Reads the orientation tag from a JPEG's EXIF block (other tags and files read as absent).</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        private readonly int? orientation;

        public ExifInterface(string filename)
        {
            if (!File.Exists(filename))
            {
                // Android reports a missing file as an IOException (FileNotFoundException), not a
                // plain Java.Lang.Exception.
                throw new Java.Lang.Exception(filename + ": open failed: ENOENT (No such file or directory)");
            }

            orientation = ReadOrientation(File.ReadAllBytes(filename));
        }

        public int GetAttributeInt(string tag, int defaultValue) => tag == TagOrientation && orientation.HasValue ? orientation.Value : defaultValue;

        private static int? ReadOrientation(byte[] b)
        {
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8)
            {
                return null;
            }

            var i = 2;
            while (i + 4 < b.Length && b[i] == 0xFF)
            {
                var length = (b[i + 2] << 8) | b[i + 3];
                if (b[i + 1] == 0xE1 && i + 10 < b.Length && b[i + 4] == 'E' && b[i + 5] == 'x' && b[i + 6] == 'i' && b[i + 7] == 'f')
                {
                    var tiff = i + 10;
                    var little = b[tiff] == 'I';
                    int U16(int p) => little ? b[p] | b[p + 1] << 8 : b[p] << 8 | b[p + 1];
                    int U32(int p) => little ? U16(p) | U16(p + 2) << 16 : U16(p) << 16 | U16(p + 2);
                    var ifd = tiff + U32(tiff + 4);
                    var count = U16(ifd);
                    for (var e = 0; e < count && ifd + 2 + (e * 12) + 12 <= b.Length; e++)
                    {
                        var entry = ifd + 2 + (e * 12);
                        if (U16(entry) == 0x0112)
                        {
                            return U16(entry + 8);
                        }
                    }

                    return null;
                }

                i += 2 + length;
            }

            return null;
        }
    }

    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
    }

    public class RingtoneManager : Java.Lang.Object
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) =>
            Android.Net.Uri.Parse("content://settings/system/" + (type == RingtoneType.Notification ? "notification_sound" : type == RingtoneType.Alarm ? "alarm_alert" : "ringtone"));
    }
}

namespace Android.Webkit
{
    using Android.Content;
    using Android.Util;

    /// <summary>A web view: keeps the page it was given.</summary>
    public class WebView : Android.Views.ViewGroup
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal string Data { get; private set; }

        internal string MimeType { get; private set; }

        public void LoadData(string data, string mimeType, string encoding)
        {
            Data = data;
            MimeType = mimeType;
        }

        /// <summary>
        /// baseUrl and historyUrl are dropped; Android uses them to resolve relative references and
        /// to fill the back history.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) => LoadData(data, mimeType, encoding);
    }
}
