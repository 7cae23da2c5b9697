// Stand-in for Android.Graphics (Bitmap, BitmapFactory, Matrix, Color, Rect), Android.Graphics.Drawables,
// Android.Media.Orientation and AndroidX ExifInterface: bitmaps hand on to SkiaSharp, EXIF reading to
// MetadataExtractor.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        internal readonly int Argb;

        public Color(int color) { Argb = color; }

        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
    }

    /// <summary>
    /// Empty in this stub, unlike Android's Rect, which has left, top, right and bottom values; the
    /// padding passed to DecodeStreamAsync is never filled.
    /// </summary>
    public class Rect : Java.Lang.Object
    {
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Sk = SKMatrix.Identity;

        public bool PostRotate(float degrees)
        {
            Sk = Sk.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal readonly SKBitmap Sk;

        internal Bitmap(SKBitmap sk) { Sk = sk; }

        public int Width => Sk.Width;

        public int Height => Sk.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight),
                filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest)));

        // The (x, y, width, height) part of source, transformed by m.
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var matrix = m?.Sk ?? SKMatrix.Identity;
            var bounds = matrix.MapRect(new SKRect(0, 0, width, height));
            var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height));
            using (var canvas = new SKCanvas(result))
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(matrix);
                using var image = SKImage.FromBitmap(source.Sk);
                canvas.DrawImage(image, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height),
                    filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest));
            }
            return new Bitmap(result);
        }

        public async Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream)
        {
            using var data = Sk.Encode(format.Format, quality);
            if (data == null)
                return false;
            await stream.WriteAsync(data.ToArray());
            return true;
        }

        public class CompressFormat : Java.Lang.Object
        {
            internal readonly SKEncodedImageFormat Format;

            CompressFormat(SKEncodedImageFormat format) { Format = format; }

            public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutWidth { get; internal set; }

            public int OutHeight { get; internal set; }
        }

        // Null when the file is missing or not an image, as on Android.
        public static Bitmap DecodeFile(string pathName)
        {
            try
            {
                using var stream = File.OpenRead(pathName);
                return Decode(stream, null);
            }
            catch (IOException)
            {
                return null;
            }
        }

        public static Task<Bitmap> DecodeStreamAsync(Stream stream) => DecodeStreamAsync(stream, null, null);

        public static Task<Bitmap> DecodeStreamAsync(Stream stream, Rect outPadding, Options opts) =>
            Task.Run(() => Decode(stream, opts));

        static Bitmap Decode(Stream stream, Options opts)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            memory.Position = 0;
            using var codec = SKCodec.Create(memory);
            if (codec == null)
                return null;
            if (opts != null)
            {
                opts.OutWidth = codec.Info.Width;
                opts.OutHeight = codec.Info.Height;
                if (opts.InJustDecodeBounds)
                    return null;
            }
            var bitmap = SKBitmap.Decode(codec);
            // Like Android, the sample size is rounded down to a power of two.
            var sample = 1;
            while (opts != null && sample * 2 <= opts.InSampleSize)
                sample *= 2;
            if (bitmap != null && sample > 1)
                bitmap = bitmap.Resize(new SKImageInfo(Math.Max(1, bitmap.Width / sample), Math.Max(1, bitmap.Height / sample)),
                    new SKSamplingOptions(SKFilterMode.Linear));
            return bitmap == null ? null : new Bitmap(bitmap);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal int Alpha = 255;

        internal Drawable() { }

        /// <summary>
        /// Only stores the value, whereas on Android SetAlpha changes the drawable's opacity when
        /// it is drawn.
        /// </summary>
        public void SetAlpha(int alpha) => Alpha = alpha;
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    // Imported by the app, nothing used.
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.Media
{
    public enum Orientation
    {
        Undefined = 0,
        Rotate180 = 3,
        Rotate90 = 6,
        Rotate270 = 8,
    }
}

namespace AndroidX.ExifInterface.Media
{
    using MetadataExtractor;
    using MetadataExtractor.Formats.Exif;

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        readonly System.Collections.Generic.IReadOnlyList<MetadataExtractor.Directory> directories;

        public ExifInterface(Stream inputStream)
        {
            try
            {
                directories = ImageMetadataReader.ReadMetadata(inputStream);
            }
            catch (ImageProcessingException)
            {
                directories = Array.Empty<MetadataExtractor.Directory>();
            }
        }

        public int GetAttributeInt(string tag, int defaultValue)
        {
            // Only the orientation tag is read here, and any other tag gives defaultValue, unlike
            // AndroidX ExifInterface, which returns the integer value of any tag the image has.
            if (tag == TagOrientation &&
                directories.OfType<ExifIfd0Directory>().FirstOrDefault() is { } ifd0 &&
                ifd0.TryGetInt32(ExifDirectoryBase.TagOrientation, out var value))
                return value;
            return defaultValue;
        }

        // Latitude and longitude, or null when the image has no GPS position.
        public double[] GetLatLong()
        {
            var location = directories.OfType<GpsDirectory>().FirstOrDefault()?.GetGeoLocation();
            return location == null ? null : new[] { location.Latitude, location.Longitude };
        }
    }
}
