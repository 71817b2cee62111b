// Stand-in for Mono.Android's camera and media namespaces (the Android host, not available here): one
// back camera that opens, configures its session and streams frames into image readers. A frame
// carries no pixels: it carries the text of the QR code the device holds up (HostDevice.ShowToCamera).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Android.Graphics;
using Android.Hardware.Camera2.Params;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.Util.Concurrent;
using Xamarin.Forms.Platform.Android;

namespace Android.Hardware
{
    public class SensorManager : Java.Lang.Object
    {
    }
}

namespace Android.Hardware.Camera2
{
    public class CameraManager : Java.Lang.Object
    {
        /// <summary>
        /// The camera id is ignored, and every call gives the same characteristics, whereas Android
        /// returns the characteristics of the named camera.
        /// </summary>
        public CameraCharacteristics GetCameraCharacteristics(string cameraId) => new CameraCharacteristics();

        /// <summary>
        /// Only the single id "0" is listed, whereas Android lists every camera the device has.
        /// </summary>
        public string[] GetCameraIdList() => new[] { "0" };

        /// <summary>
        /// Opening always succeeds, so OnError and OnDisconnected are never called. A null handler
        /// posts to the main looper, whereas Android uses the calling thread's looper.
        /// </summary>
        public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler handler) =>
            (handler?.Looper ?? Looper.MainLooper).Post(() => callback.OnOpened(new CameraDevice()));
    }

    public sealed class CameraCharacteristics : Java.Lang.Object
    {
        internal CameraCharacteristics()
        {
        }

        public static Key ScalerStreamConfigurationMap { get; } = new Key();

        public static Key SensorOrientation { get; } = new Key();

        /// <summary>
        /// Sensor orientation is always 90 and every other key gives null, whereas Android returns
        /// the device's own values.
        /// </summary>
        public Java.Lang.Object Get(Key key)
        {
            if (key == ScalerStreamConfigurationMap)
                return new StreamConfigurationMap();
            if (key == SensorOrientation)
                return 90;
            return null;
        }

        public sealed class Key : Java.Lang.Object
        {
        }
    }

    public class CameraDevice : Java.Lang.Object
    {
        internal CameraDevice()
        {
        }

        public void Close()
        {
        }

        public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType) => new CaptureRequest.Builder();

        /// <summary>
        /// Configuration always succeeds, so OnConfigureFailed is never called.
        /// </summary>
        public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler) =>
            (handler?.Looper ?? Looper.MainLooper).Post(() => callback.OnConfigured(new CameraCaptureSession()));

        public void CreateCaptureSession(SessionConfiguration config) =>
            config.Executor.Execute(new Java.Lang.Runnable(() => config.StateCallback.OnConfigured(new CameraCaptureSession())));

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnDisconnected(CameraDevice camera);

            public abstract void OnError(CameraDevice camera, [GeneratedEnum] CameraError error);

            public abstract void OnOpened(CameraDevice camera);
        }
    }

    public class CameraCaptureSession : Java.Lang.Object
    {
        internal CameraCaptureSession()
        {
        }

        public void Close()
        {
        }

        /// <summary>
        /// Always returns 1, and frames arrive only through the image readers, not through the
        /// request or the listener.
        /// </summary>
        public int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, Handler handler) => 1;

        public abstract class CaptureCallback : Java.Lang.Object
        {
        }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnConfigured(CameraCaptureSession session);

            public abstract void OnConfigureFailed(CameraCaptureSession session);
        }
    }

    public sealed class CaptureRequest : Java.Lang.Object
    {
        private CaptureRequest()
        {
        }

        public static Key ControlMode { get; } = new Key();

        public sealed class Key : Java.Lang.Object
        {
        }

        public sealed class Builder : Java.Lang.Object
        {
            internal Builder()
            {
            }

            public void AddTarget(Surface outputTarget)
            {
            }

            public CaptureRequest Build() => new CaptureRequest();

            public void Set(Key key, Java.Lang.Object value)
            {
            }
        }
    }

    public enum CameraTemplate
    {
        Preview = 1,
    }

    public enum ControlMode
    {
        Off = 0,
        Auto = 1,
    }

    public enum CameraError
    {
        CameraInUse = 1,
        CameraDisabled = 3,
        CameraDevice = 4,
    }

    public class CameraAccessException : AndroidException
    {
    }
}

namespace Android.Hardware.Camera2.Params
{
    public sealed class StreamConfigurationMap : Java.Lang.Object
    {
        internal StreamConfigurationMap()
        {
        }

        /// <summary>
        /// The class argument is ignored, and the same three sizes come back for every output
        /// class.
        /// </summary>
        public Size[] GetOutputSizes(Java.Lang.Class klass) => new[] { new Size(1920, 1080), new Size(1280, 720), new Size(640, 480) };
    }

    public sealed class OutputConfiguration : Java.Lang.Object
    {
        public OutputConfiguration(Surface surface)
        {
        }
    }

    public sealed class SessionConfiguration : Java.Lang.Object
    {
        public const int SessionRegular = 0;

        public SessionConfiguration(int sessionType, IList<OutputConfiguration> outputs, IExecutor executor, Android.Hardware.Camera2.CameraCaptureSession.StateCallback cb)
        {
            Executor = executor;
            StateCallback = cb;
        }

        internal IExecutor Executor { get; }

        internal Android.Hardware.Camera2.CameraCaptureSession.StateCallback StateCallback { get; }
    }
}

namespace Android.Media
{
    /// <summary>Receives the camera's frames; the listener is told on the reader's handler thread.</summary>
    public class ImageReader : Java.Lang.Object
    {
        private readonly ConcurrentQueue<Image> images = new ConcurrentQueue<Image>();
        private IOnImageAvailableListener listener;
        private Handler handler;

        private ImageReader()
        {
        }

        public Surface Surface { get; } = new Surface();

        /// <summary>
        /// Width, height, format and maxImages are ignored, so there is no size or format and no
        /// limit on queued images.
        /// </summary>
        public static ImageReader NewInstance(int width, int height, ImageFormatType format, int maxImages)
        {
            var reader = new ImageReader();
            HostDevice.AddImageReader(reader);
            return reader;
        }

        public Image AcquireLatestImage()
        {
            Image latest = null;
            while (images.TryDequeue(out var image))
                latest = image;
            return latest;
        }

        public void Close() => HostDevice.RemoveImageReader(this);

        public void SetOnImageAvailableListener(IOnImageAvailableListener listener, Handler handler)
        {
            this.listener = listener;
            this.handler = handler;
        }

        internal void Deliver(string qrText)
        {
            images.Enqueue(new Image(qrText));
            var to = listener;
            if (to != null)
                (handler?.Looper ?? Looper.MainLooper).Post(() => to.OnImageAvailable(this));
        }

        public interface IOnImageAvailableListener : IJavaObject
        {
            void OnImageAvailable(ImageReader reader);
        }
    }

    public class Image : Java.Lang.Object
    {
        internal Image(string qrText)
        {
            QrText = qrText;
        }

        internal string QrText { get; }

        public void Close()
        {
        }
    }
}
