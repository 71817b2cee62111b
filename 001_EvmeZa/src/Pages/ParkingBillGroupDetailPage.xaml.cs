/*
 * Shows the detail page for one group pass bill. The constructor fills in the renewal period, the
 * expiry date and the offline payment status from the given pBill. Each time the page appears it
 * subscribes to the payment-complete messages and sizes the rate list; when it disappears it
 * unsubscribes, so those messages pop the page only while it is showing. Tapping a rate opens that
 * rate's pass details. Pay Now hands the bill to the shared renewal flow, with PromptEInvoice as
 * the callback that gets an invoice id. Invoice exports a proforma invoice once per page instance.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using EvmeZa.Model;
using System.Linq;
using EvmeZa.General;
using EvmeZa.Object;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParkingBillGroupDetailPage : ContentPage
    {
        public pBill CompanyGroupPass { get; private set; }

        /// <summary>
        /// Set after the first proforma export and never cleared here, so each page instance
        /// exports at most once.
        /// </summary>
        private bool isInvoiceTapped = false;

        public ParkingBillGroupDetailPage(pBill companyGroupPass)
        {
            // Assigned before setupData runs, because setupData reads it. InitializeComponent must
            // also come first so the named controls exist.
            CompanyGroupPass = companyGroupPass;
            InitializeComponent();
            setupData();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // In offline mode the page returns to the root and skips the message subscriptions and
            // the list sizing.
            if (App.IsOfflineMode)
            {
                _ = Navigation.PopToRootAsync();
                return;
            }
            SubcribeMessage();
            UpdateLvSize();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UnSubcribeMessage();
        }

        private void SubcribeMessage()
        {
            // The subscriber key is the literal string, not this page, so UnSubcribeMessage must
            // use the same literal to remove these handlers. Navigation is marshalled to the main
            // thread.
            MessagingCenter.Subscribe<BillRenewalModel>("ParkingBillDetailPage", Constants.APP_BILL_OFFLINE_PAYMENT_COMPLETE, (page) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // An offline payment leaves the bill awaiting verification, so the unpaid tab
                    // is chosen before popping; the online handler below sets it to false.
                    ParkingBillModel.Instance.IsCurrentTabUnpaid = true;
                    await Navigation.PopAsync();
                });
            });

            MessagingCenter.Subscribe<BillRenewalModel>("ParkingBillDetailPage", Constants.APP_BILL_ONLINE_PAYMENT_COMPLETE, (page) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    ParkingBillModel.Instance.IsCurrentTabUnpaid = false;
                    await Navigation.PopAsync();
                });
            });
        }

        private void UnSubcribeMessage()
        {
            MessagingCenter.Unsubscribe<BillRenewalModel>("ParkingBillDetailPage", Constants.APP_BILL_OFFLINE_PAYMENT_COMPLETE);
            MessagingCenter.Unsubscribe<BillRenewalModel>("ParkingBillDetailPage", Constants.APP_BILL_ONLINE_PAYMENT_COMPLETE);
        }

        private void setupData()
        {
            // Both renewal dates are converted from their stored form and formatted with the
            // format returned for -1. They are shown on a second line after the renewal label.
            string renewStartDate = Convert.ToDateTime(CompanyGroupPass.companyGroupInfo.renewStartDate).ToString(TTDateTime.getDateFormat(-1));
            string renewEndDate = Convert.ToDateTime(CompanyGroupPass.companyGroupInfo.renewEndDate).ToString(TTDateTime.getDateFormat(-1));
            this.descDescription.Text = ResourceLoader.Instance.GetString("group_pass_renewal") + " \n" + $" ({renewStartDate} - {renewEndDate})";

            string strExpireOn = TTDateTime.getFullDate(CompanyGroupPass.companyGroupInfo.userGroupSetting.expiryDate.ToString(), false);
            this.descExpireOn.Text = strExpireOn;

            if (CompanyGroupPass.companyGroupInfo.HasOfflinePaymentRecord)
            {
                // Status 1 hides the button bar and shows pending verification. Every other status
                // is shown as rejected, together with the reject reason.
                switch (CompanyGroupPass.companyGroupInfo.offlinePaymentStatus)
                {
                    case 1:
                        flButton.IsVisible = false;
                        descPaymentStatus.Text = ResourceLoader.Instance.GetString("pending_payment_verification");
                        descPaymentStatus.TextColor = ColorExt.AlertButton_Orange;
                        break;
                    default:
                        descPaymentStatus.TextColor = ColorExt.AppRejectedColor;
                        descPaymentStatus.Text = ResourceLoader.Instance.GetString("rejected");

                        descRejectedReason.Text = CompanyGroupPass.companyGroupInfo.offlinePaymentRejectReason;
                        lblRejectedReason.IsVisible = true;
                        descRejectedReason.IsVisible = true;
                        break;
                }
            }
            // Enables the invoice button on each construction. InvoiceBtn_Clicked disables it
            // again after one export.
            InvoiceBtn.IsSetDisabled = false;
        }

        /// <summary>
        /// Does nothing when the rate list is null or empty. For fewer than five rates it sizes the
        /// list to its content; otherwise it uses a fixed 450.
        /// </summary>
        private async void UpdateLvSize()
        {
            if (CompanyGroupPass.companyGroupInfo.userGroupRates != null && CompanyGroupPass.companyGroupInfo.userGroupRates.Count > 0)
            {
                if (CompanyGroupPass.companyGroupInfo.userGroupRates.Count < 5)
                {
                    // The short delay gives Grid_SizeChanged time to record each row's rendered
                    // height before the heights are summed.
                    await Task.Delay(100);
                    // The base is 85 when the button bar is visible and 25 otherwise. For example,
                    // with the bar visible and rows of 60, 60 and 80, the height is 85 + 200 =
                    // 285.
                    double totalHeight = flButton.IsVisible ? 85 : 25;
                    foreach (rBillUserGroupRate item in CompanyGroupPass.companyGroupInfo.userGroupRates)
                    {
                        totalHeight += item.height;
                    }
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        lvCompanyGroupPass.HeightRequest = totalHeight;
                    });
                }
                else
                {
                    lvCompanyGroupPass.HeightRequest = 450;
                }
            }
        }

        private async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Pops only while a ParkingBillGroupDetailPage is still on the navigation stack.
            if (Navigation.NavigationStack.Any(x => x.GetType() == typeof(ParkingBillGroupDetailPage)))
            {
                await Navigation.PopAsync();
            }
        }

        private async void lvCompanyGroupPass_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            rBillUserGroupRate groupRate = (rBillUserGroupRate)e.Item;
            // Rates with no season passes have nothing to show, so the tap is ignored.
            if (groupRate.renewSeasonPasses == null || groupRate.renewSeasonPasses.Count == 0)
            {
                return;
            }
            // Skips the push if a pass detail page is already on the stack, so repeated taps do
            // not stack duplicates.
            if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(ParkingBillGroupPassDetailPage)))
            {
                // The SST percentage is passed only when applySST is above zero; a null percentage
                // becomes 0.
                await Navigation.PushAsync(new ParkingBillGroupPassDetailPage(groupRate, CompanyGroupPass.companyGroupInfo.parkingOperatorCompany.currencySymbol, CompanyGroupPass.companyGroupInfo.parkingOperatorCompany.applySST > 0 ? CompanyGroupPass.companyGroupInfo.parkingOperatorCompany.sstPercentage.GetValueOrDefault() : 0));
            }
        }

        private void PayNowBtn_Clicked(object sender, EventArgs e)
        {
            // The bill is wrapped in a one-item list for the shared renewal routine.
            // PromptEInvoice is given as the callback that receives an invoice id.
            ParkingBillModel.Instance.BillRenewal.RenewSelectedBill(new List<pBill> { CompanyGroupPass }, PromptEInvoice);
        }

        private void InvoiceBtn_Clicked(object sender, EventArgs e)
        {
            if (isInvoiceTapped)
                return;
            ParkingBillModel.Instance.BillRenewal.ExportProformaInvoice(new List<pBill> { CompanyGroupPass });
            isInvoiceTapped = true;
            InvoiceBtn.IsSetDisabled = true;
        }

        /// <summary>
        /// Fetches the e-invoice setting for the invoice. A null setting shows an error on the main
        /// thread. A DISABLED setting, or any value other than ENABLED, does nothing. ENABLED with
        /// a consent date opens EInvoiceInfoPage directly. ENABLED with no consent date first asks
        /// for consent.
        /// </summary>
        private async void PromptEInvoice(int invoiceId)
        {
            SPUserEInvoiceReqSetting setting = await SeasonPassModel.Instance.GetSPEInvoiceRequestSetting(invoiceId);
            if (setting != null && setting.isEInvoiceEnable == (int)Constants.ENUM_E_INVOICE_STATUS.DISABLED)
            {
                return;
            }
            else if (setting != null && setting.isEInvoiceEnable == (int)Constants.ENUM_E_INVOICE_STATUS.ENABLED)
            {
                if (setting.eInvoiceConsentDate == null)
                {
                    string msg = ResourceLoader.Instance.GetString("e_invoice_consent_aicb");
                    string msg1 = ResourceLoader.Instance.GetString("e_invoice_consent_desc1");
                    string strMsgEInvoiceConsent = msg + "\n\n" + msg1;

                    TTAlertBox_Dialog dialog = new(ResourceLoader.Instance.GetString("e_invoice_consent"), strMsgEInvoiceConsent, false, true, TTAlertType.Alert);
                    // Agreeing dismisses the dialog and records the consent date. The e-invoice
                    // page opens only if that update succeeds and no EInvoiceInfoPage is already
                    // on the stack.
                    dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("agree"), TTAlertButtonType.Default, async () =>
                    {
                        dialog.Dismiss();
                        bool isSucess = await UserProfileModel.Instance.UpdateEInvoiceConsentDate();
                        if (isSucess)
                        {
                            if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(EInvoiceInfoPage)))
                            {
                                _ = Navigation.PushAsync(new EInvoiceInfoPage(invoiceId, isFromRenew: true));
                            }
                        }
                    }));
                    // Disagreeing opens nothing; it only explains that consent is required to
                    // issue an e-invoice.
                    dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("disagree"), TTAlertButtonType.Gray, async () =>
                    {
                        dialog.Dismiss();

                        string titleMsg = ResourceLoader.Instance.GetString("consent_required_for_e_invoice_issuance");
                        string msg1 = ResourceLoader.Instance.GetString("msg_disagree_e_invoice_consent1");
                        string msg2 = ResourceLoader.Instance.GetString("msg_disagree_e_invoice_consent2");
                        string strMsgDisagreeEInvoiceConsent = msg1 + "\n\n" + msg2;

                        TTAlertBox_Dialog.ShowMsgDialog(titleMsg, strMsgDisagreeEInvoiceConsent, TTAlertType.Alert);
                    }));
                    dialog.Show(false);
                }
                else if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(EInvoiceInfoPage)))
                {
                    _ = Navigation.PushAsync(new EInvoiceInfoPage(invoiceId, isFromRenew: true));
                }
            }
            else if (setting == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_failed_obtaindata"), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// Stores each row grid's rendered height on its bound rate item. UpdateLvSize then adds
        /// these heights together.
        /// </summary>
        private void Grid_SizeChanged(object sender, EventArgs e)
        {
            if (sender is Grid gridContainer)
            {
                if (gridContainer.BindingContext is rBillUserGroupRate container)
                {
                    container.height = gridContainer.Height;
                }
            }
        }
    }
}
