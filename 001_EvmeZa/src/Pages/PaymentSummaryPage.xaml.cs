/*
 * Shows the purchase summary for a season pass and lets the user change the pass quantity and the
 * advance payment cycle before buying. The constructor sorts the pass into public,
 * company-individual or company-group, clamps the starting values and wires the quantity entries.
 * The first appearance fetches a server summary into SPassPurchaseRequestObj. While the user's
 * choices in SPass match that summary, the button reads Confirm; otherwise it reads Calculate and
 * re-fetches. Confirm routes to a terms page, an application form or the purchase call, and then
 * on to payment, the zero-fee receipt flow or an error dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using EvmeZa.UI.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    public partial class PassPaymentSummaryPage : ContentPage
    {
        /// <summary>
        /// Backing field, so the setter can raise OnPropertyChanged for bindings.
        /// </summary>
        private PurchasePassRequestObj _SPassPurchaseRequestObj;
        /// <summary>
        /// Holds the user's current choices (Quantity, AdvancedPaymentCycle); these are sent for
        /// the summary and compared against the last summary returned.
        /// </summary>
        public PurchaseInvoicePOSTObj SPass { get; private set; }
        /// <summary>
        /// Last summary built from the server response; it stays null until the first successful
        /// fetch, and ShowErrorPopup uses that null to decide whether to leave the page.
        /// </summary>
        public PurchasePassRequestObj SPassPurchaseRequestObj
        {
            get => _SPassPurchaseRequestObj;
            private set { _SPassPurchaseRequestObj = value; OnPropertyChanged(nameof(SPassPurchaseRequestObj)); }
        }
        private bool IsAdmin;
        /// <summary>
        /// A pass with no userGroupId counts as public.
        /// </summary>
        public bool IsPublicPass => !SPass.userGroupId.HasValue;
        /// <summary>
        /// Non-admins are always treated as individual; admins only when SPass.isIndividual is set.
        /// </summary>
        public bool IsIndividualPass => !IsAdmin || SPass.isIndividual;
        /// <summary>
        /// Group pass means an admin buying a company pass that is not individual, e.g. admin,
        /// userGroupId set, isIndividual false.
        /// </summary>
        public bool IsCompanyGroupPass => !IsPublicPass && !IsIndividualPass;
        public bool IsCompanyIndividualPass => !IsPublicPass && IsIndividualPass;
        /// <summary>
        /// Set once in the constructor; when true, taps on the pay-in-advance grid are ignored and
        /// it is drawn at 0.4 opacity.
        /// </summary>
        public bool IsDisableAdvanceCycleSelection { get; private set; }
        public double AdvanceCycleSelectionOpacity => IsDisableAdvanceCycleSelection ? .4 : 1;
        /// <summary>
        /// Keeps the summary fetch to the first appearance, so returning from a pushed page does
        /// not reload it.
        /// </summary>
        private bool isSetupted = false;
        private List<ChargeTier> chargeTiers;
        /// <summary>
        /// Built lazily on the first tap with the values 1..MaxAdvancePaymentCycle, then reused.
        /// </summary>
        private List<Item> payInAdvanceItemSrc;
        /// <summary>
        /// Upper bound on quantity for non-public passes, also shown in the group pass description.
        /// </summary>
        private int AvailablePassCount;
        public bool ShudShowPassCountEntry => IsPublicPass;
        /// <summary>
        /// Lets the Android refocus workaround in BtnEdit_Clicked run only once.
        /// </summary>
        private bool isFirstTap = true;
        private int MaxAdvancePaymentCycle = 1;
        private int? tAndCId;
        private int? appFormId;
        private string UFullName;
        private string UAddress;

        public PassPaymentSummaryPage(bool isadmin, PurchaseInvoicePOSTObj spass, int? tandcId, int? appformId, int availablepass
            , int maxAdvancePaymentCycle = 1, List<ChargeTier> chargetiers = null, string ufullname = null, string uaddress = null)
        {
            this.AvailablePassCount = availablepass;
            this.MaxAdvancePaymentCycle = maxAdvancePaymentCycle;
            // Evaluated from the incoming cycle before the group pass default below, so an
            // incoming 0 keeps selection enabled even though it is then raised to 1.
            IsDisableAdvanceCycleSelection = spass.AdvancedPaymentCycle > 0;
            this.SPass = spass;
            this.IsAdmin = isadmin;
            this.tAndCId = tandcId;
            this.appFormId = appformId;
            this.chargeTiers = chargetiers;
            this.UFullName = ufullname;
            this.UAddress = uaddress;
            // Group passes need a cycle of at least 1 and a quantity within the available count,
            // e.g. Quantity 8 with 5 available becomes 5.
            if (IsCompanyGroupPass)
            {
                if (SPass.AdvancedPaymentCycle == 0)
                    SPass.AdvancedPaymentCycle = 1;

                SPass.Quantity = SPass.Quantity > AvailablePassCount ? AvailablePassCount : SPass.Quantity;
            }
            // The named controls exist only after InitializeComponent, so GridMain and the entries
            // are touched after it.
            InitializeComponent();
            GridMain.InitLoader();
            SetupPassCountEntry();
        }

        private void SetupPassCountEntry()
        {
            if (ShudShowPassCountEntry)
            {
                // Text is set before the handler is attached, so this assignment does not run
                // EntPassCount_TextChanged, which reads SPassPurchaseRequestObj while it is still
                // null.
                EntPassCount.Text = SPass.Quantity.ToString();
                // Both entries share one handler, which reads the text from whichever entry is the
                // sender.
                EntPassCount.TextChanged += EntPassCount_TextChanged;
            }
            if (IsCompanyGroupPass)
            {
                EntGroupPassCount.Text = SPass.Quantity.ToString();
                EntGroupPassCount.TextChanged += EntPassCount_TextChanged;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // In offline mode the page cannot load its summary, so the stack returns to the root.
            if (App.IsOfflineMode)
            {
                await Navigation.PopToRootAsync();
                return;
            }
            if (!isSetupted)
            {
                // GetSummaryData is async void and is not awaited, so the flag is set while the
                // request is still running.
                GetSummaryData();
                isSetupted = true;
            }
        }

        /// <summary>
        /// Fetches the summary for the current SPass; it is used both on first load and for every
        /// Calculate.
        /// </summary>
        private async void GetSummaryData()
        {
            GridMain.IsLoading = true;
            var data = await SeasonPassModel.GetPurchaseSummaryData(SPass);
            GridMain.IsLoading = false;

            await Device.InvokeOnMainThreadAsync(() =>
            {
                if (data.responseCode == 0)
                {
                    // Each successful fetch replaces the previous summary; name and address are
                    // copied in from the constructor because the server data does not carry them.
                    SPassPurchaseRequestObj = new PurchasePassRequestObj(data);
                    SPassPurchaseRequestObj.name = UFullName;
                    SPassPurchaseRequestObj.address = UAddress;

                    // SetupData may copy the group's cycle into SPass, so UpdateButtonState must
                    // run after it to compare against the synced value.
                    SetupData();

                    UpdateButtonState();
                }
                else if (data.responseCode == 8)
                {
                    // Each recognised non-zero code maps to its own localized message; any other
                    // code gets the generic failed-to-obtain message.
                    ShowErrorPopup(ResourceLoader.Instance.GetString("msg_company_setting_expired"));
                }
                else if (data.responseCode == 10)
                {
                    ShowErrorPopup(ResourceLoader.Instance.GetString("msg_grouppass_exceeded"));
                }
                else if (data.responseCode == 11)
                {
                    ShowErrorPopup(ResourceLoader.Instance.GetString("msg_spass_tier_error"));
                }
                else if (data.responseCode == 12)
                {
                    ShowErrorPopup(ResourceLoader.Instance.GetString("msg_grouppass_feature_unavailable"));
                }
                else if (data.responseCode == 21)
                {
                    ShowErrorPopup(ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_approval"));
                }
                else if (data.responseCode == 22)
                {
                    ShowErrorPopup(ResourceLoader.Instance.GetString("msg_purchase_user_setting_expired"));
                }
                else if (data.responseCode == 23)
                {
                    ShowErrorPopup(ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_payment"));
                }
                else if (data.responseCode == 24)
                {
                    ShowErrorPopup(ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_payment_approval"));
                }
                else if (data.responseCode == 16)
                {
                    ShowErrorPopup(ResourceLoader.Instance.GetString("msg_payment_gateway_setting"));
                }
                else
                {
                    ShowErrorPopup(ResourceLoader.Instance.GetString("msg_failed_obtaindata"));
                }
            });
        }

        private void ShowErrorPopup(string msg)
        {
            var alert = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("error"), msg, true, true, TTAlertType.Alert);
            alert.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("ok"), TTAlertButtonType.Default, () =>
            {
                alert.Dismiss();
            }, null));
            // Without any loaded summary there is nothing to show, so dismissing the alert also
            // pops the page; after a failed recalculation the older summary remains and the page
            // stays.
            if (SPassPurchaseRequestObj == null)
            {
                alert.Disappearing += async (s, e) =>
                {
                    await Navigation.PopAsync();
                };
            }
            alert.Show(false);
        }

        private void SetupData()
        {
            if (SPassPurchaseRequestObj.userGroupSetting != null)
            {
                // For company passes the server's cycle becomes the current selection, keeping
                // SPass in step with the summary.
                this.SPass.AdvancedPaymentCycle = SPassPurchaseRequestObj.userGroupSetting.advancedPaymentCycle;
            }

            if (SPassPurchaseRequestObj.seasonPassDetails.isShow)
            {
                GridPassDetail.IsVisible = true;
                SPassDetailView.InitSeasonPassDetailView(SPassPurchaseRequestObj.seasonPassDetails, chargeTiers, SPassPurchaseRequestObj.currencySymbol);
                EffectiveDatView.InitEffectiveDateView(SPassPurchaseRequestObj.seasonPassDetails.effectiveOn, true);
            }
            else
            {
                GridPassDetail.IsVisible = false;
            }
            ParkinDetailView.InitParkingDetailView(SPassPurchaseRequestObj.parkingDetails, IsPublicPass, null);
            // The group pass description is formatted with the available pass count.
            lblPurchaseDesc1.Text = string.Format(ResourceLoader.Instance.GetString("msg_purchase_grouppass1"), AvailablePassCount);
            if (SPassPurchaseRequestObj.paymentDetails.isShow)
            {
                GridPaymentDetail.IsVisible = true;
                paymentDetailView.InitPaymentDetailView(SPassPurchaseRequestObj.paymentDetails.quantity, SPassPurchaseRequestObj.seasonPassDetails, SPassPurchaseRequestObj.paymentDetails, SPassPurchaseRequestObj.currencySymbol);
                // The total is shown with two decimals after the currency symbol and a space, e.g.
                // 12.5 becomes "12.50".
                lblTotalFee.Text = SPassPurchaseRequestObj.currencySymbol + " " + String.Format("{0:0.00}", SPassPurchaseRequestObj.paymentDetails.totalAfterTax);
            }
            else
            {
                GridPaymentDetail.IsVisible = false;
            }
        }

        private void GridPayInAdvance_Tapped(object sender, EventArgs e)
        {
            // A cycle fixed at construction cannot be changed here.
            if (IsDisableAdvanceCycleSelection) return;
            if (payInAdvanceItemSrc == null)
            {
                payInAdvanceItemSrc = new List<Item>();
                // For example, a maximum of 3 gives items keyed 1, 2 and 3.
                for (var i = 1; i <= MaxAdvancePaymentCycle; i++)
                {
                    payInAdvanceItemSrc.Add(new Item(i, string.Format("{0}", i)));
                }
            }
            // Preselects the current cycle; null when that cycle is not in the list, e.g. 0.
            var seltected = payInAdvanceItemSrc.FirstOrDefault((x) => x.intKey == this.SPass.AdvancedPaymentCycle);
            var popup = new ItemPickerPopup(ResourceLoader.Instance.GetString("contract_cycle"), payInAdvanceItemSrc, seltected)
            {
                ItemSelectedAction = (index) =>
                {
                    // The picker returns an index into the same list, which is mapped back to its
                    // cycle number; the label is then recomputed against the summary.
                    SPass.AdvancedPaymentCycle = payInAdvanceItemSrc[index].intKey;
                    UpdateButtonState();
                }
            };
            popup.Show();
        }

        /// <summary>
        /// Confirm only when the quantity and, for company passes, the cycle both equal the last
        /// summary; otherwise Calculate, which re-fetches. Without a group setting only the
        /// quantity is compared.
        /// </summary>
        private void UpdateButtonState()
        {
            var isAdvanceCycleEqual = SPassPurchaseRequestObj.userGroupSetting == null             //non-company
              || (SPass.AdvancedPaymentCycle == SPassPurchaseRequestObj.userGroupSetting.advancedPaymentCycle); //company
            if (isAdvanceCycleEqual && SPass.Quantity == SPassPurchaseRequestObj.paymentDetails.quantity)
                BtnConfirm.SetBinding(Button.TextProperty, new Binding() { Path = "[confirm]", Source = ResourceLoader.Instance });
            else
                BtnConfirm.SetBinding(Button.TextProperty, new Binding() { Path = "[calculate]", Source = ResourceLoader.Instance });
        }


        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            //to prevent left button double tap cause the push page into navigation stack exception
            if (Navigation.NavigationStack.Any(x => x.GetType() == typeof(PassPaymentSummaryPage)))
                Navigation.PopAsync();
        }

        private async void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            if (EntPassCount.IsFocused) EntPassCount.Unfocus();
            if (EntGroupPassCount.IsFocused) EntGroupPassCount.Unfocus();

            // The last tier's quantityEnd is taken as the ceiling, e.g. tiers ending at 10 and 20
            // with quantity 25 give an alert, quantity 20 and updated entry text; the user must
            // tap again.
            if (chargeTiers != null && chargeTiers.Count > 0)
            {
                var count = SPass.Quantity;
                if (count > chargeTiers[chargeTiers.Count - 1].quantityEnd)
                {
                    var tier = chargeTiers[chargeTiers.Count - 1];
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"),
                        string.Format(ResourceLoader.Instance.GetString("msg_spass_exceeded_tier_setting"), tier.quantityEnd), TTAlertType.Alert);
                    SPass.Quantity = tier.quantityEnd;
                    // Writing the entry text fires EntPassCount_TextChanged, which relabels and
                    // re-enables the button for the clamped value.
                    if (ShudShowPassCountEntry) EntPassCount.Text = SPass.Quantity.ToString();
                    if (IsCompanyGroupPass) EntGroupPassCount.Text = SPass.Quantity.ToString();
                    return;
                }
            }
            // Same match rule as UpdateButtonState, decided again here because the entry handler
            // sets its own label.
            var isAdvanceCycleEqual = SPassPurchaseRequestObj.userGroupSetting == null             //non-company
                || (SPass.AdvancedPaymentCycle == SPassPurchaseRequestObj.userGroupSetting.advancedPaymentCycle); //company
            if (isAdvanceCycleEqual && SPass.Quantity == SPassPurchaseRequestObj.paymentDetails.quantity)
            {
                //proceed payment

                SPassPurchaseRequestObj.termConditionId = tAndCId;
                SPassPurchaseRequestObj.applicationFormId = appFormId;

                // Null ids compare as false, so they skip that branch; terms take precedence over
                // the application form, and those pages receive the request object instead of
                // purchasing here.
                if (tAndCId > 0)
                {
                    // Checking the stack avoids pushing a second copy of the page on repeated
                    // taps.
                    if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(TermsConditionPage)))
                        await Navigation.PushAsync(new TermsConditionPage(SPassPurchaseRequestObj));
                    return;
                }
                else if (appFormId > 0)
                {
                    if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(AppFormCompanyPage)))
                        await Navigation.PushAsync(new AppFormCompanyPage(SPassPurchaseRequestObj));
                    return;
                }
                GridMain.IsLoading = true;
                // Places the order with the confirmed summary; the result code picks the
                // follow-up.
                var result = await SeasonPassModel.PurchaseSeasonPass(SPassPurchaseRequestObj);
                GridMain.IsLoading = false;
                if (result.Code == 0)
                {
                    //default payment
                    try
                    {
                        // Code 0 carries the invoice data as JSON; a parse or fetch failure falls
                        // to the catch and shows the generic update error.
                        var paymentReqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<PaymentDataReturnObj>(result.JsonData.ToString());
                        // When there is no parsed object or no invoice id, nothing further
                        // happens.
                        if (paymentReqObj != null && paymentReqObj.invoiceId != null)
                        {
                            var passData = await SeasonPassModel.Instance.GetPassDataWithInvoiceId(paymentReqObj.invoiceId.Value);
                            // Zero-fee passes skip the payment gateway; others open the detail
                            // page with the payment data for payment.
                            if (passData.isZeroFee)
                            {
                                SkipPaymentAndUpdateStatus(passData);
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Navigation.PushAsync(new SeasonPassDetailPage(passData, paymentReqObj));
                                });
                            }

                        }
                    }
                    catch (Exception)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                        });
                    }

                }
                else if (result.Code == 100)
                {
                    // Code 100 means the order was booked: a notice is shown and the stack returns
                    // to the root.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("order_book"), ResourceLoader.Instance.GetString("msg_order_booked"), false, true, TTAlertType.Alert);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            dialog.Show(false);
                        });
                        await Navigation.PopToRootAsync();
                    });
                }
                else if (result.Code == 24)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_payment_approval"), TTAlertType.Alert);
                    });
                }
                else if (result.Code == 23)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_payment"), TTAlertType.Alert);
                    });
                }
                else if (result.Code == 21)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_pending_approval"), TTAlertType.Alert);
                    });
                }
                else if (result.Code == 22)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_purchase_user_setting_expired"), TTAlertType.Alert);
                    });
                }
                else if (result.Code == 7)
                {
                    // The button is enabled around showing the payment gateway error and then set
                    // disabled again, leaving it disabled after this code.
                    BtnConfirm.IsSetDisabled = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_payment_gateway_setting"), TTAlertType.Alert);
                    });
                    BtnConfirm.IsSetDisabled = true;
                }
                else if (result.Code == 12)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_grouppass_feature_unavailable"), TTAlertType.Alert);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                    });
                }
                GridMain.IsLoading = false;
            }
            else
            {
                //calculate
                GetSummaryData();
            }
        }
        /// <summary>
        /// Runs the zero-fee receipt upload flow on the main thread, with the loader covering the
        /// wait.
        /// </summary>
        private void SkipPaymentAndUpdateStatus(SeasonPassObj pData)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                GridMain.IsLoading = true;
                await SeasonPassModel.Instance.UploadPaymentReceiptPopupForZeroFee(pData, Navigation);
                GridMain.IsLoading = false;
            });

        }

        /// <summary>
        /// Empty text gives a disabled Calculate; non-numeric text changes nothing. Any number is
        /// stored in SPass.Quantity even when out of range, e.g. a company pass with 5 available
        /// and 7 typed gets Quantity 7, a disabled Calculate label.
        /// </summary>
        private void EntPassCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!String.IsNullOrEmpty(((Entry)sender).Text))
            {
                int passCount;
                var isNum = int.TryParse(((Entry)sender).Text, out passCount);
                var isContractCycleEqual = SPassPurchaseRequestObj.userGroupSetting == null             //non-company
                    || (SPass.AdvancedPaymentCycle == SPassPurchaseRequestObj.userGroupSetting.advancedPaymentCycle); //company
                if (isNum)
                {
                    // Public passes have no local upper limit here; their tier ceiling is enforced
                    // in BtnConfirm_Clicked.
                    var isExceed = !IsPublicPass && passCount > AvailablePassCount;
                    SPass.Quantity = passCount;
                    if (isExceed || passCount <= 0)
                    {
                        BtnConfirm.SetBinding(Button.TextProperty, new Binding() { Path = "[calculate]", Source = ResourceLoader.Instance });
                        BtnConfirm.IsSetDisabled = true;
                    }
                    else if (passCount == SPassPurchaseRequestObj.paymentDetails.quantity && isContractCycleEqual)
                    {
                        BtnConfirm.SetBinding(Button.TextProperty, new Binding() { Path = "[confirm]", Source = ResourceLoader.Instance });
                        BtnConfirm.IsSetDisabled = false;
                    }
                    else
                    {
                        BtnConfirm.SetBinding(Button.TextProperty, new Binding() { Path = "[calculate]", Source = ResourceLoader.Instance });
                        BtnConfirm.IsSetDisabled = false;
                    }
                }
            }
            else
            {
                BtnConfirm.SetBinding(Button.TextProperty, new Binding() { Path = "[calculate]", Source = ResourceLoader.Instance });
                BtnConfirm.IsSetDisabled = true;
            }
        }

        private async void BtnEdit_Clicked(object sender, EventArgs e)
        {
            // The cursor is put at the end so typing continues after the current number.
            EntPassCount.CursorPosition = EntPassCount.Text.Length;
            // On Android the first tap unfocuses, waits 100 ms and focuses again; later taps just
            // focus.
            if (CommonService.IsAndroid && isFirstTap)
            {
                isFirstTap = false;
                EntPassCount.Unfocus();
                await Task.Delay(100);
                EntPassCount.Focus();
            }
            else
            {
                EntPassCount.Focus();
            }
        }
    }
}
