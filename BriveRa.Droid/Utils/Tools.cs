/*
 * Static Android helpers for opening a browser, showing and hiding the soft keyboard, checking
 * location providers and Play services, converting dp and sp to pixels, and building bitmaps. The
 * bitmap helpers compose a map marker from a base bitmap, a colored disc and an icon, tint a
 * bitmap, and decode images at reduced size. DecodeSampledBitmapFromUri reads a content Uri twice:
 * once for its bounds and once for its pixels, using a power-of-two sample size from
 * CalculateInSampleSize. It then rotates the result by the orientation GetOrientation finds.
 */
using System;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Gms.Common;
using Android.Graphics;
using Android.Locations;
using Android.Media;
using Android.Net;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.Core.Content;
using BriveRa.Models.Orm;
using NLog;
using Xamarin.Essentials;
using Resources = Android.Content.Res.Resources;
using Uri = Android.Net.Uri;

namespace BriveRa.Droid.Utils
{
    public static class Tools
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public static void StartBrowserIntent(Context context, Uri uri)
        {
            var intent = new Intent(Intent.ActionView, uri);
            context.StartActivity(intent);
        }

        public static void HideKeyboard(View view)
        {
            // A null view is ignored; if the input method is not active there is nothing to hide,
            // and any failure is only logged.
            if (view == null)
            {
                return;
            }
            try
            {
                InputMethodManager inputMethodManager =
                    (InputMethodManager)view.Context.GetSystemService(Context.InputMethodService);
                if (!inputMethodManager.IsActive)
                {
                    return;
                }
                inputMethodManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public static void ShowKeyboard(View view)
        {
            if (view == null)
            {
                return;
            }
            try
            {
                InputMethodManager inputMethodManager =
                    (InputMethodManager)view.Context.GetSystemService(Context.InputMethodService);
                if (!inputMethodManager.IsActive)
                {
                    return;
                }

                // Implicit means the user did not explicitly ask for the keyboard, so the system
                // may decline to show it.
                inputMethodManager.ShowSoftInput(view, ShowFlags.Implicit);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public static bool IsLocationEnabled(Activity activity)
        {
            LocationManager locationManager = (LocationManager)activity.GetSystemService(Context.LocationService);

            bool gpsEnabled = locationManager.IsProviderEnabled(LocationManager.GpsProvider);
            bool networkEnabled = locationManager.IsProviderEnabled(LocationManager.NetworkProvider);

            // Either the GPS or the network provider being on is enough.
            return gpsEnabled || networkEnabled;
        }

        public static bool IsPlayServicesAvailable(Context context)
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
            // Any other result, including one the user could resolve by updating Play services,
            // counts as unavailable.
            return resultCode == ConnectionResult.Success;
        }

        public static int ToPixel(float dp)
        {
            DisplayMetrics metrics = Resources.System.DisplayMetrics;
            // DensityDpi divided by 160 is the density scale; for example, 24 dp at 480 dpi gives
            // 24 × 3 = 72 px, rounded half up.
            return Java.Lang.Math.Round(dp * ((int)metrics.DensityDpi / 160f));
        }

        public static float SpToPixel(float sp)
        {
            float scaledDensity = Resources.System.DisplayMetrics.ScaledDensity;
            // Unlike ToPixel this is not rounded, and it follows the user's font-size setting.
            return sp * scaledDensity;
        }

        /// <summary>
        /// Draws onto a copy of map: a colored disc 24 dp wide at its center, then the named
        /// drawable scaled to 16 dp on top.
        /// </summary>
        public static Bitmap AddIconToMap(Context context, Bitmap map, string iconName, bool isRequestLocal)
        {
            var rid = MainApplication.Current.DrawableIdByIconName[iconName];
            var icon = BitmapFactory.DecodeResource(context.Resources, rid);

            // The source may be immutable, so it is first drawn onto a new bitmap of the same size
            // and config.
            Bitmap mutableBitmap = Bitmap.CreateBitmap(map.Width, map.Height, map.GetConfig());
            Canvas canvas = new Canvas(mutableBitmap);
            canvas.DrawBitmap(map, 0, 0, null);

            int size = ToPixel(24);

            // Example: a 100 px wide map at 480 dpi gives size 72, left (100 − 72) / 2 = 14 and
            // right (100 + 72) / 2 = 86.
            int left = (map.Width - size) / 2;
            int top = (map.Height - size) / 2;
            int right = (map.Width + size) / 2;
            int bottom = (map.Height + size) / 2;
            RectF oval = new RectF(left, top, right, bottom);

            // Local requests get cerise; all others get the online marker color.
            int colorId = isRequestLocal ? Resource.Color.cerise : Resource.Color.markerOnlinePrimaryColor;

            Color paintColor = new Color(ContextCompat.GetColor(context, colorId));
            Paint paint = new Paint();
            // The paint keeps its default opaque black, so adding the filter color gives the disc
            // exactly the chosen color. The same paint also adds that color to every pixel of the
            // icon drawn below.
            paint.SetColorFilter(new PorterDuffColorFilter(paintColor, PorterDuff.Mode.Add));
            paint.AntiAlias = true;
            canvas.DrawOval(oval, paint);

            size = ToPixel(16);
            left = (map.Width - size) / 2;
            top = (map.Height - size) / 2;
            right = (map.Width + size) / 2;
            bottom = (map.Height + size) / 2;
            Bitmap resizeIcon = Bitmap.CreateScaledBitmap(icon, size, size, false);
            canvas.DrawBitmap(resizeIcon, left, top, paint);

            return mutableBitmap;
        }

        /// <summary>
        /// Replaces the RGB of every pixel that is not fully transparent with the given color and
        /// scales its alpha by the color's alpha. Example: color alpha 128 with pixel alpha 255
        /// gives 128, and with pixel alpha 100 gives 50. Fully transparent pixels are left
        /// unchanged.
        /// </summary>
        public static Bitmap GetColoredBitmap(Bitmap bitmap, int color)
        {
            int A, R, G, B;
            A = Color.GetAlphaComponent(color);
            R = Color.GetRedComponent(color);
            G = Color.GetGreenComponent(color);
            B = Color.GetBlueComponent(color);

            var width = bitmap.Width;
            var height = bitmap.Height;
            var pixels = new int[bitmap.Width * bitmap.Height];
            bitmap.GetPixels(pixels, 0, width, 0, 0, width, height);

            for (int i = 0; i < pixels.Length; i++)
            {
                var pixelAlpha = Color.GetAlphaComponent(pixels[i]);
                if (pixelAlpha != 0)
                    pixels[i] = Color.Argb((int)((pixelAlpha * A) / 255f), R, G, B);
            }

            // The copy is mutable ARGB_8888, so SetPixels can write to it whatever the source's
            // config.
            var coloredBitmap = bitmap.Copy(Bitmap.Config.Argb8888, true);
            coloredBitmap.SetPixels(pixels, 0, width, 0, 0, width, height);

            return coloredBitmap;
        }

        /// <summary>
        /// The first stream is consumed by the bounds pass, so a second one is opened for the real
        /// decode.
        /// </summary>
        public static Bitmap DecodeSampledBitmapFromUri(Uri uri, int reqWidth, int reqHeight)
        {
            // 1st step. Decode with inJustDecodeBounds=true to check dimensions
            var stream = Android.App.Application.Context.ContentResolver.OpenInputStream(uri);

            var options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };

            // With InJustDecodeBounds set, only OutWidth and OutHeight are filled and no pixels
            // are allocated.
            BitmapFactory.DecodeStream(stream, null, options);
            stream.Close();
            stream.Dispose();

            stream = Android.App.Application.Context.ContentResolver.OpenInputStream(uri);

            // Calculate inSampleSize
            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

            // Decode bitmap with inSampleSize set
            options.InJustDecodeBounds = false;
            var bmp = BitmapFactory.DecodeStream(stream, null, options);
            stream.Close();
            stream.Dispose();

            var orientation = GetOrientation(uri);
            return RotateImage(bmp, orientation);
        }

        /// <summary>
        /// Same two-pass decode for a drawable resource, but without rotation.
        /// </summary>
        public static Bitmap DecodeSampledBitmapFromResource(Android.Content.Res.Resources res, int resId, int reqWidth, int reqHeight)
        {
            // First decode with inJustDecodeBounds=true to check dimensions
            var options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };
            BitmapFactory.DecodeResource(res, resId, options);

            // Calculate inSampleSize
            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

            // Decode bitmap with inSampleSize set
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeResource(res, resId, options);
        }

        /// <summary>
        /// Queries the orientation column in degrees and maps 90, 180 and 270; any other value,
        /// including 0, stays Undefined. When the query returns no cursor and the Uri is a file
        /// Uri, it reads the EXIF orientation tag instead, defaulting to Normal.
        /// </summary>
        public static Orientation GetOrientation(Uri photoUri)
        {
            Orientation orientation = Orientation.Undefined;

            var cursor = Android.App.Application.Context.ContentResolver.Query(photoUri, new[] { "orientation" }, null, null, null);
            if (cursor != null)
            {
                if (cursor.MoveToFirst())
                {
                    // Column 0 is the only column requested.
                    int orientationInt = cursor.GetInt(0);
                    switch (orientationInt)
                    {
                        case 90:
                            orientation = Orientation.Rotate90;
                            break;
                        case 180:
                            orientation = Orientation.Rotate180;
                            break;
                        case 270:
                            orientation = Orientation.Rotate270;
                            break;
                    }
                }
                cursor.Close();
            }
            else
            {
                if (photoUri.Scheme == "file")
                {
                    orientation = (Orientation)(new ExifInterface(photoUri.Path)).GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Normal);
                }
            }

            return orientation;
        }

        /// <summary>
        /// Undefined and Normal return the same bitmap. Every other orientation builds a
        /// rotate-and-mirror matrix and returns a new bitmap. The numbers in the case comments are
        /// the EXIF orientation values.
        /// </summary>
        private static Bitmap RotateImage(Bitmap image, Orientation orientation)
        {
            //check orientation
            if (orientation == Orientation.Undefined || orientation == Orientation.Normal)
                return image;

            //create new matrix
            Matrix matrix = new Matrix();

            switch (orientation)
            {
                case Orientation.FlipHorizontal: //2
                    matrix.SetScale(-1, 1);
                    break;
                case Orientation.Rotate180: //3
                    matrix.SetRotate(180);
                    break;
                case Orientation.FlipVertical: //4
                    matrix.SetRotate(180);
                    // PostScale runs after the rotation, so rotating 180 degrees and then
                    // mirroring horizontally gives a vertical flip.
                    matrix.PostScale(-1, 1);
                    break;
                case Orientation.Transpose: //5
                    matrix.SetRotate(90);
                    matrix.PostScale(-1, 1);
                    break;
                case Orientation.Rotate90: //6
                    matrix.SetRotate(90);
                    break;
                case Orientation.Transverse: //7
                    matrix.SetRotate(-90);
                    matrix.PostScale(-1, 1);
                    break;
                case Orientation.Rotate270: //8
                    matrix.SetRotate(-90);
                    break;
            }

            //rotate the Bitmap
            return Bitmap.CreateBitmap(image, 0, 0, image.Width, image.Height, matrix, true);
        }

        /// <summary>
        /// Example: a 4000×3000 image requested at 800×600 has halves of 2000 and 1500. Both stay
        /// above the request at sizes 1 and 2, so the loop reaches 4. At 4, 1500/4 = 375 is not
        /// above 600, so the loop stops and returns 4, which decodes at 1000×750. An image no
        /// larger than the request on both sides keeps 1.
        /// </summary>
        public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            var height = options.OutHeight;
            var width = options.OutWidth;
            var inSampleSize = 1;

            if (height > reqHeight || width > reqWidth)
            {
                var halfHeight = height / 2;
                var halfWidth = width / 2;

                /* Calculate the largest inSampleSize value that is a power of 2 and 
                   keeps both height and width larger than the requested height and width. */
                while ((halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }
    }
}
