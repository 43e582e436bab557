// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables: bitmaps keep their size and
// the bytes they were decoded from; where they are drawn on they become a blank image of their size.
namespace Android.Graphics
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Threading.Tasks;
    using Android.Content.Res;
    using AndroidStandIn;

    public struct Color
    {
        private readonly int argb;
        public Color(int argb) => this.argb = argb;

        public Color(int r, int g, int b) : this(255 << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255))
        {
        }

        public Color(int r, int g, int b, int a) : this((a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255))
        {
        }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));
        public static Color Transparent => new Color(0);
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);
        public static int GetAlphaComponent(int color) => (color >> 24) & 255;
        public static int GetRedComponent(int color) => (color >> 16) & 255;
        public static int GetGreenComponent(int color) => (color >> 8) & 255;
        public static int GetBlueComponent(int color) => color & 255;

        public static Color ParseColor(string colorString)
        {
            var s = colorString?.Trim() ?? string.Empty;
            if (s.StartsWith("#") && (s.Length == 7 || s.Length == 9))
            {
                var value = Convert.ToUInt32(s.Substring(1), 16);
                return new Color(unchecked((int)(s.Length == 7 ? value | 0xFF000000 : value)));
            }

            switch (s.ToLowerInvariant())
            {
                case "black": return Black;
                case "white": return White;
                case "gray": return new Color(unchecked((int)0xFF888888));
                case "lightgray": return new Color(unchecked((int)0xFFCCCCCC));
                case "red": return new Color(unchecked((int)0xFFFF0000));
                case "green": return new Color(unchecked((int)0xFF00FF00));
                case "blue": return new Color(unchecked((int)0xFF0000FF));
                case "transparent": return Transparent;
                default: throw new Java.Lang.Exception("Unknown color");
            }
        }

        public int ToArgb() => argb;
        public override string ToString() => "#" + argb.ToString("X8");
        public static implicit operator int(Color color) => color.argb;
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public class Typeface : Java.Lang.Object
    {
        public static Typeface Default { get; } = new Typeface();
        public static Typeface DefaultBold { get; } = new Typeface();
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        private readonly Config config;
        private int[] pixels;
        private byte[] encoded;

        internal Bitmap(int width, int height, Config config, byte[] encoded)
        {
            Width = width;
            Height = height;
            this.config = config ?? Config.Argb8888;
            this.encoded = encoded;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// Every bitmap starts mutable here, decoded ones included, while Android's BitmapFactory
        /// returns immutable bitmaps unless asked otherwise; SetPixels writes whatever this says.
        /// </summary>
        public bool IsMutable { get; private set; } = true;

        public bool IsRecycled { get; private set; }

        /// <summary>
        /// Always four bytes a pixel, even for Rgb565, which takes two bytes a pixel on Android.
        /// </summary>
        public int ByteCount => Width * Height * 4;
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, config, null);

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (m == null || m.IsIdentity)
            {
                var copy = new Bitmap(width, height, source.config, x == 0 && y == 0 && width == source.Width && height == source.Height ? source.encoded : null);
                if (copy.encoded == null && source.pixels != null)
                {
                    copy.pixels = new int[width * height];
                    for (var row = 0; row < height; row++)
                    {
                        Array.Copy(source.pixels, ((y + row) * source.Width) + x, copy.pixels, row * width, width);
                    }
                }

                return copy;
            }

            var size = m.Map(width, height);
            // Only the size follows the matrix: a 90° turn of 40x30 gives 30x40, but a 45° turn
            // stays 40x30, where Android makes the bitmap big enough for the turned bounds; the
            // source's bytes are kept, so Compress writes the image unturned.
            return new Bitmap(size.Item1, size.Item2, source.config, source.encoded);
        }

        /// <summary>
        /// Keeps the source's encoded bytes, so Compress writes the image at its old size, not
        /// dstWidth by dstHeight as Android would.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight, src.config, src.encoded);
        public Config GetConfig() => config;

        public Bitmap Copy(Config config, bool isMutable) =>
            new Bitmap(Width, Height, config, encoded) { pixels = (int[])pixels?.Clone(), IsMutable = isMutable };

        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            var source = Pixels;
            for (var row = 0; row < height; row++)
            {
                Array.Copy(source, ((y + row) * Width) + x, pixels, offset + (row * stride), width);
            }
        }

        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            var target = Pixels;
            for (var row = 0; row < height; row++)
            {
                Array.Copy(pixels, offset + (row * stride), target, ((y + row) * Width) + x, width);
            }

            encoded = null;
        }

        /// <summary>
        /// A decoded bitmap holds no pixels, so this gives 0 (transparent) at every point, where
        /// Android gives the decoded colour.
        /// </summary>
        public int GetPixel(int x, int y) => Pixels[(y * Width) + x];
        /// <summary>
        /// Only sets the flag and pixels stay readable, whereas Android throws on pixel access to a
        /// recycled bitmap.
        /// </summary>
        public void Recycle() => IsRecycled = true;

        /// <summary>Writes the bytes this bitmap was decoded from, or else a PNG of its pixels (whatever format is asked).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // The quality argument is ignored as well, so a Jpeg request gives the source's own
            // bytes or a PNG.
            var bytes = encoded ?? Png.Encode(Width, Height, Pixels);
            stream.Write(bytes, 0, bytes.Length);
            return true;
        }

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.FromResult(Compress(format, quality, stream));
        internal int[] Pixels => pixels ?? (pixels = new int[Width * Height]);
        internal void Drawn() => encoded = null;

        public sealed class Config : Java.Lang.Object
        {
            private readonly string name;
            private Config(string name) => this.name = name;
            public static Config Argb8888 { get; } = new Config("ARGB_8888");
            public static Config Rgb565 { get; } = new Config("RGB_565");
            public override string ToString() => name;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private readonly string name;
            private CompressFormat(string name) => this.name = name;
            public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG");
            public static CompressFormat Png { get; } = new CompressFormat("PNG");
            public override string ToString() => name;
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Resources res, int id) => DecodeResource(res, id, null);

        /// <summary>
        /// The resource is read at its stored size and res is not used; Android scales decoded
        /// resources by screen density by default.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id, Options opts)
        {
            using (var stream = Device.OpenDrawable(id))
            {
                return DecodeStream(stream, null, opts);
            }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            var size = ImageSize(bytes);
            if (size == null)
            {
                // On a format it cannot read, this returns null without touching opts, where
                // Android sets OutWidth and OutHeight to -1.
                return null;
            }

            // Any sample size divides the sides, 3 turning 300x200 into 100x66, whereas Android
            // rounds it down to a power of two (2, giving 150x100).
            var sample = Math.Max(1, opts?.InSampleSize ?? 1);
            var width = size.Item1 / sample;
            var height = size.Item2 / sample;
            if (opts != null)
            {
                opts.OutWidth = width;
                opts.OutHeight = height;
                opts.OutMimeType = size.Item3;
                if (opts.InJustDecodeBounds)
                {
                    return null;
                }
            }

            return new Bitmap(width, height, Bitmap.Config.Argb8888, bytes);
        }

        public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return DecodeByteArray(memory.ToArray(), 0, (int)memory.Length, opts);
            }
        }

        public static Task<Bitmap> DecodeStreamAsync(Stream stream) => Task.FromResult(DecodeStream(stream));
        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            var bytes = File.ReadAllBytes(pathName);
            return DecodeByteArray(bytes, 0, bytes.Length, opts);
        }

        /// <summary>Width, height and MIME type from a PNG, JPEG or GIF header (null for anything else).</summary>
        private static Tuple<int, int, string> ImageSize(byte[] b)
        {
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                return Tuple.Create(BigEndian(b, 16, 4), BigEndian(b, 20, 4), "image/png");
            }

            if (b.Length >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
            {
                return Tuple.Create(b[6] | b[7] << 8, b[8] | b[9] << 8, "image/gif");
            }

            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                var i = 2;
                while (i + 9 < b.Length && b[i] == 0xFF)
                {
                    var marker = b[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        return Tuple.Create(BigEndian(b, i + 7, 2), BigEndian(b, i + 5, 2), "image/jpeg");
                    }

                    i += 2 + BigEndian(b, i + 2, 2);
                }
            }

            return null;
        }

        private static int BigEndian(byte[] b, int index, int count)
        {
            var value = 0;
            for (var i = 0; i < count; i++)
            {
                value = (value << 8) | b[index + i];
            }

            return value;
        }

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }

            public string OutMimeType { get; set; }
        }
    }

    /// <summary>Writes RGBA PNG files (what a drawn-on bitmap compresses to).</summary>
    internal static class Png
    {
        private static readonly uint[] CrcTable = MakeCrcTable();

        public static byte[] Encode(int width, int height, int[] argb)
        {
            var raw = new byte[height * ((width * 4) + 1)];
            for (int y = 0, i = 0; y < height; y++)
            {
                raw[i++] = 0;
                for (var x = 0; x < width; x++)
                {
                    var c = argb[(y * width) + x];
                    raw[i++] = (byte)(c >> 16);
                    raw[i++] = (byte)(c >> 8);
                    raw[i++] = (byte)c;
                    raw[i++] = (byte)(c >> 24);
                }
            }

            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                var header = new byte[13];
                Put(header, 0, (uint)width);
                Put(header, 4, (uint)height);
                header[8] = 8;
                header[9] = 6;
                Chunk(png, "IHDR", header);
                Chunk(png, "IDAT", Zlib(raw));
                Chunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static byte[] Zlib(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                output.WriteByte(0x78);
                output.WriteByte(0x9C);
                using (var deflate = new DeflateStream(output, CompressionLevel.Fastest, true))
                {
                    deflate.Write(data, 0, data.Length);
                }

                uint a = 1, b = 0;
                foreach (var d in data)
                {
                    a = (a + d) % 65521;
                    b = (b + a) % 65521;
                }

                var adler = new byte[4];
                Put(adler, 0, (b << 16) | a);
                output.Write(adler, 0, 4);
                return output.ToArray();
            }
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var buffer = new byte[data.Length + 12];
            Put(buffer, 0, (uint)data.Length);
            for (var i = 0; i < 4; i++)
            {
                buffer[4 + i] = (byte)type[i];
            }

            Array.Copy(data, 0, buffer, 8, data.Length);
            var crc = 0xFFFFFFFFu;
            for (var i = 4; i < data.Length + 8; i++)
            {
                crc = CrcTable[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            }

            Put(buffer, data.Length + 8, crc ^ 0xFFFFFFFFu);
            png.Write(buffer, 0, buffer.Length);
        }

        private static void Put(byte[] b, int index, uint value)
        {
            b[index] = (byte)(value >> 24);
            b[index + 1] = (byte)(value >> 16);
            b[index + 2] = (byte)(value >> 8);
            b[index + 3] = (byte)value;
        }

        private static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }

                table[n] = c;
            }

            return table;
        }
    }

    public class Canvas : Java.Lang.Object
    {
        private readonly Bitmap bitmap;
        public Canvas(Bitmap bitmap) => this.bitmap = bitmap;
        /// <summary>
        /// The source bitmap, its position and the paint with any colour filter go unused, so
        /// several bitmaps drawn onto one compress the same as an empty one.
        /// </summary>
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) => this.bitmap.Drawn();
        public void DrawOval(RectF oval, Paint paint) => bitmap.Drawn();
        public void DrawColor(Color color) => bitmap.Drawn();
    }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }

        public Color Color { get; set; }

        public ColorFilter ColorFilter { get; private set; }

        public ColorFilter SetColorFilter(ColorFilter filter) => ColorFilter = filter;
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            Color = color;
            Mode = mode;
        }

        internal Color Color { get; }

        internal PorterDuff.Mode Mode { get; }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            private readonly string name;
            private Mode(string name) => this.name = name;
            public static Mode Add { get; } = new Mode("ADD");
            public static Mode Multiply { get; } = new Mode("MULTIPLY");
            public static Mode SrcIn { get; } = new Mode("SRC_IN");
            public static Mode SrcAtop { get; } = new Mode("SRC_ATOP");
            public override string ToString() => name;
        }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }
    }

    public class Point : Java.Lang.Object
    {
        public Point()
        {
        }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public Point(Point src) : this(src.X, src.Y)
        {
        }

        public int X { get; set; }

        public int Y { get; set; }

        public override string ToString() => $"Point({X}, {Y})";
    }

    /// <summary>A transform kept as a scale and a rotation (enough to size the bitmaps it makes).</summary>
    public class Matrix : Java.Lang.Object
    {
        private float scaleX = 1;
        private float scaleY = 1;
        private float degrees;
        public bool IsIdentity => scaleX == 1 && scaleY == 1 && degrees % 360 == 0;

        public void SetScale(float sx, float sy)
        {
            scaleX = sx;
            scaleY = sy;
            degrees = 0;
        }

        public void SetRotate(float degrees)
        {
            scaleX = scaleY = 1;
            this.degrees = degrees;
        }

        public bool PostScale(float sx, float sy)
        {
            scaleX *= sx;
            scaleY *= sy;
            return true;
        }

        public bool PostRotate(float degrees)
        {
            this.degrees += degrees;
            return true;
        }

        internal Tuple<int, int> Map(int width, int height)
        {
            var w = (int)Math.Round(Math.Abs(width * scaleX));
            var h = (int)Math.Round(Math.Abs(height * scaleY));
            return Math.Abs(degrees % 180) == 90 ? Tuple.Create(h, w) : Tuple.Create(w, h);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal Drawable(int resourceId, int intrinsicWidth, int intrinsicHeight)
        {
            ResourceId = resourceId;
            IntrinsicWidth = intrinsicWidth;
            IntrinsicHeight = intrinsicHeight;
        }

        internal int ResourceId { get; }

        public int IntrinsicWidth { get; }

        public int IntrinsicHeight { get; }
    }
}
