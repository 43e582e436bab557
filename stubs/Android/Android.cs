// Stand-in for Mono.Android's root namespaces: Android (Manifest, framework R), Android.Runtime, Android.Util, Android.Icu.
namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 16908290;
            public const int Home = 16908332;
        }
    }
}

namespace Android.Runtime
{
    using System;

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Util
{
    using System;
    using AndroidStandIn;

    public static class Log
    {
        public static int Debug(string tag, string msg) => Device.Log("D", tag, msg);
        public static int Debug(string tag, string format, params object[] args) => Device.Log("D", tag, string.Format(format, args));
        public static int Info(string tag, string msg) => Device.Log("I", tag, msg);
        public static int Warn(string tag, string msg) => Device.Log("W", tag, msg);
        public static int Error(string tag, string msg) => Device.Log("E", tag, msg);
    }

    public enum DisplayMetricsDensity
    {
        Low = 120,
        Medium = 160,
        Default = 160,
        High = 240,
        Xhigh = 320,
        Xxhigh = 480,
        Xxxhigh = 640,
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These sizes are fixed values in this stub: 1080×1920 pixels at density 3 (480 dpi).
        /// Android's own new DisplayMetrics holds zeros until it is filled from a display.
        /// </summary>
        public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Xxhigh;
        public float Density { get; set; } = 3f;
        public float ScaledDensity { get; set; } = 3f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }

    /// <summary>The attributes a layout file gives one view.</summary>
    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
        int AttributeCount { get; }

        string GetAttributeName(int index);

        string GetAttributeValue(int index);

        string GetAttributeValue(string namespaceUri, string name);
    }
}

namespace Android.Icu.Text
{
    internal static class Placeholder
    {
    }
}

namespace Android.Icu.Util
{
    internal static class Placeholder
    {
    }
}
