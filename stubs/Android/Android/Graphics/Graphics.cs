// Stand-in for the Android host: colours, drawables and bitmaps. Bitmaps hand on to SkiaSharp
// (decode, scale, JPEG encode), so the photo code works on real files.
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public int ToArgb()
        {
            return _argb;
        }

        public override string ToString()
        {
            return "#" + _argb.ToString("X8");
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SKBitmap skia)
        {
            Skia = skia;
        }

        public enum CompressFormat
        {
            Jpeg,
            Png,
        }

        internal SKBitmap Skia { get; private set; }

        public int Width => Skia.Width;
        public int Height => Skia.Height;
        public bool IsRecycled => Skia == null;

        /// <summary>
        /// Frees the pixels; Dispose only drops the managed wrapper, as in Xamarin.
        /// </summary>
        public void Recycle()
        {
            Skia?.Dispose();
            Skia = null;
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
            // Always returns a new bitmap; Android hands back the source itself when the size is
            // unchanged, so recycling the result there recycles the source.
            return new Bitmap(src.Skia.Resize(new SKImageInfo(dstWidth, dstHeight), sampling));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var skiaFormat = format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
            using (var data = Skia.Encode(skiaFormat, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>
        /// Null when the file is missing or not an image, or when only the bounds were asked for.
        /// </summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName))
                return null;
            using (var codec = SKCodec.Create(pathName))
            {
                if (codec == null)
                    return null;
                if (opts != null)
                {
                    opts.OutWidth = codec.Info.Width;
                    opts.OutHeight = codec.Info.Height;
                    if (opts.InJustDecodeBounds)
                        return null;
                }
                // Decodes at full size and then scales, where Android decodes directly at the
                // sampled size.
                var decoded = SKBitmap.Decode(codec);
                // Any sample size divides the dimensions as given, so 3 turns 900 pixels into 300;
                // Android rounds the sample size down to a power of two, so 3 acts as 2 and gives
                // 450.
                var sample = opts == null ? 1 : System.Math.Max(1, opts.InSampleSize);
                if (decoded == null || sample == 1)
                    return decoded == null ? null : new Bitmap(decoded);
                var scaled = decoded.Resize(new SKImageInfo(System.Math.Max(1, decoded.Width / sample), System.Math.Max(1, decoded.Height / sample)), new SKSamplingOptions(SKFilterMode.Linear));
                decoded.Dispose();
                return new Bitmap(scaled);
            }
        }

        public static Task<Bitmap> DecodeFileAsync(string pathName, Options opts)
        {
            return Task.Run(() => DecodeFile(pathName, opts));
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// A drawable resource, known here by its name (the device shows the name).
    /// </summary>
    public class Drawable : Java.Lang.Object
    {
        internal Drawable(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class BitmapDrawable : Drawable
    {
        internal BitmapDrawable(Bitmap bitmap) : base("bitmap")
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }
}
