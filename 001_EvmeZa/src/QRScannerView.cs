/*
 * The camera preview that reads QR codes. The platform camera follows IsCapturing (camera on or
 * off) and IsScanning (decode frames or not), and hands each decoded text to TriggerDetected,
 * which raises OnDetected on the UI thread.
 */
using System;
using Xamarin.Forms;

namespace EvmeZa
{
    public class QRScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(QRScannerView), false);
        public bool IsScanning
        {
            get { return (bool)GetValue(IsScanningProperty); }
            set { SetValue(IsScanningProperty, value); }
        }

        public static readonly BindableProperty IsCapturingProperty =
            BindableProperty.Create(nameof(IsCapturing), typeof(bool), typeof(QRScannerView), false);
        public bool IsCapturing
        {
            get { return (bool)GetValue(IsCapturingProperty); }
            set { SetValue(IsCapturingProperty, value); }
        }

        public event EventHandler<string> OnDetected;

        public void TriggerDetected(string result)
        {
            Device.BeginInvokeOnMainThread(() => OnDetected?.Invoke(this, result));
        }
    }
}
