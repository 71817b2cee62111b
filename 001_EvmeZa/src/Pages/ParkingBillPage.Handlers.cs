/*
 * Handles user actions on the parking bill page: switching between the unpaid and paid tabs,
 * pull-to-refresh, reconnecting, the date filter, export and renew modes, bill checkboxes and
 * e-invoice requests. The page fields startDate, endDate and earliestDate are shared by these
 * handlers and feed getPaidBillList. Tab switches and refresh clear these fields, and
 * showFilterPopup fills in defaults when they are empty. ReqInvoice picks one action from a bill's
 * e-invoice flags: it opens the detail page, downloads and opens the PDF through OpenEInvoiceDoc,
 * or shows a consent dialog before opening EInvoiceInfoPage. Each page push first checks the
 * navigation stack for a page of that type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using EvmeZa.UI;
using EvmeZa.UI.Popup;
using EvmeZa.UI.Popup.Bills;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    public partial class ParkingBillPage : ContentPage
    {
        /// <summary>
        /// Builds one info row: a 20x20 icon and a 15pt label, inset 15 on the left and right. The
        /// row is wrapped in a ContentView so callers get a single view.
        /// </summary>
        ContentView CreateInfoContent(string textDisplay, ImageSource source)
        {
             ContentView contentView = new ContentView();
            StackLayout stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(15, 0, 15, 0),
                Spacing = 3
            };

            stackLayout.Children.Add(new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 20,
                WidthRequest = 20,
                Margin = 5,
                Source = source
            });
            stackLayout.Children.Add(new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = 15,
                TextColor = ColorExt.normalTextColor,
                Text = textDisplay
            });
            contentView.Content = stackLayout;
            return contentView;
        }

        /// <summary>
        /// Checks the bill's e-invoice flags in a fixed order and the first match wins. For
        /// example, a bill that is already requested goes to the detail page even if it is also
        /// validated. Being async void, callers cannot await it.
        /// </summary>
        async void ReqInvoice(pBill rec)
        {
            // No action for a bill with e-invoicing off, an invalid or cancelled request, or
            // status 6, 7 or 8.
            if (!rec.isEInvoiceEnabled
                || rec.isEInvoiceRequestInvalid
                || rec.isEInvoiceRequestCancelled
                || rec.eInvoiceSetting.eInvoiceStatus == 6
                || rec.eInvoiceSetting.eInvoiceStatus == 7
                || rec.eInvoiceSetting.eInvoiceStatus == 8
            )
            {
                return;
            }

            if (rec.isEInvoiceRequested)
            {
                // Skips the push if a ParkingBillDetail is anywhere in the stack, so repeated taps
                // do not stack duplicate pages.
                if (!Navigation.NavigationStack.Any(x => x is ParkingBillDetail))
                {
                    await Navigation.PushAsync(new ParkingBillDetail(true, rec));
                }
            }
            else if (rec.isValidatedEInvoiceRequest)
            {
                // Only Android asks for storage permission before the PDF is written. Other
                // platforms open the document whatever the permission status.
                var permissionStatus = CommonService.GetAppPermission(AppPermission.Storage);
                if (permissionStatus != sPermissionStatus.Allowed && CommonService.IsAndroid)
                {
                    // The permission callback result is sent back to the main thread before the
                    // document is opened. If permission is refused, nothing happens.
                    CommonService.RequestAppPermission(AppPermission.Storage, (isAllowed) =>
                    {
                        if (isAllowed)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                OpenEInvoiceDoc(rec);
                            });
                        }
                    });
                }
                else
                {
                    OpenEInvoiceDoc(rec);
                }
            }
            else if (rec.eInvoiceSetting.eInvoiceStatus == 1 && rec.isWithinMaxDayRequestEInvoice)
            {
                // A new request is offered only for status 1 while the bill is within the allowed
                // request window. A null consent date means the user must first agree to the
                // consent text.
                if (rec.eInvoiceSetting.eInvoiceConsentDate == null)
                {
                    var firstTextString = ResourceLoader.Instance.GetString("e_invoice_consent_fenlalor");
                    var secondTextString = ResourceLoader.Instance.GetString("e_invoice_consent_desc1");
                    // The dialog body is two resource strings separated by a blank line.
                    var displayMessageString = firstTextString + "\n\n" + secondTextString;

                    var dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("e_invoice_consent"), displayMessageString);
                    // Agree closes the dialog and records the consent date. EInvoiceInfoPage opens
                    // only if that update reports success, and the duplicate-page check still
                    // applies.
                    dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("agree"), TTAlertButtonType.Default, async () =>
                    {
                        dialog.Dismiss();
                        if (await UserProfileModel.Instance.UpdateEInvoiceConsentDate())
                        {
                            if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(EInvoiceInfoPage)))
                            {
                                await Navigation.PushAsync(new EInvoiceInfoPage(rec.id, true));
                            }
                        }
                    }));
                    // Disagree only closes the dialog and explains that consent is required. No
                    // request page is opened.
                    dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("disagree"), TTAlertButtonType.Gray, async () =>
                    {
                        dialog.Dismiss();
                        var topText = ResourceLoader.Instance.GetString("consent_required_for_e_invoice_issuance");
                        var firstText = ResourceLoader.Instance.GetString("msg_disagree_e_invoice_consent1");
                        var secondText = ResourceLoader.Instance.GetString("msg_disagree_e_invoice_consent2");
                        var displayMessage = firstText + "\n\n" + secondText;
                        TTAlertBox_Dialog.ShowMsgDialog(topText, displayMessage);
                    }));
                    dialog.Show(false);
                }
                else
                {
                    // Consent is already on record, so the request page opens directly.
                    if (!Navigation.NavigationStack.Any(x => x.GetType() == typeof(EInvoiceInfoPage)))
                    {
                        await Navigation.PushAsync(new EInvoiceInfoPage(rec.id, true));
                    }
                }
            }
        }

        /// <summary>
        /// Shows the loading overlay, fetches the document bytes by the bill's documentId, saves
        /// them as a PDF in the download folder and hands the file to the platform viewer. The
        /// overlay is cleared on both the success path and the null path.
        /// </summary>
        private async void OpenEInvoiceDoc(pBill rec)
        {
            GridMain.IsLoading = true;
            var doc = await EInvoiceInfoModel.Instance.GetEInvoiceDocument(rec.eInvoiceSetting.documentId);
            if (doc != null)
            {
                // The file name depends only on documentId, so fetching the same document again
                // overwrites the earlier file. For example, id 123 always gives a name ending
                // "_eInvoice_123.pdf".
                var filename = "FENLALOR_eInvoice_" + rec.eInvoiceSetting.documentId + ".pdf";
                var dir = CommonService.systemInfo.GetDownloadPath("", false);
                var path = Path.Combine(dir, filename);
                File.WriteAllBytes(path, doc);
                // The viewer gets a location looked up from the file name and PDF type, not the
                // path that was just written.
                var contentPath = CommonService.systemInfo.GetFileLocation(filename, Constants.PDF, false);
                GridMain.IsLoading = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CommonService.systemInfo.openAttachment(filename, Constants.PDF, contentPath);
                });
            }
            else
            {
                GridMain.IsLoading = false;
            }
        }

        /// <summary>
        /// Opens the invoice/receipt popup for the given bills without animation. The push is not
        /// awaited.
        /// </summary>
        void ShowInvoiceOrReceipt(List<pBill> selectedData)
        {
            var popup = new InvoiceReceiptPopup(selectedData);
            PopupNavigation.Instance.PushAsync(popup, false);
        }

        /// <summary>
        /// If either date is empty, both are reset before the filter opens. Start becomes
        /// earliestDate when known, otherwise seven days ago; end becomes now.
        /// </summary>
        void showFilterPopup()
        {
            DateTime minimumDate = DateTime.Now.AddDays(-7);
            if (string.IsNullOrEmpty(startDate) || string.IsNullOrEmpty(endDate))
            {
                if (!string.IsNullOrEmpty(earliestDate))
                {
                    // Convert.ToDateTime parses earliestDate with the current culture and throws
                    // on text it cannot parse.
                    minimumDate = Convert.ToDateTime(earliestDate);
                }
                // Only year, month and day are kept, so a filter opened at 14:30 starts at 00:00
                // on the start day.
                startDate = TTDateTime.ConvertToAPIStr(new DateTime(minimumDate.Year, minimumDate.Month, minimumDate.Day));
                endDate = TTDateTime.ConvertToAPIStr(DateTime.Now);
            }

            // The chosen range comes back through FilterPopupAction.
            var popup = new BillFilterPopup(startDate, endDate, FilterPopupAction);
            PopupNavigation.Instance.PushAsync(popup, false);
        }

        /// <summary>
        /// Stores the chosen range so the filter shows it as the default next time, then reloads
        /// the paid list with it.
        /// </summary>
        void FilterPopupAction(string startingDate, string endingDate)
        {
            startDate = startingDate;
            endDate = endingDate;
            getPaidBillList(startDate, endDate, false);
        }

        /// <summary>
        /// Clearing all three dates makes the paid list load with an empty range and lets
        /// showFilterPopup rebuild defaults later.
        /// </summary>
        void billList_Refreshing(object sender, System.EventArgs e)
        {
            earliestDate = "";
            startDate = "";
            endDate = "";
            if (ParkingBillModel.Instance.IsCurrentTabUnpaid)
            {
                // The refresh spinner is stopped immediately, not after the reload finishes.
                lvParkingBillUnpaid.IsRefreshing = false;
                getUnpaidBill();
            }
            else
            {
                lvParkingBillPaid.IsRefreshing = false;
                getPaidBillList(startDate, endDate, false);
            }
        }

        void ExportBtn_Clicked(object sender, System.EventArgs e)
        {
            SetExportMode(true);
        }

        /// <summary>
        /// Does nothing if the unpaid tab is already current. Otherwise it clears the dates, loads
        /// unpaid bills, leaves export mode and removes both right header buttons; the filter icon
        /// appears only on the paid tab.
        /// </summary>
        void UnpaidTapCommand(object sender, System.EventArgs e)
        {
            if (!ParkingBillModel.Instance.IsCurrentTabUnpaid)
            {
                ParkingBillModel.Instance.IsCurrentTabUnpaid = true;
                startDate = "";
                endDate = "";
                getUnpaidBill();
                if (isExportMode)
                {
                    SetExportMode(false);
                }
                HeaderBar.RightButtonType = HeaderButtonEnum.None;
                HeaderBar.RightButton1Type = HeaderButtonEnum.None;
            }
        }

        /// <summary>
        /// Mirrors UnpaidTapCommand: it also clears earliestDate, leaves renew mode and shows the
        /// filter icon.
        /// </summary>
        void PaidTapCommand(object sender, EventArgs e)
        {
            if (ParkingBillModel.Instance.IsCurrentTabUnpaid)
            {
                ParkingBillModel.Instance.IsCurrentTabUnpaid = false;
                startDate = "";
                endDate = "";
                earliestDate = "";
                getPaidBillList(startDate, endDate, false);
                if (isRenewMode)
                {
                    SetRenewMode(false);
                }
                HeaderBar.RightButtonType = HeaderButtonEnum.FilterIcon;
            }
        }

        /// <summary>
        /// Flips the select-all box and applies the new value to every bill through the model,
        /// keeping the box and the model in step.
        /// </summary>
        void SelectAll_Tapped(object sender, EventArgs e)
        {
            var check = cbSelectAll.IsChecked;
            cbSelectAll.IsChecked = !check;
            ParkingBillModel.Instance.CheckAllField(!check);
        }

        /// <summary>
        /// Does nothing while still offline. Once connected, it hides the offline banner, leaves
        /// export mode and reloads the current tab with the existing dates.
        /// </summary>
        void WifiBtn_Clicked(object sender, System.EventArgs e)
        {
            var connected = CommonService.CheckConnectivity();
            if (connected)
            {
                GridOfflineMode.IsVisible = false;
                SetExportMode(false);
                if (ParkingBillModel.Instance.IsCurrentTabUnpaid)
                {
                    getUnpaidBill();
                }
                else
                {
                    getPaidBillList(startDate, endDate, false);
                }
            }
        }

        void RenewBtn_Clicked(object sender, System.EventArgs e)
        {
            SetRenewMode(true);
        }

        /// <summary>
        /// The bill comes from the CommandParameter of the BoxView's first gesture recognizer, so
        /// the order of recognizers in the template matters.
        /// </summary>
        void CheckBox_Tapped(object sender, System.EventArgs e)
        {
            var bx = (BoxView)sender;
            var tgr = (TapGestureRecognizer)bx.GestureRecognizers[0];
            var item = (pBill)tgr.CommandParameter;

            // Tapping an enabled bill toggles it. A checked bill becomes the model's renewable
            // pass, and unchecking clears the pass with null.
            if (item.isEnable)
            {
                item.isChecked = !item.isChecked;
                if(item.isChecked) ParkingBillModel.Instance.UpdateRenewablePass(item);
                else ParkingBillModel.Instance.UpdateRenewablePass(null);
            }
            else if (item.IsPublicIndividualRenewalBill)
            {
                // A disabled bill is compared with the first enabled unpaid bill to explain why it
                // cannot be picked. A different renewal kind gives the "different company"
                // message; the same kind with another company or rate gives "different building
                // setting".
                var selectedItem = ParkingBillModel.Instance.billUnpaidObjects.FirstOrDefault(x => x.isEnable);
                if (item.IsPublicIndividualRenewalBill == selectedItem.IsPublicIndividualRenewalBill)
                {
                    if (item.companyId != selectedItem.companyId || item.parkingRateId != selectedItem.parkingRateId)
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("different_building_setting"));
                    }
                }
                else
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("different_company"));
                    return;
                }
            }
            else if (item.userGroup != null)
            {
                // Group bills whose rate or company differs from the enabled bill also get the
                // "different company" message. None of these branches changes the selection.
                var selectedItem = ParkingBillModel.Instance.billUnpaidObjects.FirstOrDefault(x => x.isEnable);
                if (item.parkingRateId != selectedItem.parkingRateId || item.companyId != selectedItem.companyId)
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("different_company"));
                }
            }
        }
    }
}
