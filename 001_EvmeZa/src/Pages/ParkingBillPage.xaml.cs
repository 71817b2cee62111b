/*
 * Shows a paid and unpaid parking bill list backed by the shared ParkingBillModel singleton. Bills
 * load on background tasks and the results are applied on the main thread. Two selection modes,
 * export on the paid tab and renew on the unpaid tab, reuse the header buttons and row taps, so
 * each header and tap handler first checks the mode flags. Payment-complete messages are handled
 * only between OnAppearing and OnDisappearing. Paid bills load in pages, and the list stays
 * disabled while the next page is fetched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.Model;
using EvmeZa.UI.Popup;
using EvmeZa.UI.Popup.Bills;
using Rg.Plugins.Popup.Services;
using EvmeZa.UI;
using EvmeZa.Object;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.UI.Views;
using EvmeZa.SystemService;

namespace EvmeZa.Pages
{
    public partial class ParkingBillPage : ContentPage
	{
        /// <summary>
        /// True while paid bills are being picked for export; set only by SetExportMode, which also
        /// reconfigures the header and the model.
        /// </summary>
        private bool isExportMode = false;
        /// <summary>
        /// True while unpaid bills are being picked for renewal; set only by SetRenewMode.
        /// </summary>
        private bool isRenewMode = false;

        /// <summary>
        /// Date range passed to every paid-bill fetch, including the next-page loads.
        /// </summary>
        String startDate = "", endDate = "";
        /// <summary>
        /// Filled once, from the last paid bill of the first successful non-empty load, and left
        /// unchanged after that.
        /// </summary>
        String earliestDate = "";
        PassApprovalStatus filterStatus = PassApprovalStatus.All;
        public ParkingBillPage ()
		{
			InitializeComponent ();
            GridMain.InitLoader();

            SetupControl();
            // In offline mode the offline grid covers the lists and both right header buttons are
            // removed, so no filter or info action is reachable.
            if (App.IsOfflineMode)
            {
                GridOfflineMode.IsVisible = true;
                HeaderBar.RightButtonType = HeaderButtonEnum.None;
                HeaderBar.RightButton1Type = HeaderButtonEnum.None;
            }
        }

        private void SubcribeMessage()
        {
            // The string "ParkingBillPage" is the subscriber key and must match the one used in
            // UnSubcribeMessage. When an offline payment completes, only the unpaid list is
            // reloaded.
            MessagingCenter.Subscribe<BillRenewalModel>("ParkingBillPage", Constants.APP_BILL_OFFLINE_PAYMENT_COMPLETE, (page) => {
                getUnpaidBill();
            });

            MessagingCenter.Subscribe<BillRenewalModel>("ParkingBillPage", Constants.APP_BILL_ONLINE_PAYMENT_COMPLETE, (page) => {
                // After an online payment, PaidTapCommand is run on the main thread because the
                // message may arrive from a background thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    PaidTapCommand(null, EventArgs.Empty);
                });
            });
        }

        private void UnSubcribeMessage()
        {
            MessagingCenter.Unsubscribe<BillRenewalModel>("ParkingBillPage", Constants.APP_BILL_OFFLINE_PAYMENT_COMPLETE);
            MessagingCenter.Unsubscribe<BillRenewalModel>("ParkingBillPage", Constants.APP_BILL_ONLINE_PAYMENT_COMPLETE);
        }
        /// <summary>
        /// Subscribes on every appearance and unsubscribes on every disappearance, so the handlers
        /// never pile up and messages are ignored while another page is on top.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Returning here skips the reload and the message subscription while a permission
            // prompt is open, since that prompt also triggers appearing.
            if (CommonService.isRequestingPermission)
                return;

            // Offline mode returns before subscribing, so payment messages are not handled
            // offline.
            if (App.IsOfflineMode)
            {
                GridOfflineMode.IsVisible = true;
                HeaderBar.RightButtonType = HeaderButtonEnum.None;
                HeaderBar.RightButton1Type = HeaderButtonEnum.None;

                return;
            }

            GridOfflineMode.IsVisible = false;

            // Reloads whichever tab the model remembers and first leaves any selection mode. The
            // paid tab also gets its filter button back.
            if (ParkingBillModel.Instance.IsCurrentTabUnpaid)
            {
                SetRenewMode(false);
                getUnpaidBill();
            }
            else
            {
                SetExportMode(false);
                HeaderBar.RightButtonType = HeaderButtonEnum.FilterIcon;
                getPaidBillList(startDate, endDate, false);
            }

            SubcribeMessage();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            UnSubcribeMessage();
        }

        /// <summary>
        /// Wires row taps and the empty-view refresh commands, and routes the model's
        /// invoice-request callback to this page. Because the model is a singleton, the assignment
        /// replaces any handler set earlier.
        /// </summary>
        private void SetupControl() {
            lvParkingBillPaid.ItemTapped += LvPaidBill_ItemTapped;
            lvParkingBillUnpaid.ItemTapped += LvUnpaidBill_ItemTapped;
            // The empty views stop their own refresh indicator and hide themselves, then reuse
            // billList_Refreshing.
            StackPaidEmptyView.Command = new Command(() => {
                StackPaidEmptyView.IsRefreshing = false;
                StackPaidEmptyView.IsVisible = false;
                billList_Refreshing(null, EventArgs.Empty);
            });
            StackUnpaidEmptyView.Command = new Command(() => {
                StackUnpaidEmptyView.IsRefreshing = false;
                StackUnpaidEmptyView.IsVisible = false;
                billList_Refreshing(null, EventArgs.Empty);
            });

            ParkingBillModel.Instance.OnRequestInvoiceClicked = new Action<pBill>((obj) =>
            {
                ReqInvoice(obj);
            });
        }
        /// <summary>
        /// Loads the next page only when the count is a multiple of 50 and the appearing row is the
        /// last one. For example, with 50 rows, the row whose indx matches the last row's indx
        /// triggers a fetch. With 73 rows no fetch happens, because a short page means nothing is
        /// left.
        /// </summary>
        private   void PaidLvOnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (lvParkingBillPaid.IsEnabled && ParkingBillModel.Instance.billPaidObjects.Count % 50 == 0)
            {
                var thresholdItem = e.Item as pBill;
                var lastItem = ParkingBillModel.Instance.billPaidObjects[ParkingBillModel.Instance.billPaidObjects.Count - 1];
                if (thresholdItem.indx == lastItem.indx)
                {   //load subsequence data
                    // Disabling the list blocks repeat triggers while the fetch runs;
                    // getPaidBillList re-enables it when the load finishes.
                    lvParkingBillPaid.IsEnabled = false;
                    getPaidBillList(startDate, endDate, true);
                }
            }
        }
        /// <summary>
        /// Fetches unpaid bills on a background task, then updates the renew button and the empty
        /// view on the main thread.
        /// </summary>
        private void getUnpaidBill()
        {
            Task.Run(async () =>
             {
                 GridMain.IsLoading = true;
                 bool isSuccess = await ParkingBillModel.Instance.getUnpaidBill();
                 GridMain.IsLoading = false;

                 Device.BeginInvokeOnMainThread(() =>
                 {
					// The renew button shows only if at least one unpaid bill has a season-pass
					// renewal or company-group info that is not waiting for offline payment
					// verification.
					var isHide = ParkingBillModel.Instance.billUnpaidObjects.Any(x => (x.seasonPassRenew != null && !x.IsPendingOfflinePaymentVerification) || (x.companyGroupInfo != null && !x.companyGroupInfo.IsPendingOfflinePaymentVerification));
					RenewBtn.IsVisible = isHide;
                    StackUnpaidEmptyView.IsVisible = ParkingBillModel.Instance.billUnpaidObjects.Count == 0;
                });
             });
        }
        /// <summary>
        /// With isLoadSubsequenceDats false the model fetches the first page, and with true it
        /// fetches the next page. The result is applied on the main thread.
        /// </summary>
        private void getPaidBillList(String startDate, String endDate, bool isLoadSubsequenceDats)
        {
            Task.Run(async () =>
            {
                GridMain.IsLoading = true;
                var isSuccess = await ParkingBillModel.Instance.getPaidBill(startDate, endDate, isLoadSubsequenceDats);
                GridMain.IsLoading = false;

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (isSuccess) {
                        // Only the first successful non-empty load sets earliestDate; later pages
                        // and refreshes leave it as it is.
                        if (String.IsNullOrEmpty(earliestDate) && ParkingBillModel.Instance.billPaidObjects.Count > 0)
                        {
                            earliestDate = ParkingBillModel.Instance.billPaidObjects.Last().paymentDate;
                        }
                        if (ParkingBillModel.Instance.billPaidObjects.Count != 0)
                        {
                            // The info legend button appears once any paid bill has e-invoice
                            // enabled. Nothing in this method hides it again.
                            if (ParkingBillModel.Instance.billPaidObjects.Any(item => item.isEInvoiceEnabled))
                            {
                                HeaderBar.RightButton1Type = HeaderButtonEnum.InfoIcon;
                            }
                        }
                    }

                    // The empty view follows the bill count even when the fetch failed.
                    StackPaidEmptyView.IsVisible = ParkingBillModel.Instance.billPaidObjects.Count == 0;

                    // After a next-page load the list is re-enabled even if the fetch failed.
                    // Without this no further pages could load. Newly added bills can be
                    // unchecked, so the select-all box is recalculated.
                    if (isLoadSubsequenceDats)
                    {
                        var isAllSelected = ParkingBillModel.Instance.billPaidObjects.FirstOrDefault(x => x.isChecked == false) == null;
                        if (isExportMode) cbSelectAll.IsChecked = isAllSelected;
                        lvParkingBillPaid.IsEnabled = true;
                    }
                });
            });
        }
        /// <summary>
        /// Switches the paid tab between selection for export and normal browsing, including the
        /// model's per-bill export state and the header buttons.
        /// </summary>
        private void SetExportMode(bool isExport)
        {
            isExportMode = isExport;

            if (isExport)
            {
                //Export Mode
                selectAllLayout.IsVisible = true;

                ParkingBillModel.Instance.ToggleExportMode(true);

                HeaderBar.LeftButtonType = HeaderButtonEnum.CloseIcon;
                HeaderBar.RightButtonType = HeaderButtonEnum.TickIcon;

                ExportBtn.IsVisible = false;
                // Pull-to-refresh stays off while bills are being selected.
                lvParkingBillPaid.IsPullToRefreshEnabled = false;

                // The info button is hidden in export mode because the right header slot becomes
                // the confirm tick.
                HeaderBar.RightButton1Type = HeaderButtonEnum.None;
            }
            else
            {
                //Normal Mode
                ParkingBillModel.Instance.ToggleExportMode(false);

                HeaderBar.LeftButtonType = HeaderButtonEnum.BackIcon;
                // The filter button returns only on the paid tab.
                HeaderBar.RightButtonType = ParkingBillModel.Instance.IsCurrentTabUnpaid ? HeaderButtonEnum.None : HeaderButtonEnum.FilterIcon;


                selectAllLayout.IsVisible = false;
                ExportBtn.IsVisible = true;
                lvParkingBillPaid.IsPullToRefreshEnabled = true;
                // Resets select-all so the checkbox does not carry over into the next export
                // session.
                cbSelectAll.IsChecked = false;

                if (ParkingBillModel.Instance.billPaidObjects.Count != 0)
                {
                    if (ParkingBillModel.Instance.billPaidObjects.Any(item => item.isEInvoiceEnabled))
                    {
                        HeaderBar.RightButton1Type = ParkingBillModel.Instance.IsCurrentTabUnpaid ? HeaderButtonEnum.None : HeaderButtonEnum.InfoIcon;
                    }
                }
            }
        }
        /// <summary>
        /// Switches the unpaid tab between renewal selection and normal browsing. Both branches
        /// clear the secondary right button.
        /// </summary>
        private void SetRenewMode(bool isRenew)
        {
            isRenewMode = isRenew;

            if (isRenew)
            {
                ParkingBillModel.Instance.ToggleRenewMode(true);
                HeaderBar.LeftButtonType = HeaderButtonEnum.CloseIcon;
                HeaderBar.RightButtonType = HeaderButtonEnum.TickIcon;

                RenewBtn.IsVisible = false;
                lvParkingBillUnpaid.IsPullToRefreshEnabled = false;
                HeaderBar.RightButton1Type = HeaderButtonEnum.None;

            }
            else
            {
                ParkingBillModel.Instance.ToggleRenewMode(false);
                HeaderBar.LeftButtonType = HeaderButtonEnum.BackIcon;
                HeaderBar.RightButtonType = HeaderButtonEnum.None;

                RenewBtn.IsVisible = true;
                lvParkingBillUnpaid.IsPullToRefreshEnabled = true;
                HeaderBar.RightButton1Type = HeaderButtonEnum.None;
            }
        }
        /// <summary>
        /// In export mode a tap toggles the bill only if it allows invoice or receipt export.
        /// Otherwise the tap opens the detail page as a paid bill, and the page is not pushed if
        /// one is already on the stack.
        /// </summary>
        private void LvPaidBill_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (pBill)e.Item;
            if (isExportMode)
            {
                if (item.isAllowExportInvoiceReceipt)
                {
                    item.isChecked = !item.isChecked;
                    // Select-all is ticked only when no bill in the whole paid list is unchecked.
                    // For example, with three bills and two checked, checking the third ticks the
                    // box.
                    var isAllSelected = ParkingBillModel.Instance.billPaidObjects.FirstOrDefault(x => x.isChecked == false) == null;
                    cbSelectAll.IsChecked = isAllSelected;
                }
            }
            else
            {
                bool isPageExist = Navigation.NavigationStack.Any(x => x is ParkingBillDetail);
                if (!isPageExist)
                {
                    Navigation.PushAsync(new ParkingBillDetail(true, item));
                }
            }

            // Clearing the selection removes the highlight so the same row can be tapped again.
            lvParkingBillPaid.SelectedItem = null;
        }
        /// <summary>
        /// In renew mode, enabled bills toggle and become or stop being the model's renewable pass.
        /// Taps on disabled bills only explain why they can't be combined with the first enabled
        /// bill.
        /// </summary>
        private void LvUnpaidBill_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (pBill)e.Item;
            if (isRenewMode)
            {
                if (item.isEnable)
                {
                    item.isChecked = !item.isChecked;
                    if (item.isChecked)
                    {
                        ParkingBillModel.Instance.UpdateRenewablePass(item);
                    }
                    else
                    {
                        ParkingBillModel.Instance.UpdateRenewablePass(null);
                    }
                }
                else if (item.IsPublicIndividualRenewalBill)
                {
                    // Inside this branch the tapped bill is a public individual renewal bill. The
                    // comparison below therefore asks whether the first enabled bill is one too.
                    var firstEnableItem = ParkingBillModel.Instance.billUnpaidObjects.FirstOrDefault(x => x.isEnable == true);

                    if (item.IsPendingOfflinePaymentVerification)
                    {
                        //hide and do nothing for record in status pending verification
                        Console.WriteLine("do nothing");
                    }
                    else if (item.IsPublicIndividualRenewalBill == firstEnableItem.IsPublicIndividualRenewalBill)
                    {
                        // Both bills are public individual renewals, so a different company or
                        // parking rate gives the building-setting message.
                        if (item.companyId != firstEnableItem.companyId || item.parkingRateId != firstEnableItem.parkingRateId)
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("different_building_setting"), TTAlertType.Alert);
                        }
                    }
                    else
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("different_company"), TTAlertType.Alert);
                    }
                }
                else if(item.userGroup != null)
                {
					// Group-user bills must share the first enabled bill's parking rate and
					// company; otherwise the different-company message shows.
					var firstEnableItem = ParkingBillModel.Instance.billUnpaidObjects.FirstOrDefault(x => x.isEnable == true);

					if (item.IsPendingOfflinePaymentVerification)
					{
						//hide and do nothing for record in status pending verification
						Console.WriteLine("do nothing");
					}
					else if (item.parkingRateId != firstEnableItem.parkingRateId || item.companyId != firstEnableItem.companyId)
					{
						TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("different_company"), TTAlertType.Alert);
					}
				}
                else if(item.companyGroupInfo != null)
                {
					Console.WriteLine("do nothing");
				}
            }
            else if(item.companyGroupInfo != null) 
			{
				bool isPageNotExist = Navigation.NavigationStack.Any(x => x.GetType() == typeof(ParkingBillGroupDetailPage)) == false;

				if (isPageNotExist) Navigation.PushAsync(new ParkingBillGroupDetailPage(item));
			}
            else
            {
                bool isPageNotExist = Navigation.NavigationStack.Any(x => x.GetType() == typeof(ParkingBillDetail)) == false;

                if (isPageNotExist) Navigation.PushAsync(new ParkingBillDetail(false, item));
            }

            lvParkingBillUnpaid.SelectedItem = null;
        }

        /// <summary>
        /// The back button first leaves export mode, then renew mode, and pops the page only when
        /// neither mode is active.
        /// </summary>
        async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            if (isExportMode)
            {
                SetExportMode(false);

            }
            else if (isRenewMode)
            {
                SetRenewMode(false);
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// The right button confirms the export, confirms the renewal or opens the filter,
        /// depending on the mode.
        /// </summary>
        void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            if (isExportMode)
            {
                if (isExportMode)
                {
                    var itemSelectedToExport = ParkingBillModel.Instance.billPaidObjects.Where(x => x.isChecked == true).ToList();
                    // With nothing checked, the page stays in export mode and nothing is shown.
                    if(itemSelectedToExport != null && itemSelectedToExport.Count != 0)
                    {
                        SetExportMode(false);
                        ShowInvoiceOrReceipt(itemSelectedToExport);
                    }
                }
            }
            else if(isRenewMode)
            {
                var itemSelectedToPay = ParkingBillModel.Instance.billUnpaidObjects.Where(x => x.isChecked == true).ToList();
                // The popup receives the checked bills and calls PayRenewalFee later. Renew mode
                // is left straight away, before the popup returns.
                var popup = new RenewalInvoiceOrPaymentPopup(itemSelectedToPay, PayRenewalFee);
                PopupNavigation.PushAsync(popup, true);
                SetRenewMode(false);
            }
            else
            {
                showFilterPopup();
            }
        }

        /// <summary>
        /// An empty selection does nothing. Only a single company-group bill is renewed with the
        /// e-invoice prompt as its follow-up; any other selection is renewed without one.
        /// </summary>
        void PayRenewalFee(List<pBill> itemSelectedToPay)
        {
            if (itemSelectedToPay.Count > 0)
            {
				if (itemSelectedToPay.Count == 1 && itemSelectedToPay.First().companyGroupInfo != null)
				{
					ParkingBillModel.Instance.BillRenewal.RenewSelectedBill(itemSelectedToPay, PromptEInvoice);
				}
				else
				{
					ParkingBillModel.Instance.BillRenewal.RenewSelectedBill(itemSelectedToPay, null);
				}
			}
        }

        /// <summary>
        /// The setting decides the outcome. A value of 0 stops here, 1 goes through consent, and
        /// null shows an error on the main thread. Any other value does nothing.
        /// </summary>
        async void PromptEInvoice(int invoiceId)
        {
            var res = await SeasonPassModel.Instance.GetSPEInvoiceRequestSetting(invoiceId);
            
            if (res != null && res.isEInvoiceEnable == 0) {
                return;
            }
            if(res != null && res.isEInvoiceEnable == 1)
            {
                // Without a recorded consent date, the user must agree before the e-invoice form
                // opens.
                if (res.eInvoiceConsentDate == null)
                {
                    var title = ResourceLoader.Instance.GetString("e_invoice_consent_aicb");
                    var content = ResourceLoader.Instance.GetString("e_invoice_consent_desc1");
                    var message = $"{title}\n\n{content}";
                    
                    var dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("e_invoice_consent"), message,
                                                       false, true, TTAlertType.Alert);
                    dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("agree"), TTAlertButtonType.Default, async () => {
                        dialog.Dismiss();
                        // The e-invoice page opens only after the consent date has been saved; if
                        // saving fails, nothing further happens.
                        var isSuccess = await UserProfileModel.Instance.UpdateEInvoiceConsentDate();
                        if (isSuccess)
                        {
                            if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(EInvoiceInfoPage)))
                            {
                                Navigation.PushAsync(new EInvoiceInfoPage(invoiceId, null, true));
                            }
                        }
                    }));
                    // Disagreeing only explains that consent is required, and no invoice page
                    // opens.
                    dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("disagree"), TTAlertButtonType.Gray, async () => {
                        dialog.Dismiss();

                        var title1 = ResourceLoader.Instance.GetString("consent_required_for_e_invoice_issuance");
                        var content1 = ResourceLoader.Instance.GetString("msg_disagree_e_invoice_consent1");
                        var content2 = ResourceLoader.Instance.GetString("msg_disagree_e_invoice_consent2");
                        var message1 = $"{content1}\n\n{content2}";
                        TTAlertBox_Dialog.ShowMsgDialog(title1, message1, TTAlertType.Alert);
                    }));
                    dialog.Show(false);
                }
                else
                {
                    // Consent already exists, so the e-invoice form opens directly unless it is
                    // already on the stack.
                    if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(EInvoiceInfoPage)))
                    {
                        Navigation.PushAsync(new EInvoiceInfoPage(invoiceId, null, true));
                    }
                }
            }
            else if(res == null)
            {
                //unable to obtain data
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_failed_obtaindata"), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// Builds a legend of five e-invoice statuses, each with its icon, in the order request,
        /// requested, validated, invalid and cancelled, and shows them in one information popup.
        /// </summary>
        void HeaderBar_OnRightBtn1Tapped(object sender, EventArgs e)
        {
            var request = CreateInfoContent(ResourceLoader.Instance.GetString("request"), ImageExt.Icon_RequestInv);
            var requested = CreateInfoContent(ResourceLoader.Instance.GetString("requested"), ImageExt.Icon_SubmittedInv);
            var validated = CreateInfoContent(ResourceLoader.Instance.GetString("validated"), ImageExt.Icon_DownloadInv);
            var invalid = CreateInfoContent(ResourceLoader.Instance.GetString("invalid"), ImageExt.Icon_InvalidInv);
            var cancelled = CreateInfoContent(ResourceLoader.Instance.GetString("cancelled"), ImageExt.Icon_CancelledInv);

            var content = new List<ContentView>();
            content.Add(request);
            content.Add(requested);
            content.Add(validated);
            content.Add(invalid);
            content.Add(cancelled);

            var popup = new CustomViewPopup(ResourceLoader.Instance.GetString("information"), content, true);
            popup.Show();
        }
    }
}
