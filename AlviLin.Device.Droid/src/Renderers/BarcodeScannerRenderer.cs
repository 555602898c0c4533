/*
 * Shows the Forms BarcodeScanner control on Android as an inflated layout that holds a camera
 * preview surface and a result text view. A back-facing CameraSource feeds frames into a
 * BarcodeDetector, and the detector hands each batch of results back to this renderer, which acts
 * as its processor. The Forms element drives scanning through its StartScanner and StopScanner
 * events. The surface callbacks restart or stop the camera as the preview surface comes and goes.
 * Once a barcode is found, its raw value is shown, copied to the element's Result and the camera
 * stopped, and a non-blank Result blocks further detections until a start or stop clears it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;
using Android.Widget;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Content;
using AlviLin.Device.Droid.Renderers;
using AlviLin.Device.Foundation.Controls;
using View = Android.Views.View;
using Android.Graphics;

[assembly: ExportRenderer(typeof(BarcodeScanner), typeof(BarcodeScannerRenderer))]
namespace AlviLin.Device.Droid.Renderers
{
    public class BarcodeScannerRenderer : ViewRenderer, ISurfaceHolderCallback, Detector.IProcessor
    {
        readonly Context _currentContext;

        BarcodeDetector _barcodeDetector;

        CameraSource _cameraSource;

        SurfaceView _cameraPreview;

        TextView _txtResult;

        BarcodeScanner _scanner;

        public BarcodeScannerRenderer(Context context) : base(context)
        {
            _currentContext = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {

            base.OnElementChanged(e);

            // Control is null only on the first element change, so the detector and the inflated
            // layout are built once and kept for later element changes.
            if (Control == null)
            {
                _scanner = (BarcodeScanner) e.NewElement;


                _barcodeDetector = new BarcodeDetector.Builder(_currentContext)
                    .Build();

                // Registering this renderer as the processor routes every detection batch to
                // ReceiveDetections.
                _barcodeDetector.SetProcessor(this);

                var view = ((LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.barcode_scanner, null, false);

                _cameraPreview = view.FindViewById<SurfaceView>(Resource.Id.spCameraPreview);
                _txtResult = view.FindViewById<TextView>(Resource.Id.txtResult);

                SetNativeControl(view);
            }

            if (e.OldElement != null)
            {
                _scanner.StartScanner -= OnStartScanner;
                _scanner.StopScanner -= StopScanner;
            }

            if (e.NewElement != null)
            {
                _scanner = (BarcodeScanner)e.NewElement;
                _scanner.StartScanner += OnStartScanner;
                _scanner.StopScanner += StopScanner;
            }
        }

        void StopScanner()
        {
            try {
                // Removing the callback first means a later SurfaceCreated no longer restarts the
                // camera once scanning has stopped.
                _cameraPreview.Holder.RemoveCallback(this);

                if (_cameraSource != null)
                {
                    _cameraSource.Stop();
                    // Dropping the reference makes the next start or surface creation build a
                    // fresh camera source through InitCamera.
                    _cameraSource = null;
                }

                // Clearing Result also re-enables ReceiveDetections, which ignores detections
                // while Result holds text.
                _scanner.Result = "";
                _txtResult.Text = "";
            }
            catch(Java.Lang.Exception ex)
            {
            }
        }

        void OnStartScanner()
        {
            try
            {
                _scanner.Result = "";
                _txtResult.Text = "";

                if (_cameraSource == null) {
                    InitCamera();
                }

                // The callback is added before Start so that, if the surface is destroyed and
                // recreated while scanning, SurfaceCreated starts the camera again.
                _cameraPreview.Holder.AddCallback(this);
                _cameraSource.Start(_cameraPreview.Holder);
            }
            catch(Java.Lang.Exception ex)
            {
            }
        }

        #region SurfaceView.ICallback

        void InitCamera()
        {

            // The camera delivers its frames to _barcodeDetector; the preview size and frame rate
            // are requests, and the builder settles on what the camera supports.
            _cameraSource = new CameraSource.Builder(_currentContext, _barcodeDetector)
                .SetRequestedPreviewSize(1600, 1024)
                .SetRequestedFps(15.0F)
                .SetAutoFocusEnabled(true)
                .SetFacing(CameraFacing.Back)
                .Build();

        }

        public void SurfaceChanged(ISurfaceHolder holder, global::Android.Graphics.Format format, int width, int height)
        {
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            try
            {
                if (_cameraSource == null) {
                    InitCamera();
                }

                _cameraSource.Start(_cameraPreview.Holder);
            }
            catch(Java.Lang.Exception ex)
            {
            }
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            try
            {
                // The null-conditional covers the case where the surface goes away after
                // StopScanner or a scan has already cleared or stopped the camera.
                _cameraSource?.Stop();
            }
            catch { }
        }
        #endregion

        #region Detector.IProcessor
        public void ReceiveDetections(Detector.Detections detections)
        {
            // Prevent processing and duplicate results from popping up
            if(!string.IsNullOrWhiteSpace(_scanner.Result)) {
                return;
            }

            // store detected items in a sparse array
            var barcodeResults = detections.DetectedItems;

            // DetectedItems is a sparse array keyed by tracking id, and only the entry at index 0
            // is used when several codes are in view.
            if (barcodeResults.Size() > 0)
            {
                // grab the first barcode in the sparse array
                var barcodeValue = ((Barcode)barcodeResults.ValueAt(0)).RawValue;


                // Post queues the block onto the UI thread that owns the text view, where the
                // view, the Forms property and the camera stop are handled together.
                _txtResult.Post(() =>
                {
                    // Stop processing so we don't detect during the scan cycle
                    detections.DetectedItems.Clear();

                    // Show them that we got a result
                    _scanner.Vibrate(100);

                    // assign the barcode value to the textview
                    _txtResult.Text = barcodeValue;

                    // assign the result to the control for sharing with Xamarin.Forms
                    _scanner.Result = barcodeValue;

                    // Stop the camera
                    _cameraSource?.Stop();
                });
                // Removed right away, so a recreated surface will not restart the camera after a
                // successful scan.
                _cameraPreview.Holder.RemoveCallback(this);

            }
        }

        public void Release()
        {
        }
        #endregion
    }
}
