/*
 * Android renderer that shows a CameraPreview for a QRScannerView and links the two. The preview
 * is created once, when a new element is attached and no native control exists yet. Its OnDetected
 * results go to the view's TriggerDetected, first item only. Later changes to the view's
 * IsScanning and IsCapturing properties are forwarded to the preview, which therefore has to exist
 * by then.
 */
using System;
using Android.Content;
using Android.Gms.Extensions;
using Android.Graphics;
using Android.Views;
using EvmeZa;
using EvmeZa.Droid.Renderer;
using EvmeZa.Droid.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using System.Linq;

[assembly: ExportRenderer(typeof(QRScannerView), typeof(QRScannerViewRenderer))]
namespace EvmeZa.Droid.Renderer
{

    class QRScannerViewRenderer : ViewRenderer<QRScannerView, CameraPreview>
    {
        private CameraPreview cameraPreview;
        private QRScannerView QRScannerView;

        public QRScannerViewRenderer(Context context) : base(context)
        {
        }

        public static void Init()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<QRScannerView> e)
        {
            base.OnElementChanged(e);

            // Returns on element swaps and on detach, so the preview is built only for the first
            // element attached.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            var customView = e.NewElement as QRScannerView;

            if (customView != null && Control == null)
            {
                this.QRScannerView = customView;

                cameraPreview = new CameraPreview(Context, true);
                cameraPreview.OnDetected += (List) =>
                {
                    // Null or empty result lists are ignored; from a list of three codes, only the
                    // first is reported.
                    if (List != null && List.Count > 0)
                    {
                        var result = List.First();
                        this.QRScannerView.TriggerDetected(result);
                    }
                };

                SetNativeControl(cameraPreview);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var view = (QRScannerView)sender;

            // Property names are compared as plain strings, so renaming IsScanning or IsCapturing
            // on QRScannerView silently cuts this link.
            if (e.PropertyName.Equals("IsScanning"))
            {
                Console.WriteLine("Camera Scanner IsScanning : {0}", view.IsScanning);

                cameraPreview.SetIsScanning(view.IsScanning);
            }
            else if (e.PropertyName.Equals("IsCapturing"))
            {
                Console.WriteLine("Camera Scanner IsCapturing : {0}", view.IsCapturing);

                if (view.IsCapturing)
                    cameraPreview.StartCapture();
                else
                    cameraPreview.StopCapture();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }    
}
