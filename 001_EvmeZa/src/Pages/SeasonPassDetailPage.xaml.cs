/*
 * Shows one season pass record. The constructor derives flags from the SeasonPassObj it is given.
 * Each OnAppearing then does one of three things: returns to the root page when offline, loads
 * full detail from the server for approval types 2 and 3, or fills only the rejection section from
 * passData for any other type. After a successful GET, SetupData fills each section in a fixed
 * order and then picks which action buttons show and where they sit in GridButtonStack. passData
 * is shared and changed: SetupButtonStack clears some of its flags, and the later layout checks
 * read those cleared values.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    public partial class SeasonPassDetailPage : ContentPage
    {
        /// <summary>
        /// isPassApplication is true only for approvalType 2 or 3, and only then is passDetail
        /// fetched, so any code reading passDetail must run after GetPassDetail succeeds.
        /// shudScrollToPay is a one-shot flag set when a payment request object is passed in.
        /// </summary>
        private bool isPassApplication, isApprove, isWorking, shudScrollToPay;
        private SeasonPassObj passData;
        private SeasonPassInfo passDetail;
        private PaymentDataReturnObj PaymentReqestObj;
        public SPassLocationObj passSiteData;
        /// <summary>
        /// The flags are computed before InitializeComponent, but SetupHeaderContent must come
        /// after it because it writes to controls that the XAML creates.
        /// </summary>
        public SeasonPassDetailPage(SeasonPassObj pass, PaymentDataReturnObj paymentRequestObj = null)
        {
            passData = pass;
            isPassApplication = passData.approvalType == 3 || passData.approvalType == 2;
            // isUseApprovalStatus chooses which status field is read. SetRejectedDetail uses the
            // same switch, with 3 instead of 1.
            isApprove = (passData.isUseApprovalStatus) ? passData.approvalStatus == 1 : passData.usedSeasonPassStatus == 1; // 1 for approved
            PaymentReqestObj = paymentRequestObj;
            shudScrollToPay = PaymentReqestObj != null;
            InitializeComponent();
            GridMain.InitLoader();
            SetupHeaderContent();
        }

        /// <summary>
        /// This runs on every appearance, so the header is refreshed and, for type 2 and 3 records,
        /// the detail is fetched again whenever the page comes back to the top.
        /// </summary>
        protected override async void OnAppearing()
        {
            SetupHeaderContent();
            base.OnAppearing();
            if (App.IsOfflineMode)
            {
                await Navigation.PopToRootAsync();
            }
            else if (isPassApplication)
            {
                // GetPassDetail is async void and not awaited, so OnAppearing returns while the
                // request is still in flight.
                GetPassDetail();
            }
            else
            {
                // No detail is loaded on this path, so only the rejection section is filled,
                // because it reads passData alone.
                SetRejectedDetail();
                GridContent.IsVisible = true;
            }
        }

        private async void GetPassDetail()
        {
            GridMain.IsLoading = true;

            // The {approvalId} placeholder in the URL template is replaced by the record id, e.g.
            // id 42 puts "42" in its place.
            string url = TTHttpURL.urlGetSeasonPassDetail.Replace("{approvalId}", string.Format("{0}", passData.id));
            var response = await TTHttp.Instance.GET(url,true);
            if (response.Code == (int)HttpResultCode.Success)
            {
                try
                {
                    // Deserializing and every SetupData step share this try block. A failure in
                    // any section therefore gives the same "failed to obtain data" alert as a bad
                    // HTTP code, and GridContent is not made visible by this call.
                    passDetail = Newtonsoft.Json.JsonConvert.DeserializeObject<SeasonPassInfo>(response.JsonData.ToString());
                    SetupData();
                    GridContent.IsVisible = true;
                    GridMain.IsLoading = false;
                    // The scroll waits 200 ms after the content is made visible. It then runs on
                    // the main thread, scrolling to the end of GridButtonStack and trimming the
                    // navigation stack.
                    if (shudScrollToPay)
                    {
                        await Task.Delay(200);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            svContent.ScrollToAsync(GridButtonStack, ScrollToPosition.End, true);
                            ClearNavigationStack();
                        });
                        // The flag is cleared after the first successful load, so later
                        // appearances that fetch again neither scroll nor trim the stack.
                        shudScrollToPay = false;
                    }
                }
                catch (Exception)
                {
                    GridMain.IsLoading = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_failed_obtaindata"), TTAlertType.Alert);
                    });
                }
            }
            else
            {
                GridMain.IsLoading = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_failed_obtaindata"), TTAlertType.Alert);
                });
            }
        }

        private void ClearNavigationStack()
        {
            // Every page that is neither a SeasonPassDetailPage nor a SeasonPassContainerPage is
            // selected. ToList copies the lazy Where result before RemovePage changes the
            // NavigationStack it enumerates.
            var pagesToRemove = Navigation.NavigationStack.Where(page => !(page is SeasonPassDetailPage) && !(page is SeasonPassContainerPage));
            if (pagesToRemove.Count() > 0)
            {
                foreach (var page in pagesToRemove.ToList())
                {
                    Navigation.RemovePage(page);
                }
            }
        }

        /// <summary>
        /// SetupButtonStack reads passDetail.isAllowExportInvoiceReceipt, so it runs only after
        /// detail has loaded. ValidateContactParkingOffice is async void, so the contact label may
        /// update after SetupData has returned and the content is already visible.
        /// </summary>
        private void SetupData()
        {
            SetRejectedDetail();
            SetApprovalDetail();
            SetSeasonPassDetail();
            SetParkingDetail();
            SetPurchaseDetail();
            SetupButtonStack();
            ValidateContactParkingOffice();
        }

        private async void ValidateContactParkingOffice()
        {
            passSiteData = await GetSPassSiteData();
            // The label shows only when GetSPassSiteData returned a non-null result and the pass
            // is type 2 or 3 or is public. The (bool) cast reads the nullable isPublicPass.
            LblContactParkingOffice.IsVisible = passSiteData != null && (passData.approvalType == 3 || passData.approvalType == 2 || (bool)passData.isPublicPass);
        }


        private void SetRejectedDetail()
        {
            // The rejected status is 3 in whichever field isUseApprovalStatus selects. For
            // example, isUseApprovalStatus true, approvalStatus 3 and approvalType 1 shows the
            // section.
            var isRejected = (passData.isUseApprovalStatus) ? passData.approvalStatus == 3 : passData.usedSeasonPassStatus == 3; // check is rejected = 3
            var isApprovalOrRenewalOrReplacement = (passData.approvalType == 3 || passData.approvalType == 2 || passData.approvalType == 1); // approvalType check either 1 (create), 2(renewal), 3(replacement)
            if (isApprovalOrRenewalOrReplacement && isRejected)
            {
                lblRejectedReason.Text = (string.IsNullOrWhiteSpace(passData.rejectReason)) ? "-" : passData.rejectReason;
                // The text joins the "last_updated_by" resource string, the responder name and the
                // response date, with the date converted from UTC to local time before display.
                lblRejectedOn.Text = ResourceLoader.Instance.GetString("last_updated_by") + " " + passData.responseBy + " " + TTDateTime.getDisplayDate(TTDateTime.UTCtoLocal(passData.responseDate), false);
                GridRejectedDetail.IsVisible = true;
            }
            else
                GridRejectedDetail.IsVisible = false;
        }

        private void SetApprovalDetail()
        {
            if (isPassApplication && isApprove)
            {
                lblSeasonPassName.Text = passDetail.approvalDetails.parkingRateName;
                // An empty or null effectiveDate shows "-". If getFullDate returns null for a
                // non-empty date, the label is set to an empty string instead.
                lblEffectiveSinceVal.Text = (!string.IsNullOrEmpty(passDetail.approvalDetails.effectiveDate)) 
                    ? TTDateTime.getFullDate(TTDateTime.UTCtoLocal(passDetail.approvalDetails.effectiveDate), false) ?? ""
                    : "-";
                
                GridApprovalDetail.IsVisible = true;
            }
            else
                GridApprovalDetail.IsVisible = false;
        }

        private void SetSeasonPassDetail()
        {
            // The pass section needs both the server's isShow flag and approvalType 2 or 3. In
            // every other case it is hidden.
            if (passDetail.seasonPassDetails.isShow)
            {
                //only renewal/replacement season pass letter approved/printed seasonpass shown detail
                if (passData.approvalType == 3 || passData.approvalType == 2) 
                {
                    SPassDetailView.InitSeasonPassDetailView(passDetail.seasonPassDetails, null, passDetail.currencySymbol);
                    EffectDateView.InitEffectiveDateView(passDetail.seasonPassDetails.effectiveOn, true);
                    GridPassDetail.IsVisible = true;
                }
                else
                    GridPassDetail.IsVisible = false;
            }
            else
                GridPassDetail.IsVisible = false;
        }

        private void SetParkingDetail()
        {
            // Once detail has loaded, the parking section is shown for every record. It is handed
            // the public-pass flag and the bay name from passData, not from passDetail.
            ParkinDetailView.InitParkingDetailView(passDetail.parkingDetails, (bool)passData.isPublicPass, passData.parkingBayName);
            GridParkingDetail.IsVisible = true;
        }

        private void SetPurchaseDetail()
        {
            // The same two conditions as the pass section apply here: isShow from the server and
            // approvalType 2 or 3.
            if (passDetail.paymentDetails.isShow)
            {
                //only renewal/replacement season pass letter approved/printed purchaseDetails(for payment) shown detail
                if (passData.approvalType == 3 || passData.approvalType == 2)
                {
                    paymentDetailView.InitPaymentDetailView(passDetail.paymentDetails.quantity, passDetail.seasonPassDetails, passDetail.paymentDetails, passDetail.currencySymbol);
                    // The total is formatted to two decimals in the current culture, e.g. symbol
                    // "$" and 12.5 give "$ 12.50".
                    lblTotalFee.Text = passDetail.currencySymbol + " " + string.Format("{0:0.00}", passDetail.paymentDetails.totalAfterTax);
                    GridPaymentDetail.IsVisible = true;
                }
                else
                    GridPaymentDetail.IsVisible = false;
            }
            else
                GridPaymentDetail.IsVisible = false;
        }

        private void SetupButtonStack()
        {
            bool isContainButton = false;
            BtnReportLostPass.IsVisible = false;
            BtnTerminatePass.IsVisible = false;
            BtnManagePass.IsVisible = false;
            BtnPayNow.IsVisible = false;
            BtnInvoice.IsVisible = false;

            //hide terminate & manage pass button if season pass is not active
            if (!passData.isShowManageButton)
            {
                // These writes change passData itself, so for the rest of this call the manage and
                // terminate flags read as false. The layout branches below then treat those
                // buttons as absent.
                passData.isAllowManageSeasonPass = false;
                passData.isAllowTerminateLossCard = false;
            }

            //check report of pass visibility setting
            if (passData.isAllowReportLossCard)
            {
                BtnReportLostPass.Text = ResourceLoader.Instance.GetString("report_loss_pass");
                BtnReportLostPass.IsVisible = true;
                isContainButton = true;
            }

            //check termiante of pass visibility setting
            if (passData.isAllowTerminateLossCard)
            {
                BtnTerminatePass.Text = ResourceLoader.Instance.GetString("terminate");
                BtnTerminatePass.IsVisible = true;
                isContainButton = true;
            }

            //check manage of pass visibility setting
            if (passData.isAllowManageSeasonPass)
            {
                if (!passData.isAllowTerminateLossCard)
                {
                    // With no terminate button beside it, the manage button spans both columns and
                    // is centred.
                    Grid.SetColumnSpan(BtnManagePass, 2);
                    BtnManagePass.HorizontalOptions = LayoutOptions.Center;
                }
                    
                BtnManagePass.Text = ResourceLoader.Instance.GetString("manage_pass");
                BtnManagePass.IsVisible = true;
                isContainButton = true;
            }

            //check pay button of pass visibility setting
            if (passData.isShowPayButton)
            {
                BtnPayNow.Text = ResourceLoader.Instance.GetString("pay_now");
                BtnPayNow.IsVisible = true;

                BtnCancelPass.Text = ResourceLoader.Instance.GetString("cancel_application");
                BtnCancelPass.IsVisible = true;
                isContainButton = true;
            }

            //check invoice button of pass visibility setting
            if (!passDetail.isAllowExportInvoiceReceipt)
            {
                passData.isShowInvoiceButton = false;
            }

            if (passData.isShowInvoiceButton)
            {
                //check by approvalType if for approve/print a purchase letter and allow detailed view the invoice before approved
                bool isApprovePurchase = (passData.isUseApprovalStatus) && (passData.approvalStatus == 7);
                if (isApprovePurchase)
                {
                    BtnInvoice.Text = ResourceLoader.Instance.GetString("invoice");
                    BtnInvoice.IsVisible = true;
                    isContainButton = true;
                }
                else
                    passData.isShowInvoiceButton = false;
            }

            //set button size by total button and active button
            if (passData.isAllowReportLossCard && passData.isAllowManageSeasonPass && passData.isAllowTerminateLossCard)
            {
                Grid.SetColumnSpan(BtnReportLostPass, 2);
                Grid.SetRow(BtnReportLostPass, 1);

                Grid.SetColumn(BtnManagePass, 0);
                Grid.SetRow(BtnManagePass, 0);

                Grid.SetColumn(BtnTerminatePass, 1);
                Grid.SetRow(BtnTerminatePass, 0);

                GridButtonStack.HeightRequest = 132;
            }
            else if (!passData.isAllowReportLossCard && passData.isAllowManageSeasonPass && passData.isAllowTerminateLossCard)
            {
                Grid.SetColumn(BtnManagePass, 0);
                Grid.SetRow(BtnManagePass, 0);

                Grid.SetColumn(BtnTerminatePass, 1);
                Grid.SetRow(BtnTerminatePass, 0);

                GridButtonStack.HeightRequest = 76;
            }
            else if (passData.isAllowReportLossCard && !passData.isAllowManageSeasonPass && passData.isAllowTerminateLossCard)
            {
                Grid.SetColumn(BtnReportLostPass, 0);
                Grid.SetRow(BtnReportLostPass, 0);

                Grid.SetColumn(BtnTerminatePass, 1);
                Grid.SetRow(BtnTerminatePass, 0);

                GridButtonStack.HeightRequest = 76;
            }
            else if (passData.isAllowReportLossCard && !passData.isAllowManageSeasonPass && !passData.isAllowTerminateLossCard)
            {
                Grid.SetColumn(BtnReportLostPass, 0);
                Grid.SetColumnSpan(BtnReportLostPass, 2);

                GridButtonStack.HeightRequest = 76;
            }
            else if (!passData.isAllowReportLossCard && !passData.isAllowManageSeasonPass && passData.isAllowTerminateLossCard)
            {
                Grid.SetColumnSpan(BtnTerminatePass, 2);
                Grid.SetColumn(BtnTerminatePass, 0);
                Grid.SetRow(BtnTerminatePass, 0);

                GridButtonStack.HeightRequest = 76;
            }
            //have 1 button :- invoice
            else if (passData.isShowInvoiceButton && !passData.isShowPayButton)
            {
                Grid.SetColumnSpan(BtnInvoice, 2);
                Grid.SetColumn(BtnInvoice, 0);
                Grid.SetRow(BtnInvoice, 0);

                GridButtonStack.HeightRequest = 76;
            }
            //have 2 button :- pay & cancel appliction
            else if (!passData.isShowInvoiceButton && passData.isShowPayButton)
            {
                Grid.SetColumnSpan(BtnPayNow, 1);
                Grid.SetColumn(BtnPayNow, 0);
                Grid.SetRow(BtnPayNow, 0);

                Grid.SetColumnSpan(BtnCancelPass, 1);
                Grid.SetColumn(BtnCancelPass, 1);
                Grid.SetRow(BtnCancelPass, 0);

                GridButtonStack.HeightRequest = 76;
            }

            // The button area is hidden when no button was made visible above.
            GridButtonStack.IsVisible = isContainButton;
        }

        private void SetupHeaderContent()
        {
            // The header reads only passData, so it can be filled in the constructor before any
            // detail has loaded.
            var pData = passData;

            // For approval status 7, the payment detail label is bound to the "payment_details"
            // resource key rather than keeping its XAML text.
            if (pData.isUseApprovalStatus && pData.approvalStatus == 7) //7 for approve purchase letter
                lblPaymentDetail.SetBinding(Label.TextProperty, new Binding("[payment_details]", source: ResourceLoader.Instance));

            lblStatus.Text = pData.statusText;
            GridStatus.BackgroundColor = pData.statusColor;
            lblApprovalType.Text = pData.titleLabel;
            lblRequestOn.Text = pData.detailLabel;
            // Public passes show the building name as the title, and all others show the company
            // name.
            HeaderBar.Title = (bool)pData.isPublicPass ? pData.buildingName : pData.companyName;
        }

        #region events
        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // The page pops only when another page lies beneath it on the stack.
            if (Navigation.NavigationStack.Count > 1)
                Navigation.PopAsync();
        }

        /// <summary>
        /// With option 1, the fee is paid online if online payment is allowed; otherwise only a
        /// zero-fee pass is advanced, and a non-zero fee does nothing. With any other option, a
        /// zero fee skips payment, and otherwise a popup asks for online or offline payment.
        /// </summary>
        private async void BtnPayNow_Clicked(object sender, EventArgs e)
        {
            //1-Carpark office only 2-Online only 3-Carpark office & online
            if (passData.seasonPassPaymentOption == 1)
            {
                if (passData.isAllowOnlinePayment)
                    PayPassFeeOnline();
                else
                {
                    if (passData.isZeroFee)
                        SkipPaymentAndUpdateStatus(passData);
                }
            }
            else
            {
                if (passData.isZeroFee) 
                {
                    SkipPaymentAndUpdateStatus(passData);
                }
                else
                {
                    //To state whether user open this page
                    if (!PopupNavigation.Instance.PopupStack.Any(x => x.GetType() == typeof(PaymentTypePage))) 
                    { 
                        await PopupNavigation.Instance.PushAsync(new PaymentTypePage((isOnline) =>
                        {
                            if (isOnline)
                                PayPassFeeOnline();
                            else
                                PayPassFeeOffline();
                        }, passData.isAllowOnlinePayment), true);
                    }

                }
            }
        }

        private void SkipPaymentAndUpdateStatus(SeasonPassObj pData) 
        {
            // The loader is shown and hidden on the main thread. The finally block clears it even
            // if the zero-fee upload throws.
            Device.BeginInvokeOnMainThread(async () =>
            {
                GridMain.IsLoading = true;
                try
                {
                    await SeasonPassModel.Instance.UploadPaymentReceiptPopupForZeroFee(pData, Navigation);
                }
                finally
                {
                    GridMain.IsLoading = false;
                }
            });
        }

        private void BtnManagePass_Clicked(object sender, EventArgs e)
        {
            // ManagePassPage is pushed only while the stack holds fewer than three pages.
            if (Navigation.NavigationStack.Count < 3)
                Navigation.PushAsync(new ManagePassPage(passData));
        }

        private void BtnInvoice_Clicked(object sender, EventArgs e)
        {
            SeasonPassModel.ExportSeasonPassReceipt(passData.invoiceId, GridMain);
        }

        private void BtnReportLostPass_Clicked(object sender, EventArgs e)
        {
            // A lostPassSettingId of 0 shows an inactive-setting error instead of the lost pass
            // popup. This handler reads passDetail, so it depends on the detail having loaded.
            if (passDetail.seasonPassDetails.lostPassSettingId == 0)
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_lost_pass_setting_inactive"), TTAlertType.Alert);
            else
                ShowLostCompoundPopup();
        }
        #endregion
    }
}
