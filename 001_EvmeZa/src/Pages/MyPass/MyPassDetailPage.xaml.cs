/*
 * One of the user's passes (My Pass → a row): its details from MyPassDetailVM, Edit (to EditMyPassPage,
 * or the reason editing is closed) and Report lost pass. A lost pass is reported after the user
 * confirms; when the report leaves a fee unpaid it is paid through the payment page, then the app
 * goes back to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages.MyPass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPassDetailPage : ContentPage
    {
        bool isWorking;

        public MyPassDetailPage(MyPassData data)
        {
            InitializeComponent();
            GridMain.InitLoader();
            // vm is the page's binding context, created by its XAML. Setting passData notifies, so
            // the bindings pick up the pass that was passed in.
            vm.passData = data;
        }

        private async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Pops only while a MyPassDetailPage is still on the navigation stack. Once none is
            // left, a tap pops nothing.
            if (Navigation.NavigationStack.Any(x => x is MyPassDetailPage))
                await Navigation.PopAsync();
        }

        private async void EditBtn_Clicked(object sender, EventArgs e)
        {
            // When editing is closed for this pass, the reason comes from passData and is shown in
            // an alert instead of opening the editor.
            if (!vm.passData.isAllowEdit)
            {
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), vm.passData.getEditProhibitionReasonString(), TTAlertType.Alert);
                return;
            }
            // Skips the push if an EditMyPassPage is already on the stack, so repeated taps do not
            // stack a second editor.
            if (!Navigation.NavigationStack.Any(x => x is EditMyPassPage))
                await Navigation.PushAsync(new EditMyPassPage(vm.passData));
        }

        private void BtnReportLostPass_Clicked(object sender, EventArgs e)
        {
            var dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("report_loss_pass"),
                ResourceLoader.Instance.GetString("msg_lostpass1") + "\n\n" + ResourceLoader.Instance.GetString("msg_lostpass3"), false, true, TTAlertType.Alert);
            dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("no"), TTAlertButtonType.Default, () => dialog.Dismiss()));
            // The dialog is dismissed before the report starts. This confirm button is the only
            // path into ReportLostPass.
            dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("confirm"), TTAlertButtonType.Orange, () => { dialog.Dismiss(); ReportLostPass(); }));
            dialog.Show(false);
        }

        private async void ReportLostPass()
        {
            // isWorking is set before the first await and cleared after the payment check. A
            // second call in between returns at once instead of sending another report.
            if (isWorking) return;
            isWorking = true;
            GridMain.IsLoading = true;
            var body = JsonConvert.SerializeObject(new Dictionary<string, object> { { "seasonPassId", vm.passData.seasonPassId }, { "isOffline", false } });
            var response = await TTHttp.Instance.POST(TTHttpURL.urlMyPassReportLostCard, true, body);
            // payment is null when the request failed (Code not 0) or returned no data. That null
            // is shown as the update error below.
            PaymentDataReturnObj payment = response.Code == 0 && response.JsonData != null
                ? JsonConvert.DeserializeObject<PaymentDataReturnObj>(response.JsonData.ToString())
                : null;
            // Payment status is checked only when the response has an invoiceId. Without one,
            // isPaid stays false and the payment page is opened.
            bool isPaid = payment?.invoiceId != null && await SeasonPassModel.Instance.CheckPaymentStatusWithInvoiceID(payment.invoiceId.Value);
            // The loader and guard are released before any dialog or navigation, so the user can
            // report again after an error.
            GridMain.IsLoading = false;
            isWorking = false;

            await Device.InvokeOnMainThreadAsync(async () =>
            {
                if (payment == null)
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                }
                else if (isPaid)
                {
                    // The fee is already settled, so the app returns to the root page.
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    // Opens the payment page with the returned url and content. It reports its
                    // outcome to OnLostPassFeePaid.
                    await PopupNavigation.Instance.PushAsync(new PaymentWebView(payment.url, "encryptedData=" + payment.content, payment.invoiceId, OnLostPassFeePaid));
                }
            });
        }

        private void OnLostPassFeePaid(bool isSuccess)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The payment popup is closed, without animation, before navigating or alerting.
                await PopupNavigation.Instance.PopAsync(false);
                if (isSuccess)
                {
                    // On success the app returns to the root page first and then shows the success
                    // message. On failure it stays on this page.
                    await Navigation.PopToRootAsync();
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("payment"), ResourceLoader.Instance.GetString("payment_success"), TTAlertType.SuccessV2);
                }
                else
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("payment"), ResourceLoader.Instance.GetString("payment_fail_msg"), TTAlertType.Alert);
                }
            });
        }
    }
}
