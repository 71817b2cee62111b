/*
 * Shows a popup where the user picks online or offline payment, then closes it and reports the
 * choice to the caller as a boolean. Online payment can be turned off at construction time, which
 * dims that option and ignores taps on it. The back button closes the popup without reporting any
 * choice.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentTypePage : PopupPage
    {
        /// <summary>
        /// Caller's callback: receives true for online and false for offline.
        /// </summary>
        Action<bool> IsOnlinePayment;
        bool IsAllowOnlinePayment = true;

        public PaymentTypePage(Action<bool> isOnlinePayment, bool isAllowOnlinePayment = true)
        {
            IsOnlinePayment = isOnlinePayment;
            IsAllowOnlinePayment = isAllowOnlinePayment;
            InitializeComponent();
            GridMain.InitLoader();
            SetupControl();
        }

        void SetupControl()
        {
            if (!IsAllowOnlinePayment)
            {
                // The option is made input-transparent and dimmed to 0.4 opacity, and the click
                // handler also checks the flag.
                GridOnlinePayment.InputTransparent = true;
                GridOnlinePayment.Opacity = 0.4;
            }
        }

        async void OnlinePayment_Clicked(object sender, EventArgs e)
        {
            if (!IsAllowOnlinePayment)
                return;

            // Pops only while a PaymentTypePage is still on the popup stack, so a repeated tap
            // after closing does nothing.
            if (PopupNavigation.Instance.PopupStack.Any(x => x.GetType() == typeof(PaymentTypePage)))
            {
                imgOnlinePayment.Source = ImageExt.Img_Online_Payment_Tapped;
                await PopupNavigation.Instance.PopAsync();
                // Runs after PopAsync completes, once the popup is gone.
                IsOnlinePayment?.Invoke(true);
            }
        }
        async void OfflinePayment_Clicked(object sender, EventArgs e)
        {
            if (PopupNavigation.Instance.PopupStack.Any(x => x.GetType() == typeof(PaymentTypePage)))
            {
                imgOfflinePayment.Source = ImageExt.Img_Offline_Payment_Tapped;
                await PopupNavigation.Instance.PopAsync();
                IsOnlinePayment?.Invoke(false);
            }
        }

        async void HeaderBar_OnLeftBtnTapped(object sender, System.EventArgs e)
        {
            if (PopupNavigation.Instance.PopupStack.Any(x => x.GetType() == typeof(PaymentTypePage)))
            {
                // Cleared so a cancel never reports a payment choice.
                IsOnlinePayment = null;
                await PopupNavigation.Instance.PopAsync();
            }
        }
    }
}
