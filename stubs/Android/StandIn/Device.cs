// The stand-in device itself (no Android counterpart): where its data folder lies.
namespace AndroidStandIn
{
    using System;
    using System.IO;

    public static class Device
    {
        private static string dataDirectory;

        /// <summary>The device's data folder (preferences, files, secure storage); made on first use.</summary>
        public static string DataDirectory
        {
            get => Directory.CreateDirectory(dataDirectory ?? Path.Combine(Path.GetTempPath(), "brivera-device")).FullName;
            set => dataDirectory = value;
        }
    }
}
