// Stand-in for Google Play services' vision API (Android.Gms.Vision, .Barcodes): the camera source takes its
// frames from the image the user gives the phone (Phone.SetCameraImage) and the barcode detector reads them
// with ZXing.Net.
using System;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.StandIn;
using Android.Util;
using Android.Views;
using SkiaSharp;

namespace Android.Gms.Vision
{
    public enum CameraFacing
    {
        Back = 0,
        Front = 1
    }

    public class Frame : Java.Lang.Object
    {
        Frame(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public sealed class Builder : Java.Lang.Object
        {
            Bitmap _bitmap;

            public Builder SetBitmap(Bitmap image)
            {
                _bitmap = image;
                return this;
            }

            public Frame Build() => new Frame(_bitmap ?? throw new Java.Lang.IllegalStateException("Missing image data."));
        }
    }

    public abstract class Detector : Java.Lang.Object
    {
        public interface IProcessor
        {
            void ReceiveDetections(Detections detections);
            void Release();
        }

        public class Detections : Java.Lang.Object
        {
            public Detections(SparseArray detectedItems)
            {
                DetectedItems = detectedItems;
            }

            public SparseArray DetectedItems { get; }
        }

        IProcessor _processor;

        /// <summary>
        /// Always true in this stub; the real detector can report false while its native
        /// dependencies are unavailable.
        /// </summary>
        public virtual bool IsOperational => true;

        public abstract SparseArray Detect(Frame frame);

        public void SetProcessor(IProcessor processor) => _processor = processor;

        /// <summary>Detects in frame and hands the result to the processor.</summary>
        public void ReceiveFrame(Frame frame)
        {
            var items = Detect(frame);
            _processor?.ReceiveDetections(new Detections(items));
        }

        public virtual void Release()
        {
            _processor?.Release();
            _processor = null;
        }
    }

    /// <summary>
    /// Runs the camera on its own thread: every picture the camera newly sees (after Start, or when the user
    /// gives the phone another image) goes to the detector once.
    /// </summary>
    public class CameraSource : Java.Lang.Object
    {
        readonly Detector _detector;
        readonly float _fps;
        Thread _thread;
        volatile bool _running;

        CameraSource(Detector detector, float fps)
        {
            _detector = detector;
            _fps = fps;
        }

        /// <summary>
        /// The surface holder is ignored and no preview is drawn; the real camera source shows its
        /// preview there.
        /// </summary>
        public CameraSource Start(ISurfaceHolder surfaceHolder)
        {
            if (!Phone.GrantedPermissions.Contains(Manifest.Permission.Camera))
                throw new Java.Lang.RuntimeException("Fail to connect to camera service");
            lock (this)
            {
                if (_thread != null)
                    return this;
                _running = true;
                _thread = new Thread(Run) { IsBackground = true, Name = "CameraSource" };
                _thread.Start();
            }
            return this;
        }

        public void Stop()
        {
            Thread thread;
            lock (this)
            {
                _running = false;
                thread = _thread;
                _thread = null;
            }
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join(2000);
        }

        public void Release() => Stop();

        void Run()
        {
            var seen = -1;
            var pause = (int)Math.Max(10, 1000 / Math.Max(1, _fps));
            // A real camera sends frames continuously, but this loop passes on only a newly set
            // image, polling every 1000/fps ms with a floor of 10 ms (fps 30 gives 33 ms, fps 200
            // gives 10).
            while (_running)
            {
                var version = Phone.CameraImageVersion;
                var image = Phone.CameraImage;
                if (version != seen && image != null)
                {
                    seen = version;
                    try
                    {
                        var bitmap = BitmapFactory.DecodeFile(image);
                        if (bitmap != null && _running)
                            _detector.ReceiveFrame(new Frame.Builder().SetBitmap(bitmap).Build());
                    }
                    catch (System.Exception e)
                    {
                        Phone.Crash(e);
                    }
                }
                Thread.Sleep(pause);
            }
        }

        public sealed class Builder : Java.Lang.Object
        {
            readonly Detector _detector;
            float _fps = 30;

            public Builder(Context context, Detector detector)
            {
                _detector = detector;
            }

            /// <summary>
            /// Ignored here, as are autofocus and facing; the real builder applies them to the
            /// camera.
            /// </summary>
            public Builder SetRequestedPreviewSize(int width, int height) => this;
            public Builder SetRequestedFps(float fps) { _fps = fps; return this; }
            public Builder SetAutoFocusEnabled(bool autoFocusEnabled) => this;
            public Builder SetFacing(CameraFacing facing) => this;

            public CameraSource Build() => new CameraSource(_detector, _fps);
        }
    }
}

namespace Android.Gms.Vision.Barcodes
{
    public class Barcode : Java.Lang.Object
    {
        internal Barcode(string rawValue, string format)
        {
            RawValue = rawValue;
            // Always the raw value here; the real barcode's display value can differ from it.
            DisplayValue = rawValue;
            FormatName = format;
        }

        public string RawValue { get; }
        public string DisplayValue { get; }
        /// <summary>The symbology read (ZXing's name for it).</summary>
        public string FormatName { get; }
    }

    public class BarcodeDetector : Detector
    {
        BarcodeDetector() { }

        /// <summary>Every barcode ZXing finds in the frame, in the order found.</summary>
        public override SparseArray Detect(Frame frame)
        {
            var items = new SparseArray();
            var pixels = frame.Bitmap.Pixels;
            var bytes = pixels.ColorType == SKColorType.Bgra8888 ? pixels.Bytes : pixels.Copy(SKColorType.Bgra8888).Bytes;
            var source = new ZXing.RGBLuminanceSource(bytes, pixels.Width, pixels.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32);
            var reader = new ZXing.BarcodeReaderGeneric { AutoRotate = true };
            reader.Options.TryHarder = true;
            var results = reader.DecodeMultiple(source);
            if (results != null)
                for (var i = 0; i < results.Length; i++)
                    items.Append(i, new Barcode(results[i].Text, results[i].BarcodeFormat.ToString()));
            return items;
        }

        public sealed class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }

            public BarcodeDetector Build() => new BarcodeDetector();
        }
    }
}
