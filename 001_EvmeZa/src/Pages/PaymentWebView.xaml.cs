/*
 * Shows a payment page in a popup web view and reports whether payment succeeded through a
 * callback. A loader covers the grid until the first navigation finishes. The result comes from
 * the URL path of each loaded page, or, on Android, from a link with a non-web scheme: it is
 * opened outside the app, and when the app resumes the invoice status is checked. Both the back
 * button and the hardware back key ask for confirmation before closing all popups and calling the
 * cancel callback.
 */
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.Model;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using System.Text.RegularExpressions;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentWebView : PopupPage
    {
        WebView PaymentView;
        string paymentUrl;
        string data;
        int? InvoiceId;

        /// <summary>
        /// Receives true when payment is judged successful and false otherwise.
        /// </summary>
        Action<bool> OnPaymentComplete;
        Action OnPaymentCancel;
        /// <summary>
        /// Ensures the loader is cleared by the first navigation only.
        /// </summary>
        bool isFirstLoad = true;
        /// <summary>
        /// When true, returning from an external app triggers a server check by invoice id; when
        /// false, the return alone counts as success.
        /// </summary>
        bool IsHandleShopeeChecking = true;
        public PaymentWebView(string url,
            string encryptedStr,
            int? invoiceId,
            Action<bool> onPaymentComplete,
            Action onPaymentCancel = null,
            bool isHandleShopeeChecking = true)
        {
            paymentUrl = url;
            InvoiceId = invoiceId;
            OnPaymentComplete = onPaymentComplete;
            OnPaymentCancel = onPaymentCancel;
            data = encryptedStr;
            IsHandleShopeeChecking = isHandleShopeeChecking;

            InitializeComponent();

            // Null url or data become empty strings before they reach the custom web view.
            PaymentView = new CustomWebView
            {
                url = this.paymentUrl ?? "",
                data = encryptedStr ?? "",
                BackgroundColor = Color.White
            };

            // The web view goes into column 0, row 1 of GridMain.
            this.GridMain.Children.Add(PaymentView, 0, 1);

            // The loader started here stays visible until OnNavigated handles the first load.
            this.GridMain.InitLoader();

            // Only Android intercepts outgoing navigations; other platforms rely on OnNavigated
            // alone.
            if (CommonService.IsAndroid)
            {
                this.PaymentView.Navigating += PaymentView_Navigating;
            }

            this.PaymentView.Navigated += OnNavigated;
        }

        private async void PaymentView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Only absolute http or https URLs stay in the web view; a link with a custom app
            // scheme is not valid here.
            var valid = Uri.TryCreate(e.Url, UriKind.Absolute, out Uri uriResult)
              && (uriResult.Scheme == Uri.UriSchemeHttp
                  || uriResult.Scheme == Uri.UriSchemeHttps);

            if (!valid)
            {
                // Cancelling keeps the web view from trying to load a scheme it cannot render.
                e.Cancel = true;

                try
                {
                    await Launcher.OpenAsync(new Uri(e.Url));
                    // The resume subscription is added only after the launch succeeds; if the Uri
                    // cannot be built or the launch throws, the error is logged and nothing waits
                    // for a resume.
                    MessagingCenter.Subscribe<App>("PaymentWebView", Constants.APP_RESUME_MSG, this.OnAppResumeFromExternalBrowser);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("PaymentWebView PaymentView_Navigating caught exception " + ex.Message);
                }
            }
        }

        private void OnAppResumeFromExternalBrowser(App obj)
        {
            // Unsubscribing first makes the resume handling run once per external launch.
            MessagingCenter.Unsubscribe<App>("PaymentWebView", Constants.APP_RESUME_MSG);
            App.Instance.IsWaitingParkingPayment = false;

            // Callbacks and loader changes run on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (this.IsHandleShopeeChecking)
                {
                    // Without an invoice id the status cannot be queried, so the result is
                    // reported as failed.
                    if (this.InvoiceId == null)
                    {
                        OnPaymentComplete?.Invoke(false);
                        return;
                    }

                    this.GridMain.IsLoading = true;

                    var paymentStatus = await SeasonPassModel.Instance.CheckPaymentStatusWithInvoiceID(InvoiceId.Value);

                    this.GridMain.IsLoading = false;

                    if (paymentStatus)
                    {
                        OnPaymentComplete?.Invoke(true);
                    }
                    else
                    {
                        OnPaymentComplete?.Invoke(false);
                    }
                }
                else
                {
                    this.OnPaymentComplete?.Invoke(true);
                }
            });
        }

        public void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            if (isFirstLoad)
            {
                GridMain.IsLoading = false;
                isFirstLoad = false;
            }
            // Relative or malformed URLs skip the result checks entirely.
            if (Uri.IsWellFormedUriString(e.Url, UriKind.Absolute)
                && Uri.TryCreate(e.Url, UriKind.Absolute, out Uri navigatedUri))
            {
                string navigatedPath = navigatedUri.AbsolutePath;
                // Regex.Match matches anywhere in the path and is case-sensitive, so
                // "/pay/App/Approve/5" counts as success. The approve check runs first.
                Match isApproveSuccssPaymentPage = Regex.Match(navigatedPath, @"App/Approve");
                Match isUnApproveFailPaymentPage = Regex.Match(navigatedPath, @"App/Unapprove");
                Match isReturnFailPaymentPage = Regex.Match(navigatedPath, @"App/Return");

                if (isApproveSuccssPaymentPage.Success)
                {
                    OnPaymentComplete?.Invoke(true);
                    return;
                }
                else if (isUnApproveFailPaymentPage.Success || isReturnFailPaymentPage.Success)
                {
                    OnPaymentComplete?.Invoke(false);
                    return;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // In offline mode the page closes itself without animation, and neither callback is
            // called.
            if (App.IsOfflineMode)
            {
                PopupNavigation.Instance.PopAsync(false);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public void btnBack_OnClicked(object sender, EventArgs e)
        {
            var dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("cancel_payment"), ResourceLoader.Instance.GetString("cancel_payment_confirmation_msg"), true, true, TTAlertType.Question);

            dialog.AddButton(new TTAlertButton(
                ResourceLoader.Instance.GetString("yes"),
                TTAlertButtonType.Default,
                () =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // PopAllAsync removes this page as well as the dialog before the cancel
                        // callback runs.
                        await PopupNavigation.Instance.PopAllAsync(false);
                        OnPaymentCancel?.Invoke();
                    });
                },
                null));

            dialog.AddButton(new TTAlertButton(
                ResourceLoader.Instance.GetString("no"),
                TTAlertButtonType.Default,
                () =>
                {
                    // Answering no only dismisses the dialog, so the payment page stays open.
                    dialog.Dismiss();
                },
                null));

            dialog.Show(false);
        }

        protected override bool OnBackButtonPressed()
        {
            this.btnBack_OnClicked(null, EventArgs.Empty);
            // Returning true suppresses the default back handling, so the page never closes
            // without the confirmation dialog.
            return true;
        }
    }
}
