// Stand-in for SignaturePad.Forms' SignaturePadView: a view that keeps the strokes drawn on it and
// gives them back as an image (PNG or JPEG, drawn with SkiaSharp). The phone (the host) draws a
// stroke through AddStroke, as a finger on the screen would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    public class SignaturePadView : View
    {
        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        readonly List<Point[]> _strokes = new List<Point[]>();

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        /// <summary>Every point of every stroke, in the order drawn (view units).</summary>
        public IEnumerable<Point> Points
        {
            get
            {
                lock (_strokes)
                    return _strokes.SelectMany(s => s).ToArray();
            }
        }

        public bool IsBlank
        {
            get
            {
                lock (_strokes)
                    return _strokes.Count == 0;
            }
        }

        /// <summary>Adds one stroke (finger down, moves, up) through points in view units.</summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points?.ToArray() ?? new Point[0];
            if (stroke.Length == 0)
                return;
            lock (_strokes)
                _strokes.Add(stroke);
            OnPropertyChanged(nameof(IsBlank));
        }

        public void Clear()
        {
            lock (_strokes)
                _strokes.Clear();
            OnPropertyChanged(nameof(IsBlank));
        }

        /// <summary>
        /// The strokes drawn on fillColor, cropped to them with a margin of the stroke width; null when
        /// the pad is blank.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Color strokeColor, Color fillColor)
        {
            Point[][] strokes;
            lock (_strokes)
                strokes = _strokes.ToArray();
            if (strokes.Length == 0)
                return Task.FromResult<Stream>(null);

            var width = Math.Max(1f, StrokeWidth);
            var all = strokes.SelectMany(s => s).ToArray();
            var left = (float)all.Min(p => p.X) - width;
            var top = (float)all.Min(p => p.Y) - width;
            var pixelWidth = (int)Math.Ceiling(all.Max(p => p.X) - left + width);
            var pixelHeight = (int)Math.Ceiling(all.Max(p => p.Y) - top + width);

            using (var surface = SKSurface.Create(new SKImageInfo(pixelWidth, pixelHeight)))
            using (var paint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = StrokeWidth,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                Color = ToSkia(strokeColor.IsDefault ? StrokeColor : strokeColor)
            })
            {
                var canvas = surface.Canvas;
                canvas.Clear(fillColor.IsDefault ? SKColors.Transparent : ToSkia(fillColor));
                canvas.Translate(-left, -top);
                foreach (var stroke in strokes)
                {
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                        // A single touch leaves a dot: a zero-length line with round caps.
                        foreach (var p in stroke.Length == 1 ? stroke : stroke.Skip(1))
                            path.LineTo((float)p.X, (float)p.Y);
                        canvas.DrawPath(path, paint);
                    }
                }
                canvas.Flush();

                using (var image = surface.Snapshot())
                using (var data = image.Encode(format == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 100))
                {
                    var stream = new MemoryStream();
                    data.SaveTo(stream);
                    stream.Position = 0;
                    return Task.FromResult<Stream>(stream);
                }
            }
        }

        static SKColor ToSkia(Color color) =>
            new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
