/*
 * Pairs a content Uri with a thumbnail bitmap. One constructor decodes a downsampled,
 * orientation-corrected thumbnail from the Uri through Tools. The other takes a ready bitmap
 * without checking it. Both reject a null Uri.
 */
using System;
using Android.Graphics;
using Android.Net;
using BriveRa.Droid.Utils;
using Java.Lang;
using NLog;
using Uri = Android.Net.Uri;

namespace BriveRa.Droid.Models
{
	public class Photo
    {
        private readonly static Logger Log = LogManager.GetCurrentClassLogger();

        public Bitmap Thumbnail { get; }

        public Uri Uri { get; }

        public Photo(Uri uri, int thumbnailWidth, int thumbnailHeight)
		{
            Uri = uri ?? throw new ArgumentNullException(nameof(uri));

            // Opens the Uri twice through the content resolver, so it must be readable when the
            // Photo is built.
            Thumbnail = Tools.DecodeSampledBitmapFromUri(uri, thumbnailWidth, thumbnailHeight);
		}

        public Photo(Uri uri, Bitmap thumbnail)
        {
            Uri = uri ?? throw new ArgumentNullException(nameof(uri));
            Thumbnail = thumbnail;
        }
    }
}
