// Stand-in for Mono.Android's Android.Graphics, drawn with SkiaSharp: bitmaps (decoded from the app's
// drawables), canvas, paint, colour filters and colours.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content.Res;
using Android.StandIn;
using SkiaSharp;

namespace Android.Graphics
{
    public enum Format
    {
        Unknown = 0,
        Translucent = -3,
        Transparent = -2,
        Opaque = -1
    }

    public class Point : Java.Lang.Object
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    public struct Color
    {
        static readonly Dictionary<string, uint> Named = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase)
        {
            ["black"] = 0xFF000000, ["darkgray"] = 0xFF444444, ["gray"] = 0xFF888888, ["lightgray"] = 0xFFCCCCCC,
            ["white"] = 0xFFFFFFFF, ["red"] = 0xFFFF0000, ["green"] = 0xFF00FF00, ["blue"] = 0xFF0000FF,
            ["yellow"] = 0xFFFFFF00, ["cyan"] = 0xFF00FFFF, ["magenta"] = 0xFFFF00FF, ["aqua"] = 0xFF00FFFF,
            ["fuchsia"] = 0xFFFF00FF, ["darkgrey"] = 0xFF444444, ["grey"] = 0xFF888888, ["lightgrey"] = 0xFFCCCCCC,
            ["lime"] = 0xFF00FF00, ["maroon"] = 0xFF800000, ["navy"] = 0xFF000080, ["olive"] = 0xFF808000,
            ["purple"] = 0xFF800080, ["silver"] = 0xFFC0C0C0, ["teal"] = 0xFF008080
        };

        readonly uint _argb;

        public Color(int argb)
        {
            _argb = unchecked((uint)argb);
        }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Transparent => new Color(0);

        /// <summary>"#RRGGBB", "#AARRGGBB" or a colour name; anything else is refused as on Android.</summary>
        public static Color ParseColor(string colorString)
        {
            // NumberStyles.HexNumber lets white space before or after the digits through, so
            // "#12345 " parses here, while Android refuses it.
            if (colorString != null && colorString.StartsWith("#") &&
                (colorString.Length == 7 || colorString.Length == 9) &&
                uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
                return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xFF000000 : value)));
            if (colorString != null && Named.TryGetValue(colorString, out var named))
                return new Color(unchecked((int)named));
            throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        public static implicit operator int(Color color) => unchecked((int)color._argb);

        internal SKColor ToSk() => new SKColor(_argb);
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum Config
        {
            Argb8888
        }

        internal Bitmap(SKBitmap pixels)
        {
            Pixels = pixels;
        }

        /// <summary>The pixels (for the stand-ins that read them).</summary>
        public SKBitmap Pixels { get; private set; }

        public int Width => Pixels.Width;
        public int Height => Pixels.Height;
        public bool IsRecycled { get; private set; }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var scaled = new SKBitmap(dstWidth, dstHeight, SKColorType.Bgra8888, SKAlphaType.Premul);
            src.Live().ScalePixels(scaled, filter ? SKFilterQuality.Medium : SKFilterQuality.None);
            return new Bitmap(scaled);
        }

        public static Bitmap FromPixels(SKBitmap pixels) => pixels == null ? null : new Bitmap(pixels);

        /// <summary>
        /// Both config and isMutable are ignored, and the copy is always 32-bit BGRA whatever was
        /// asked for.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable) => new Bitmap(Live().Copy(SKColorType.Bgra8888));

        public void Recycle()
        {
            IsRecycled = true;
            Pixels?.Dispose();
        }

        internal SKBitmap Live()
        {
            if (IsRecycled)
                throw new Java.Lang.IllegalStateException("Can't use a recycled bitmap");
            return Pixels;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Decodes a drawable of the app; null when it cannot be decoded.</summary>
        public static Bitmap DecodeResource(Resources res, int id)
        {
            if (!Phone.Drawables.TryGetValue(id, out var file))
                throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            return DecodeFile(file);
        }

        public static Bitmap DecodeFile(string pathName)
        {
            var decoded = SKBitmap.Decode(pathName);
            if (decoded == null)
                return null;
            var pixels = decoded.Copy(SKColorType.Bgra8888);
            decoded.Dispose();
            return new Bitmap(pixels);
        }
    }

    public class Matrix : Java.Lang.Object
    {
        /// <summary>
        /// The matrix stays the identity, since nothing here can change it, unlike Android's
        /// Matrix.
        /// </summary>
        internal SKMatrix Value { get; } = SKMatrix.CreateIdentity();
    }

    public class ColorFilter : Java.Lang.Object
    {
        internal SKColorFilter Filter { get; set; }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            Mode(SKBlendMode blend)
            {
                Blend = blend;
            }

            internal SKBlendMode Blend { get; }

            public static Mode SrcAtop { get; } = new Mode(SKBlendMode.SrcATop);
        }
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            Filter = SKColorFilter.CreateBlendMode(color.ToSk(), mode.Blend);
        }
    }

    public class Paint : Java.Lang.Object
    {
        internal ColorFilter ColorFilter { get; private set; }

        public ColorFilter SetColorFilter(ColorFilter filter)
        {
            ColorFilter = filter;
            return filter;
        }
    }

    public class Canvas : Java.Lang.Object
    {
        readonly Bitmap _bitmap;

        /// <summary>
        /// No mutability check is made, so a canvas can draw on a decoded bitmap here, while
        /// Android's constructor throws IllegalStateException for an immutable bitmap.
        /// </summary>
        public Canvas(Bitmap bitmap)
        {
            _bitmap = bitmap;
        }

        public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint)
        {
            // Drawing a bitmap onto itself reads a copy, so the source is not changed while it is drawn.
            using (var source = bitmap == _bitmap ? bitmap.Live().Copy() : null)
            using (var canvas = new SKCanvas(_bitmap.Live()))
            using (var skPaint = new SKPaint { ColorFilter = paint?.ColorFilter?.Filter })
            {
                canvas.SetMatrix(matrix?.Value ?? SKMatrix.CreateIdentity());
                canvas.DrawBitmap(source ?? bitmap.Live(), 0, 0, skPaint);
            }
        }
    }
}
