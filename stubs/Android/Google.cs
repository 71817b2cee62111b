// Stand-in for Google Play services, Firebase and ML Kit (part of the Android host, not available
// here): Play services are always there; Firebase registration hands the app a push token; the QR
// scanner reads the text a camera frame carries (see Android.Media.Image).
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Java.Util.Concurrent;
using Xamarin.Forms.Platform.Android;

namespace Android.Gms.Common
{
    public class GoogleApiAvailability : Java.Lang.Object
    {
        private GoogleApiAvailability()
        {
        }

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Any code but success gives "SERVICE_MISSING" here, unlike Play services, which names
        /// each code by its own constant.
        /// </summary>
        public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";

        /// <summary>
        /// Always success, whatever the context, unlike Play services, which checks the device.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        /// <summary>
        /// Only ServiceMissing counts as resolvable here, while Play services also deems other
        /// codes, such as an outdated version, resolvable.
        /// </summary>
        public bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing;
    }

    public class ConnectionResult : Java.Lang.Object
    {
        public const int ServiceMissing = 1;
        public const int Success = 0;
    }
}

namespace Android.Gms.Common.Apis
{
    public abstract class GoogleApiClient : Java.Lang.Object
    {
    }
}

namespace Android.Gms.Common.Util.Concurrent
{
    public class HandlerExecutor : Java.Lang.Object, IExecutor
    {
        private readonly Looper looper;

        public HandlerExecutor(Looper looper)
        {
            this.looper = looper;
        }

        public void Execute(Java.Lang.IRunnable command) => looper.Post(command.Run);
    }
}

namespace Android.Gms.Maps
{
    public static class MapsInitializer
    {
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        internal Bitmap Bitmap { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor(image);
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
    }
}

namespace Android.Gms.Tasks
{
    /// <summary>Work that finishes in the background; listeners are told on the UI thread, as Play services
    /// does by default.</summary>
    public class Task : Java.Lang.Object
    {
        private readonly System.Threading.Tasks.Task work;

        internal Task(System.Threading.Tasks.Task work, Java.Lang.Object result)
        {
            this.work = work;
            Result = result;
        }

        /// <summary>
        /// The outcome is fixed even before the work ends: no exception, never canceled, always
        /// successful, whereas a Play services task reports how it really finished.
        /// </summary>
        public Java.Lang.Exception Exception => null;

        public bool IsCanceled => false;

        public bool IsSuccessful => true;

        /// <summary>
        /// Set at once, so it can be read while the work still runs, whereas Play services throws
        /// when the result of an unfinished task is read.
        /// </summary>
        public Java.Lang.Object Result { get; }

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            work.ContinueWith(_ => Looper.MainLooper.Post(() => listener.OnComplete(this)));
            return this;
        }
    }

    public interface IOnCompleteListener : IJavaObject
    {
        void OnComplete(Task task);
    }
}

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        private FirebaseApp()
        {
        }

        /// <summary>Registers the app for push messages: the messaging service is given its new token.</summary>
        public static FirebaseApp InitializeApp(Context context, FirebaseOptions options)
        {
            HostDevice.IssuePushToken();
            return new FirebaseApp();
        }
    }

    public sealed class FirebaseOptions : Java.Lang.Object
    {
        private FirebaseOptions()
        {
        }

        public string ApiKey { get; private set; }

        public string ApplicationId { get; private set; }

        public string GcmSenderId { get; private set; }

        public string StorageBucket { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly FirebaseOptions options = new FirebaseOptions();

            public FirebaseOptions Build() => options;

            public Builder SetApiKey(string apiKey)
            {
                options.ApiKey = apiKey;
                return this;
            }

            public Builder SetApplicationId(string applicationId)
            {
                options.ApplicationId = applicationId;
                return this;
            }

            public Builder SetGcmSenderId(string gcmSenderId)
            {
                options.GcmSenderId = gcmSenderId;
                return this;
            }

            public Builder SetStorageBucket(string storageBucket)
            {
                options.StorageBucket = storageBucket;
                return this;
            }
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        internal RemoteMessage(IDictionary<string, string> data)
        {
            Data = new Dictionary<string, string>(data);
        }

        public IDictionary<string, string> Data { get; }
    }
}

namespace Xamarin.Google.MLKit.Vision.BarCode
{
    public sealed class BarcodeScannerOptions : Java.Lang.Object
    {
        private BarcodeScannerOptions()
        {
        }

        public sealed class Builder : Java.Lang.Object
        {
            public BarcodeScannerOptions Build() => new BarcodeScannerOptions();

            /// <summary>
            /// The formats are ignored: the scanner reads QR text only, whatever is asked for.
            /// </summary>
            public Builder SetBarcodeFormats(int format, params int[] moreFormats) => this;
        }
    }

    public static class BarcodeScanning
    {
        public static IBarcodeScanner GetClient(BarcodeScannerOptions options) => new QrScanner();

        private sealed class QrScanner : Java.Lang.Object, IBarcodeScanner
        {
            public void Close()
            {
            }

            public global::Android.Gms.Tasks.Task Process(Xamarin.Google.MLKit.Vision.Common.InputImage image)
            {
                var found = image.QrText == null
                    ? Enumerable.Empty<Java.Lang.Object>()
                    : new[] { new Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode(image.QrText) };
                // Decoding a frame takes a moment, as on a phone.
                return new global::Android.Gms.Tasks.Task(System.Threading.Tasks.Task.Delay(15), new Java.Util.ArrayList(found));
            }
        }
    }

    public interface IBarcodeScanner : IJavaObject
    {
        void Close();

        global::Android.Gms.Tasks.Task Process(Xamarin.Google.MLKit.Vision.Common.InputImage image);
    }
}

namespace Xamarin.Google.MLKit.Vision.Barcode.Common
{
    public class Barcode : Java.Lang.Object
    {
        public const int FormatQrCode = 256;

        internal Barcode(string displayValue)
        {
            DisplayValue = displayValue;
        }

        public string DisplayValue { get; }
    }
}

namespace Xamarin.Google.MLKit.Vision.Common
{
    public class InputImage : Java.Lang.Object
    {
        private InputImage(string qrText)
        {
            QrText = qrText;
        }

        internal string QrText { get; }

        /// <summary>
        /// The rotation is ignored, unlike ML Kit, which uses it to turn the frame upright.
        /// </summary>
        public static InputImage FromMediaImage(global::Android.Media.Image image, int rotationDegrees) => new InputImage(image.QrText);
    }
}
