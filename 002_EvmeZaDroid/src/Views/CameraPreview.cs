/*
 * Native view that shows a live Camera2 preview from the first listed camera and scans its frames
 * for QR codes with ML Kit, raising OnDetected with the decoded display values. The TextureView's
 * surface listener drives the lifecycle: an available surface opens the camera, the device
 * callback builds a session feeding both the texture and an ImageReader, and the session callback
 * starts a repeating preview request. A destroyed surface closes everything. Camera and frame
 * callbacks run on a dedicated handler thread, and frames are scanned one at a time, only while
 * scanning is on.
 */
using Android;
using Android.Content.PM;
using Android.Content;
using Android.Gms.Tasks;
using Android.Graphics;
using Android.Hardware;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Google.MLKit.Vision.BarCode;
using Xamarin.Google.MLKit.Vision.Barcode.Common;
using Xamarin.Google.MLKit.Vision.Common;
using Android.Gms.Common.Util.Concurrent;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using EvmeZa.Droid.Views;

namespace EvmeZa.Droid.Views
{
    public class CameraPreview : ViewGroup, ImageReader.IOnImageAvailableListener
    {
        Context CameraContext;
        /// <summary>
        /// Up to three images may be held from the reader at once; each acquired image is closed
        /// after use so new frames keep arriving within that limit.
        /// </summary>
        const int MaxFrame = 3;
        private static readonly int MAX_PREVIEW_WIDTH = 1920;
        private static readonly int MAX_PREVIEW_HEIGHT = 1080;      
        /// <summary>
        /// Static, so one scanning switch is shared by every CameraPreview instance, and the latest
        /// constructor or SetIsScanning call decides it.
        /// </summary>
        private static bool isScanning = false;

        private TextureView textureView;
        private HandlerThread mBackgroundThread;
        /// <summary>
        /// Created on each open and nulled on close; device, session and image callbacks are all
        /// delivered through it.
        /// </summary>
        public Handler mBackgroundHandler;
        private string _cameraID;
        private SurfaceTexture texture;
        private CameraDevice _cameraDevice;
        private CameraCaptureSession _cameraCaptureSession;
        private CaptureRequest.Builder _captureRequestBuilder;
        private CameraManager manager;
        private CameraCharacteristics characteristics;
        private ImageReader _imgReader;
        /// <summary>
        /// Chosen on the first open only; later opens reuse it even if the view has changed size.
        /// </summary>
        private Android.Util.Size imgDimension; 
        private IBarcodeScanner barcodeDetector;
        private SurfaceListener surfaceListener;
        public event Action<List<string>> OnDetected;

        /// <summary>
        /// Set while a frame is being decoded, so frames arriving in the meantime are closed
        /// unprocessed.
        /// </summary>
        private Boolean IsProcessingImg = false;
        /// <summary>
        /// Starts true, is set true when a device opens, and is cleared by StopCapture or a
        /// disconnect; StartCapture reopens only when it is false.
        /// </summary>
        private bool isCapturing = true;

        /// <summary>
        /// Only builds the TextureView and records the scanning choice; the camera opens later,
        /// once the texture's surface becomes available.
        /// </summary>
        public CameraPreview(Context context, bool startScanningOnCreate) : base(context)
        {
            manager = (CameraManager)MainActivity.getInstance().GetSystemService(Context.CameraService);
            CameraContext = context;
            isScanning = startScanningOnCreate;

            surfaceListener = new SurfaceListener(this);
            textureView = new TextureView(context)
            {
                SurfaceTextureListener = surfaceListener
            };
            AddView(textureView);
        }

        /// <summary>
        /// Closes the camera when a session or background thread exists, and marks capture as
        /// stopped so a later StartCapture reopens it.
        /// </summary>
        public void StopCapture()
        {
            if (_cameraCaptureSession != null || mBackgroundThread != null)
            {
                closeCamera();
            }
            isCapturing = false;
        }

        /// <summary>
        /// Does nothing while capture is marked active, which includes a new instance whose surface
        /// has not yet opened the camera.
        /// </summary>
        public void StartCapture()
        {
            if (!isCapturing)
            {
                openCamera();
            }
        }

        public void SetIsScanning(bool isScan) { 
            isScanning = isScan;
        }

        private void openCamera()
        {
            try
            {
                _cameraID = manager.GetCameraIdList()[0];
                // Without camera permission the method returns before any thread or reader is
                // created, so nothing is left to close.
                if (ContextCompat.CheckSelfPermission(MainActivity.getInstance(), Manifest.Permission.Camera) != Permission.Granted)
                {
                    return;
                }
                // The thread and reader must exist before OpenCamera, because the device callback
                // runs on mBackgroundHandler and builds a session that targets the reader's
                // surface.
                StartBackgroundThread();
                SetCameraOutput();

                try
                {
                    manager.OpenCamera(_cameraID, new CamDeviceState(this), mBackgroundHandler);
                }
                catch (CameraAccessException e)
                {
                    Console.WriteLine(e);
                }
                catch (Java.Lang.InterruptedException e)
                {
                    Console.WriteLine($"Interrupted while trying to lock camera opening.", e);
                }
            }
            catch (CameraAccessException e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Picks the preview size on the first call only. On every call it then builds a QR-only ML
        /// Kit scanner and a new YUV_420_888 ImageReader of that size, which reports frames to this
        /// view on the background handler.
        /// </summary>
        void SetCameraOutput()
        {
            if (imgDimension == null)
            {
                characteristics = manager.GetCameraCharacteristics(_cameraID);
                StreamConfigurationMap map = (StreamConfigurationMap)characteristics.Get(CameraCharacteristics.ScalerStreamConfigurationMap);
                texture = textureView.SurfaceTexture;

                var orientation = MainActivity.getInstance().WindowManager?.DefaultDisplay?.Rotation ?? SurfaceOrientation.Rotation0;
                int sensorOrientation = (int)characteristics.Get(CameraCharacteristics.SensorOrientation);
                bool swappedDimensions = false;
                // Only Rotation180 with a 90 or 270 degree sensor, or Rotation270 with a 0 or 180
                // degree sensor, swaps the view's width and height before matching; every other
                // combination keeps them.
                switch (orientation)
                {
                    case SurfaceOrientation.Rotation180:
                        if (sensorOrientation == 90 || sensorOrientation == 270)
                        {
                            swappedDimensions = true;
                        }
                        break;
                    case SurfaceOrientation.Rotation270:
                        if (sensorOrientation == 0 || sensorOrientation == 180)
                        {
                            swappedDimensions = true;
                        }
                        break;                     
                }
                if (map != null)
                {
                    if (swappedDimensions)
                    {
                        imgDimension = ChooseOptimalSize(map.GetOutputSizes(texture.Class), textureView.Height, textureView.Width, MAX_PREVIEW_HEIGHT, MAX_PREVIEW_WIDTH);
                    }
                    else
                    {
                        imgDimension = ChooseOptimalSize(map.GetOutputSizes(texture.Class), textureView.Width, textureView.Height, MAX_PREVIEW_WIDTH, MAX_PREVIEW_HEIGHT); 
                    }
                }
            }
            // Read again on each open, since a reopen may follow a newly created surface.
            texture = textureView.SurfaceTexture;

            var options = new BarcodeScannerOptions.Builder()
                .SetBarcodeFormats(Barcode.FormatQrCode)
                .Build();
            barcodeDetector = BarcodeScanning.GetClient(options); 


            _imgReader = ImageReader.NewInstance(imgDimension.Width, imgDimension.Height, ImageFormatType.Yuv420888, MaxFrame);
            _imgReader.SetOnImageAvailableListener(this, mBackgroundHandler);
        }

        /// <summary>
        /// Called from the device's OnOpened callback. It sizes the texture buffer to the chosen
        /// preview size and creates a session with two outputs, the visible surface and the
        /// ImageReader, so every preview frame also reaches the scanner.
        /// </summary>
        void createCameraPreview()
        {
            try
            {
                if (texture != null)
                {
                    texture.SetDefaultBufferSize(imgDimension.Width, imgDimension.Height);
                    Surface surface = new Surface(texture);
                    _captureRequestBuilder = _cameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
                    _captureRequestBuilder.AddTarget(surface);
                    _captureRequestBuilder.AddTarget(_imgReader.Surface);

                    // API 28 and later use the SessionConfiguration overload, running the session
                    // callback through an executor on the same background looper; older versions
                    // pass the handler directly.
                    if ((int)Build.VERSION.SdkInt >= 28)
                    {
                        var outputConfigurations = new List<OutputConfiguration>
                        {
                            new OutputConfiguration(surface),
                            new OutputConfiguration(_imgReader.Surface)
                        };
                        _cameraDevice.CreateCaptureSession(new SessionConfiguration(
                            SessionConfiguration.SessionRegular,
                            outputConfigurations,
                          new HandlerExecutor(mBackgroundThread.Looper),
                        new CamSessionCallback(this)));
                    }
                    else
                    {
                        _cameraDevice.CreateCaptureSession(
                                    new List<Surface> { surface, _imgReader.Surface },
                                    new CamSessionCallback(this),
                                    mBackgroundHandler);
                    }
                }
            }
            catch (CameraAccessException e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Runs from the session's OnConfigured callback; the repeating request in auto control
        /// mode keeps frames flowing to both targets until the session is closed.
        /// </summary>
        void updatePreview()
        {
            if (null == _cameraDevice)
            {
                Toast.MakeText(MainActivity.getInstance(), "Camera Error", ToastLength.Short).Show();
            }
            _captureRequestBuilder.Set(CaptureRequest.ControlMode, (int)ControlMode.Auto);

            try
            {
                _cameraCaptureSession.SetRepeatingRequest(_captureRequestBuilder.Build(), null, mBackgroundHandler);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Considers only sizes within the maximums and at least 720 pixels high, and keeps the one
        /// whose width-to-height ratio is closest to the view's height-to-width ratio; later
        /// entries win ties.
        /// </summary>
        static Android.Util.Size ChooseOptimalSize(Android.Util.Size[] choices, int textureViewWidth, int textureViewHeight,
                                                   int maxWidth, int maxHeight)
        {
            {
                var bigEnough = new List<Android.Util.Size>();
                double w = textureViewWidth, h = textureViewHeight;
                double minRatio = 9999;
                int idx = -1;
                for (int i = 0; i < choices.Length; i++)
                {
                    var option = choices[i];
                    var ratio = h / w;
                    if (option.Width <= maxWidth && option.Height <= maxHeight)
                    {
                        // For example, a view 1080 wide and 2160 high gives a ratio of 2.0;
                        // 1920x1080 scores 0.22 and 1440x720 scores 0.0, so 1440x720 is chosen.
                        var d = Math.Abs((double)option.Width / option.Height - ratio);
                        if (d <= minRatio && option.Height >= 720)
                        {
                            minRatio = d;
                            idx = i;
                        }
                    }
                }
                if (idx == -1)
                {
                    // When no size qualifies, a size exactly 1280 high is preferred, and failing
                    // that the first size the camera listed.
                    var hdPreview = choices.FirstOrDefault(x => x.Height == 1280);
                    if (hdPreview != null) 
                    {
                        return hdPreview;
                    }
                   
                    return choices[0];
                }
                else
                {
                    return choices[idx];
                }
            }
        }

        /// <summary>
        /// Releases the scanner, session, device and reader in that order, then stops the thread.
        /// Each field is nulled, so a second call skips what is already gone.
        /// </summary>
        void closeCamera()
        {
            try
            {
                if (barcodeDetector != null)
                {
                    barcodeDetector.Close();
                    barcodeDetector = null;
                }
                if (_cameraCaptureSession != null)
                {
                    _cameraCaptureSession.Close();
                    _cameraCaptureSession = null;
                }
                if (_cameraDevice != null)
                {
                    _cameraDevice.Close();
                    _cameraDevice = null;
                }
                if (_imgReader != null)
                {
                    _imgReader.Close();
                    _imgReader = null;
                }
                StopBackgroundThread();
            }
            catch (Java.Lang.InterruptedException e)
            {
                Console.WriteLine($"Interrupted while trying to lock camera closing.", e);
            }
        }

        /// <summary>
        /// Ties the camera to the TextureView's surface, opening it when the surface appears and
        /// closing it when the surface is destroyed.
        /// </summary>
        public class SurfaceListener : Java.Lang.Object, TextureView.ISurfaceTextureListener
        {
            private CameraPreview cameraPreview;

            public int Width { get; private set; } = -1;
            public int Height { get; private set; } = -1;

            public SurfaceListener(CameraPreview cameraPreview)
            {
                this.cameraPreview = cameraPreview;
            }
            public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
            {
                cameraPreview.openCamera();
            }

            public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
            {
                cameraPreview.closeCamera();
                // Returning true lets the TextureView release the SurfaceTexture itself.
                return true;
            }

            public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
            {
                Width = width;
                Height = height;
            }

            public void OnSurfaceTextureUpdated(SurfaceTexture surface)
            {
            }
        }

        public class CamDeviceState : CameraDevice.StateCallback
        {
            private CameraPreview cameraPreview;

            public CamDeviceState(CameraPreview cameraPreview) { 
                this.cameraPreview = cameraPreview;
            }

            /// <summary>
            /// Clearing isCapturing lets a later StartCapture reopen the camera.
            /// </summary>
            public override void OnDisconnected(CameraDevice camera)
            {
                cameraPreview.isCapturing = false;
                cameraPreview._cameraDevice.Close();
                cameraPreview._cameraDevice = null;
            }

            public override void OnError(CameraDevice camera, [GeneratedEnum] CameraError error)
            {
                camera.Close();
                cameraPreview._cameraDevice = null;
            }

            public override void OnOpened(CameraDevice camera)
            {
                // If closeCamera ran while the open was pending, the thread field is already null,
                // so the late device is closed rather than kept.
                if (cameraPreview.mBackgroundThread == null)
                {
                    camera.Close();
                    return;
                }
                cameraPreview.isCapturing = true;
                cameraPreview._cameraDevice = camera;
                cameraPreview.createCameraPreview();
            }
        }

        public class CamSessionCallback : CameraCaptureSession.StateCallback
        {
            public override void OnConfigured(CameraCaptureSession session)
            {
                // Ignored when the device was closed or lost while the session was being
                // configured.
                if (cameraPreview._cameraDevice == null) return;
                cameraPreview._cameraCaptureSession = session;
                cameraPreview.updatePreview();
            }
            public override void OnConfigureFailed(CameraCaptureSession session)
            {
                Console.WriteLine("failed, camera changed");
            }

            private CameraPreview cameraPreview;
            public CamSessionCallback(CameraPreview cameraPreview) { this.cameraPreview = cameraPreview; }
        }

        /// <summary>
        /// Returns -1, 0 or 1 by pixel area; for example, 1280x720 against 1920x1080 gives -1.
        /// </summary>
        public class CompareSizesByArea : Java.Lang.Object, Java.Util.IComparator
        {
            public int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs)
            {
                // We cast here to ensure the multiplications won't overflow
                var lhSize = (Android.Util.Size)lhs;
                var rhSize = (Android.Util.Size)rhs;
                return Java.Lang.Long.Signum((long)lhSize.Width * lhSize.Height -
                                            (long)rhSize.Width * rhSize.Height);
            }
        }

        /// <summary>
        /// AcquireLatestImage hands over the newest frame and drops older queued ones. That frame
        /// is scanned only when no scan is in progress and scanning is on; otherwise it is closed
        /// at once to free a reader slot.
        /// </summary>
        public void OnImageAvailable(ImageReader reader)
        {
            var image = reader.AcquireLatestImage();
            if (image == null) return;
            if (!IsProcessingImg && isScanning)
            {
                ScanWithBarCodeDetector(image);
            }
            else
            {
                image.Close();
            }
        }

        /// <summary>
        /// Async void, so every exception is caught here because no caller can observe it. The busy
        /// flag is set before the first await, the frame is passed with rotation 0 as the sensor
        /// delivered it, and the image stays open until ML Kit finishes, then is closed and the
        /// flag cleared in finally.
        /// </summary>
        public async void ScanWithBarCodeDetector(Android.Media.Image image)
        {
            IsProcessingImg = true;
            try
            {
                InputImage image1 = InputImage.FromMediaImage(image, 0);
                Java.Lang.Object result = null;               

                result = await ToAwaitableTask(barcodeDetector.Process(image1));
                List<string> barcodeValues = ProcessBarcodeResult(result);
                // Fires for every scanned frame that yields codes, so the same code may be
                // reported repeatedly while it stays in view.
                if (barcodeValues != null && barcodeValues.Count > 0)
                {
                    System.Console.WriteLine("QR Detected");
                    OnDetected?.Invoke(barcodeValues);
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                image.Close();
                IsProcessingImg = false;
            }
        }

        /// <summary>
        /// Returns null for a null or empty result; otherwise it returns the DisplayValue of each
        /// barcode in ML Kit's list, in order.
        /// </summary>
        public List<string> ProcessBarcodeResult(Java.Lang.Object result)
        {
            if (result == null) return null;
            var results = result.JavaCast<Java.Util.ArrayList>();
            if (results.IsEmpty) return null;

            var barcodeValues = new List<string>();
            foreach (Java.Lang.Object item in results.ToArray())
            {
                var barcode = item.JavaCast<Barcode>();
                barcodeValues.Add(barcode.DisplayValue);
            }
            return barcodeValues;
        }

        /// <summary>
        /// Bridges a Play services task to a .NET task by mapping cancellation, success and failure
        /// onto SetCanceled, SetResult and SetException.
        /// </summary>
        private class TaskCompleteListener : Java.Lang.Object, IOnCompleteListener
        {
            private readonly TaskCompletionSource<Java.Lang.Object> _taskCompletionSource;

            public TaskCompleteListener(TaskCompletionSource<Java.Lang.Object> tcs)
            {
                _taskCompletionSource = tcs;
            }

            public void OnComplete(Android.Gms.Tasks.Task task)
            {
                if (task.IsCanceled)
                {
                    _taskCompletionSource.SetCanceled();
                }
                else if (task.IsSuccessful)
                {
                    _taskCompletionSource.SetResult(task.Result);
                }
                else
                {
                    _taskCompletionSource.SetException(task.Exception);
                }
            }
        }

        private Task<Java.Lang.Object> ToAwaitableTask(Android.Gms.Tasks.Task task)
        {
            var taskCompletionSource = new TaskCompletionSource<Java.Lang.Object>();
            var taskCompleteListener = new TaskCompleteListener(taskCompletionSource);
            task.AddOnCompleteListener(taskCompleteListener);
            return taskCompletionSource.Task;
        }


        /// <summary>
        /// Gives the TextureView exactly this view's bounds; for example, bounds (0, 100, 1080,
        /// 1900) lay it out 1080 by 1800 at the origin.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int msw = View.MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            int msh = View.MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);
            textureView.Measure(msw, msh);
            textureView.Layout(0, 0, r - l, b - t);
        }

        // background thread
        void StartBackgroundThread()
        {
            // Each open starts a new thread named CameraBackground, with its own looper and
            // handler.
            mBackgroundThread = new HandlerThread("CameraBackground");
            mBackgroundThread.Start();
            mBackgroundHandler = new Handler(mBackgroundThread.Looper);
        }

        // function to stop thread
        void StopBackgroundThread()
        {
            if (mBackgroundThread != null)
            {
                // QuitSafely lets messages already queued finish before the looper stops; the
                // nulled fields are what OnOpened checks to detect a closed camera.
                mBackgroundThread.QuitSafely();
                try
                {
                    mBackgroundThread = null;
                    mBackgroundHandler = null;
                }
                catch (Java.Lang.InterruptedException e)
                {
                    e.PrintStackTrace();
                }
            }
        }
    }
}
