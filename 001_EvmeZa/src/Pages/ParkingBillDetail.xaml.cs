/*
 * Shows one parking bill either as a paid receipt or as an unpaid bill, and the layout is chosen
 * once in the constructor from the paid flag. The paid path fills in the payment date, time and
 * method, then decides which e-invoice control to show; for bills that already have a request, it
 * fetches the request info. The unpaid path builds the fee lines, with an optional tax breakdown,
 * and shows the offline-payment verification or rejection state. While the page is visible it
 * listens for payment-complete messages from BillRenewalModel, sets the parking bill model's
 * current-tab flag and pops itself; it stops listening when the page disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Model;
using EvmeZa.UI.Popup;
using EvmeZa.General;
using Rg.Plugins.Popup.Services;
using EvmeZa.SystemService;
using EvmeZa.Constant;
using EvmeZa.Object;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParkingBillDetail : ContentPage
    {
        /// <summary>
        /// Fixed at construction. It picks both the layout and the wording used in
        /// SetDescriptionStr.
        /// </summary>
        private bool isPaidBill = false;
        /// <summary>
        /// Set on the first invoice tap, after which every later tap returns at once. Nothing in
        /// this class sets it back to false.
        /// </summary>
        private bool isInvoiceTapped = false;
        public pBill billData { get; private set; }

        public ParkingBillDetail(bool isPaid, pBill item)
        {
            this.isPaidBill = isPaid;
            this.billData = item;
            // Must run before InitLoader and the setup methods, because they all touch named XAML
            // elements that do not exist until the component is initialised.
            InitializeComponent();

            this.GridMain.InitLoader();

            if(isPaidBill)
            {
                this.SetupPaidView();
            }
            else
            {
                this.SetupUnpaidView();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // While offline, the page pops back to the root each time it appears. It returns
            // before subscribing, so no message listeners are registered.
            if (App.IsOfflineMode)
            {
                Navigation.PopToRootAsync();
                return;
            }

            // Paired with UnSubcribeMessage in OnDisappearing, so the listeners only live while
            // the page is shown.
            this.SubcribeMessage();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            this.UnSubcribeMessage();
        }

        private void SubcribeMessage()
        {
            // The subscriber key is the string "ParkingBillDetailPage", not the page instance.
            // Unsubscribe must use the same string and message names, or the handlers stay
            // registered.
            MessagingCenter.Subscribe<BillRenewalModel>("ParkingBillDetailPage", Constants.APP_BILL_OFFLINE_PAYMENT_COMPLETE, (page) => 
            {
                // Navigation and UI updates are marshalled to the main thread because the message
                // may be published from another thread.
                Device.BeginInvokeOnMainThread(async () => {

                    // Offline completion leaves the bill list on its unpaid tab, while online
                    // completion below moves it to the paid tab.
                    ParkingBillModel.Instance.IsCurrentTabUnpaid = true;

                    await Navigation.PopAsync();

                });

            });

            MessagingCenter.Subscribe<BillRenewalModel>("ParkingBillDetailPage", Constants.APP_BILL_ONLINE_PAYMENT_COMPLETE, (page) => 
            {
                Device.BeginInvokeOnMainThread(async () => {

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

        /// <summary>
        /// Declared async void. It runs synchronously until the await in the requested-e-invoice
        /// branch, so the constructor can return before the requested-date text is set.
        /// </summary>
        private async void SetupPaidView()
        {   // Update all the stack label here 
            this.descBillTo.Text = SettingInfo.UserFullName;
            // An empty or null paymentDate shows "-" for both the date and the time instead of
            // being parsed.
            this.descDate.Text  = string.IsNullOrEmpty(this.billData.paymentDate) ? "-" : TTDateTime.getFullDate(this.billData.paymentDate, false);
            this.descTime.Text  = string.IsNullOrEmpty(this.billData.paymentDate) ? "-" : TTDateTime.getFullTime(this.billData.paymentDate, false);
            this.descPaidBy.Text = GetPaymentMethodString();

            // A paid bill shows the payment detail grid and hides the pay and invoice button
            // stack.
            this.GridPaymentDetail.IsVisible            = true;
            this.StackButton.IsVisible                  = false;

            // Update Fee Detail here
            bool isTaxApplied = (billData.taxAmount > 0); 
            // True only when there is tax and the subtotal equals the total. For example,
            // taxAmount 6, subTotal 106 and total 106 gives true, while taxAmount 0 gives false
            // whatever the totals are.
            bool subTotalIsTotalAmount = (isTaxApplied && (this.billData.subTotal == this.billData.total));

            // The SST row appears only when taxAmount is positive; zero hides it.
            this.lblSST.IsVisible                       = isTaxApplied;
            this.descSST.IsVisible                      = isTaxApplied;

            this.SetDescriptionStr(this.descDescription);

            //E-Invoice
            if( this.billData.isWithinMaxDayRequestEInvoice
                && !this.billData.isEInvoiceRequested
                && !this.billData.isEInvoiceRequestInvalid
                && !this.billData.isEInvoiceRequestCancelled
                && !this.billData.isValidatedEInvoiceRequest
                && this.billData.eInvoiceSetting.eInvoiceStatus == (int) pBill.EINVOICE_STATUS.ACTIVE){
                    // The request button appears only when the bill is within the allowed day
                    // range, no request exists in any state, and the e-invoice setting is active.
                    this.BtnRequestEInvoice.IsVisible       = true;
                    this.lblAlertDueDate.IsVisible          = false;
                    this.lblRequestedEInvoice.IsVisible     = false;

            }else if (this.billData.isEInvoiceRequested){
                // An already requested bill shows the requested label. Its text is only replaced
                // if the info lookup returns a value; otherwise the label keeps its existing text.
                this.BtnRequestEInvoice.IsVisible           = false;
                this.lblAlertDueDate.IsVisible              = false;
                this.lblRequestedEInvoice.IsVisible         = true;
                UserEInvoiceInfo UserEInvoiceInfo           = await GetBillEInvoiceInfo(this.billData.id);
                if(UserEInvoiceInfo != null){
                    // Converts the UTC request date to local time and puts it in place of @DATE@.
                    // All commas are then removed from the whole message, including any commas in
                    // the formatted date.
                    this.lblRequestedEInvoice.Text          = ResourceLoader.Instance.GetString("msg_has_requested_einvoice").Replace("@DATE@", TTDateTime.getDisplayDate(TTDateTime.UTCtoLocal(UserEInvoiceInfo.eInvoiceRequestDate),false)).Replace(",", "");
                }
            }else if (!this.billData.isWithinMaxDayRequestEInvoice    
                && this.billData.isEInvoiceEnabled
                && !this.billData.isEInvoiceRequested
                && !this.billData.isEInvoiceRequestInvalid
                && !this.billData.isEInvoiceRequestCancelled
                && !this.billData.isValidatedEInvoiceRequest){

                    // When the request window has passed but e-invoicing is enabled and nothing
                    // was ever requested, an alert shows the due date instead of the button.
                    this.BtnRequestEInvoice.IsVisible                       = false;
                    this.lblAlertDueDate.IsVisible                          = true;
                    this.lblRequestedEInvoice.IsVisible                     = false;
                    // ParseExact accepts only the exact pattern "yyyy-MM-ddTHH:mm:ss", with no
                    // fraction or zone suffix. Any other shape throws FormatException, and a null
                    // value throws ArgumentNullException.
                    DateTime  dateEInvoiceDueDate                           = DateTime.ParseExact(this.billData.eInvoiceSetting.eInvoiceRequestDueDate, "yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture); 
                    string eInvoiceDueDate                                  = dateEInvoiceDueDate.ToString(TTDateTime.getDateFormat(-1), TTDateTime.ci);
                    lblAlertDueDate.Text                                    = ResourceLoader.Instance.GetString("msg_no_longer_allow_request_einvoice").Replace("@DATE@", eInvoiceDueDate);
            }else{
                // Every other combination hides all three e-invoice controls.
                this.BtnRequestEInvoice.IsVisible                           = false;
                this.lblAlertDueDate.IsVisible                              = false;
                this.lblRequestedEInvoice.IsVisible                         = false;
            }
        }

        private void SetupUnpaidView()
        {
            // Update all the stack label here 
            descBillTo.Text = SettingInfo.UserFullName;

            // The expiry row is shown only when expiryDate is non-empty. Otherwise the row keeps
            // its XAML visibility.
            if (string.IsNullOrEmpty(this.billData.expiryDate) == false)
            {            
                // The ?? "" keeps the label from receiving null if the date helper returns null.
                descExpireOn.Text = TTDateTime.getFullDate(this.billData.expiryDate, false) ?? "";
                GridExpiredOn.IsVisible = true;
            }

            // Unpaid bills have no payment record, so the payment grid and the second divider
            // start hidden; the divider is shown again below for offline-payment status.
            GridPaymentDetail.IsVisible = false;
            DividerSecond.IsVisible     = false;

            // Update Fee Detail here
            bool isTaxApplied = (billData.taxAmount > 0); 
            bool subTotalIsTotalAmount = (isTaxApplied && (this.billData.subTotal == this.billData.total));

            lblSST.IsVisible                        = isTaxApplied;
            descSST.IsVisible                       = isTaxApplied;
            // The amount row is shown only when there is tax and the subtotal already equals the
            // total.
            lblAmount.IsVisible                     = subTotalIsTotalAmount;
            descAmount.IsVisible                    = subTotalIsTotalAmount;

            // With a contract fee tax, the label becomes two lines, the second an italic tax-rate
            // note. For example, taxRate 6, contractFee 100 and contractFeeTax 6 with symbol "$"
            // show "+6% tax" and "$ 100.00 + $ 6.00".
            if(billData.taxAmount > 0 && billData.contractFeeTax > 0)
            {
                var span1   = new Span { Text       = ResourceLoader.Instance.GetString("contract_fee") };
                var span2   = new Span { Text       = System.Environment.NewLine};
                var span3   = new Span { Text       = string.Format("+{0}% {1}", billData.taxRate, ResourceLoader.Instance.GetString("tax")), FontSize = 12 , FontAttributes = FontAttributes.Italic };

                lblContractFee.FormattedText = new FormattedString
                {
                    Spans = { span1, span2, span3}
                };
                this.descContractFee.Text               = billData.currencySymbol + " " + string.Format("{0:0.00}", this.billData.contractFee) + " + " + billData.currencySymbol + " " + string.Format("{0:0.00}", this.billData.contractFeeTax);
                
                lblContractFee.IsVisible                = true;
                this.descContractFee.IsVisible          = true;
            }
            else 
            {
                // Without that tax, a single plain line is shown, and it appears even when the fee
                // is zero.
                this.lblContractFee.Text               = ResourceLoader.Instance.GetString("contract_fee") ?? "";
                this.descContractFee.Text              = billData.currencySymbol + " " + String.Format("{0:0.00}", this.billData.contractFee);

                this.lblContractFee.IsVisible          = true;
                this.descContractFee.IsVisible         = true;
            }

            // Three cases for the misc fee: a taxed split like the contract fee, a plain amount
            // when the fee is positive, and a hidden row when the fee is zero or less.
            if(billData.taxAmount > 0 && billData.miscellaneousTaxFee > 0)
            {
                var span1   = new Span { Text       = ResourceLoader.Instance.GetString("miscellaneous_fee") };
                var span2   = new Span { Text       = System.Environment.NewLine};
                var span3   = new Span { Text       = string.Format("+{0}% {1}", billData.taxRate, ResourceLoader.Instance.GetString("tax")), FontSize = 12 , FontAttributes = FontAttributes.Italic };

                lblMiscFee.FormattedText = new FormattedString
                {
                    Spans = { span1, span2, span3}
                };
                this.descMiscFee.Text               = billData.currencySymbol + " " + string.Format("{0:0.00}", this.billData.miscellaneousFee) + " + " + billData.currencySymbol + " " + string.Format("{0:0.00}", this.billData.miscellaneousTaxFee);
                
                lblMiscFee.IsVisible                = true;
                this.descMiscFee.IsVisible          = true;
            }
            else if(billData.miscellaneousFee > 0)
            {
                this.lblMiscFee.Text               = ResourceLoader.Instance.GetString("miscellaneous_fee") ?? "";
                this.descMiscFee.Text              = billData.currencySymbol + " " + String.Format("{0:0.00}", this.billData.miscellaneousFee);

                this.lblMiscFee.IsVisible          = true;
                this.descMiscFee.IsVisible         = true;
            }
            else 
            {
                this.lblMiscFee.IsVisible          = false;
                this.descMiscFee.IsVisible         = false;
            }

            // With an offline payment record, the status row appears. Pending verification hides
            // the pay buttons, and any other status is treated as rejected, which shows the reason
            // and lets the user pay again.
            if (this.billData.HasOfflinePaymentRecord)
            {
                this.lblPaymentStatus.IsVisible     = true;
                this.descPaymentStatus.IsVisible    = true;
                
                if (this.billData.offlinePaymentStatus == (int) pBill.OfflinePaymentUploadStatus.PENIDNG_VERIFY)
                {
                    this.StackButton.IsVisible      = false;
                    this.descPaymentStatus.Text     = ResourceLoader.Instance.GetString("pending_payment_verification");
                    this.descPaymentStatus.TextColor = ColorExt.AlertButton_Orange;
                }
                else 
                {
                    this.descPaymentStatus.TextColor = ColorExt.AppRejectedColor;
                    this.descPaymentStatus.Text     = ResourceLoader.Instance.GetString("rejected");
                    this.descRejectedReason.Text    = this.billData.OfflinePaymentRejectReason;

                    this.lblRejectedReason.IsVisible     = true;
                    this.descRejectedReason.IsVisible    = true;

                    this.StackButton.IsVisible      = true;
                }

                // The second divider appears only alongside the payment status row.
                this.DividerSecond.IsVisible        = true;
            }
            else 
            {
                this.StackButton.IsVisible          = true;
            }

            this.SetDescriptionStr(this.descDescription);

            // Enables the invoice button; InvoiceBtn_Clicked disables it again after the first
            // tap.
            this.InvoiceBtn.IsSetDisabled           = false;
        }

        /// <summary>
        /// Maps the stored payment method to a localized label. Card and FPX both show the credit
        /// card text, and null or unknown values show "-".
        /// </summary>
        private String GetPaymentMethodString()
        {
            if (this.billData.paymentMethod != null)
            {
                switch ((pBill.PAYMENT_METHOD) this.billData.paymentMethod)
                {
                    case pBill.PAYMENT_METHOD.ONLINE_CARD :
                        return ResourceLoader.Instance.GetString("credit_card");

                    case pBill.PAYMENT_METHOD.OFFLINE_CASH :
                        return ResourceLoader.Instance.GetString("cash");

                    case pBill.PAYMENT_METHOD.OFFLINE_EWALLET :
                        return ResourceLoader.Instance.GetString("e_wallet");

                    case pBill.PAYMENT_METHOD.ONLINE_FPX :
                        return ResourceLoader.Instance.GetString("credit_card");

                    case pBill.PAYMENT_METHOD.ONLINE_FPX_DD:
                        return ResourceLoader.Instance.GetString("direct_debit");

                    default :
                        return "-";
                }
            }
            else 
            {
                return "-";
            }
        }

        /// <summary>
        /// Paid bills are described by invoice type, with rental and renewal adding the pass name.
        /// Unpaid bills are described by renewal type and renewal date range when season pass
        /// renewal data is present, and as a parking fee otherwise.
        /// </summary>
        private void SetDescriptionStr(CustomLabel desc1)
        {
            if (this.isPaidBill)
            {
                if (this.billData.invoiceType == (int) pBill.INVOICE_TYPE.RENTAL)
                {
                    // Rental and renewal both read approvalType but turn it into text through
                    // different helpers.
                    String approvalType = SeasonPassModel.GetApprovalTypeString(this.billData.approvalType);
                    String passName = SeasonPassModel.GetSeasonPassString(this.billData.contractCycle);

                    desc1.Text =  String.Format("{0} - {1}", approvalType, passName);
                }
                else if (this.billData.invoiceType == (int) pBill.INVOICE_TYPE.RENEWAL)
                {
                    String renewalType = SeasonPassModel.GetRenewalTypeString(this.billData.approvalType);
                    String passName = SeasonPassModel.GetSeasonPassString(this.billData.contractCycle);

                    desc1.Text =  String.Format("{0} - {1}", renewalType, passName);
                }
                else if (this.billData.invoiceType == (int) pBill.INVOICE_TYPE.DAMAGE_CARD)
                {
                    desc1.Text =  ResourceLoader.Instance.GetString("lost_card_penalty");
                }
                else if (this.billData.invoiceType == (int) pBill.INVOICE_TYPE.COMPANY_PASS)
                {
                    desc1.Text =  ResourceLoader.Instance.GetString("company_pass_renewal");
                }
                else 
                {
                    desc1.Text =  ResourceLoader.Instance.GetString("parking_fee");
                }


            }
            else 
            {
                if (this.billData.seasonPassRenew != null)
                { 
                    String renewalString    = SeasonPassModel.GetRenewalTypeString(this.billData.approvalType);
                    // Convert.ToDateTime parses with the current culture and gives
                    // DateTime.MinValue for a null string.
                    String startDateString  = Convert.ToDateTime(this.billData.seasonPassRenew.renewStartDate).ToString(TTDateTime.getDateFormat(-1));
                    String endDateString    = Convert.ToDateTime(this.billData.seasonPassRenew.renewEndDate).ToString(TTDateTime.getDateFormat(-1));

                    // Gives two lines: the renewal type, then the start and end dates in
                    // parentheses.
                    desc1.Text =  renewalString + " \n" +  " (" + startDateString + " - " + endDateString + ")";
                }
                else 
                {
                    desc1.Text =  ResourceLoader.Instance.GetString("parking_fee");
                }
            }
        }
    
        private void HeaderBar_OnLeftBtnTapped(System.Object sender, System.EventArgs e) 
        {
            // Pops only when a ParkingBillDetail page is on the navigation stack. The pop is not
            // awaited.
            if (Navigation.NavigationStack.Any(x => x.GetType() == typeof(ParkingBillDetail)))
            {
                Navigation.PopAsync();
            }

        }

        private void PayNowBtn_Clicked(object sender, EventArgs e)
        {
            // Only season pass renewal bills can be paid from here; for any other bill the tap
            // does nothing.
            if (this.billData.seasonPassRenew != null)
            {
                // The renewal model takes a list, so the single bill is wrapped in a one-element
                // list.
                List<pBill> selectedBill = new List<pBill>{this.billData};
                ParkingBillModel.Instance.BillRenewal.RenewSelectedBill(selectedBill, null);
            }
        }

        private void InvoiceBtn_Clicked(object sender, EventArgs e)
        {
            if (this.isInvoiceTapped)
                return;

            if (this.billData.seasonPassRenew != null)
            {
                List<pBill> selectedBill = new List<pBill>{this.billData};
                ParkingBillModel.Instance.BillRenewal.ExportProformaInvoice(selectedBill);
            }
            // The flag is set and the button disabled even when the bill has no renewal data and
            // nothing was exported.
            this.isInvoiceTapped = true;
            this.InvoiceBtn.IsSetDisabled = true;
        }

        /// <summary>
        /// Closes the top popup first. On success it shows the loader and verifies the transaction
        /// only for nested-parking bills, so any other bill stays unverified and shows the update
        /// error dialog.
        /// </summary>
        private async void onPaymentComplete(bool isSuccess)
        {
            await PopupNavigation.Instance.PopAsync(true);

            if (isSuccess)
            {   
                bool isVerfified = false;

                this.GridMain.IsLoading = true;

                if (this.billData.nestedParking != null)
                {
                    isVerfified = await VerifyTransactionStatus();
                }

                this.GridMain.IsLoading = false;

                // The pop and the dialog are dispatched to the main thread, and the tab flag is
                // switched to the paid list before popping.
                Device.BeginInvokeOnMainThread(async () => {

                    if (isVerfified)
                    {
                        ParkingBillModel.Instance.IsCurrentTabUnpaid = false;
                        await Navigation.PopAsync();
                    }
                    else 
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                    }

                });

            }
            else 
            {
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("payment"), ResourceLoader.Instance.GetString("payment_fail_msg"), TTAlertType.Alert);
            }
        }

        /// <summary>
        /// Posts the bill's figures with fixed flags marking a nested-parking online checkout. It
        /// returns true only when the request returns code 0 and the JSON data reads "0"; any other
        /// code is logged and gives false.
        /// </summary>
        private async Task<Boolean> VerifyTransactionStatus()
        {
            Dictionary<string, string> postData = new Dictionary<string, string>
                        {
                            {"id",  string.Format("{0}", this.billData.id)},
                            {"discount", "0"},
                            {"promoCode", ""},
                            {"taxAmount", string.Format("{0}", this.billData.taxAmount)},
                            {"total", this.billData.total.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                            {"timezone", CommonService.GetDeviceTimeZone() ?? ""},
                            {"companyId", string.Format("{0}", this.billData.companyId)},
                            {"parkingEntryStatus", "4"},
                            {"isNestedParking", "1"},
                            {"parkingRateId", string.Format("{0}", this.billData.parkingRateId)},
                            {"parkingLotId", string.Format("{0}", this.billData.parkingLotId)},
                            {"isManualCheckout", "0"},
                            {"isOfflinePayment", "0"}
                        };

            // ConfigureAwait(false) lets the rest of this method run off the UI thread, which is
            // acceptable because it touches no UI.
            HttpResponseObj verifyResult = await TTHttp.Instance.POST(TTHttpURL.urlVerifyTransaction, postData, true).ConfigureAwait(false);

            if(verifyResult.Code == 0)
            {
                return verifyResult.JsonData.ToString() == "0"; // 0 = Payment Complete
            } 
            else 
            {
                Console.WriteLine(string.Format("Failed to verify payment, error Code : {0}", verifyResult.Code));
                return false;
            }
        }

        void DescInfo_Tapped(object sender, EventArgs e)
        {
            // Nested-parking info with a drive-in or drive-out record takes priority over renewal
            // info; when neither applies, tapping does nothing.
            if (this.billData.nestedParking != null && (this.billData.nestedParking.driveIn != null || this.billData.nestedParking.driveOut != null))
            {
                NsParkingInfoPopup popup = new NsParkingInfoPopup(this.billData);
                PopupNavigation.Instance.PushAsync(popup, false);
            }
            else if (this.billData.seasonPassRenew != null)
            {
                PassRenewalInfoPopup popup = new PassRenewalInfoPopup(this.billData);
                PopupNavigation.Instance.PushAsync(popup, false);
            }
        }
    }    
}
