/*
 * Renews and pays unpaid season pass bills, and downloads their proforma invoice. A renewal asks
 * the server for an invoice of the chosen bills (one company group bill alone, or individual pass
 * bills together) and then pays it online in the payment gateway's page, or offline by sending a
 * proof of payment for the parking office to verify. The site's payment option decides whether the
 * user may choose. When a payment is done the bill pages hear APP_BILL_ONLINE_PAYMENT_COMPLETE or
 * APP_BILL_OFFLINE_PAYMENT_COMPLETE, and an online payment hands its invoice id to promptEInvoice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.Pages;
using EvmeZa.SystemService;
using EvmeZa.UI.Popup;
using Xamarin.Forms;

namespace EvmeZa.Model
{
    /// <summary>
    /// RenewSelectedBill reads the payment settings on the main thread and either calls Renew
    /// directly or opens PaymentTypePage, whose choice calls Renew. Renew posts the renewal on a
    /// pool thread, parses the invoice, and pushes the gateway or proof popup. Their callbacks go
    /// to OnOnlinePaymentDone or OnOfflinePaymentDone, which close every popup before reporting the
    /// result through ParkingBillModel. ExportProformaInvoice is a separate path: it downloads a
    /// PDF and opens it. The isWorking field is the only state shared between calls.
    /// </summary>
    public class BillRenewalModel
    {
        /// <summary>
        /// Stops a second Renew while one renewal request is in flight. It is cleared in Renew's
        /// finally, which runs once the popup push has been queued, so it does not cover the time
        /// the user spends in the gateway or proof popup.
        /// </summary>
        bool isWorking;

        public void RenewSelectedBill(List<pBill> bills, Action<int> promptEInvoice)
        {
            if (bills == null || bills.Count == 0)
                return;

            // The first bill alone supplies the payment settings for all chosen bills. For a group
            // bill they come from its operator company instead of the bill.
            pBill bill = bills[0];
            int? paymentOption;
            bool isAllowOnlinePayment;
            if (bill.companyGroupInfo != null)
            {
                var company = bill.companyGroupInfo.parkingOperatorCompany;
                paymentOption = company?.seasonPassPaymentOption;
                // When company is null, the lifted comparison null != 0 is true, so online payment
                // counts as allowed.
                isAllowOnlinePayment = company?.isAllowOnlinePayment != 0;
            }
            else
            {
                paymentOption = bill.seasonPassPaymentOption;
                isAllowOnlinePayment = bill.isAllowOnlinePayment;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Only OnlineOnly skips the chooser. Any other option, including null, lets the
                // user pick online or offline.
                if (paymentOption == (int)SPPaymentOption.OnlineOnly)
                {
                    if (isAllowOnlinePayment)
                        Renew(bills, true, promptEInvoice);
                    else
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("payment"), ResourceLoader.Instance.GetString("msg_payment_gateway_setting"), TTAlertType.Alert);
                }
                else if (!PopupNavigation.Instance.PopupStack.Any(x => x is PaymentTypePage))
                {
                    // The PopupStack check keeps repeated taps from stacking a second chooser; the
                    // chooser passes the user's choice into Renew.
                    await PopupNavigation.Instance.PushAsync(new PaymentTypePage((isOnline) => Renew(bills, isOnline, promptEInvoice), isAllowOnlinePayment), true);
                }
            });
        }

        /// <summary>
        /// Downloads the proforma invoice of unpaid bills, a company group's own when the one bill
        /// is a group bill, and opens it.
        /// </summary>
        public void ExportProformaInvoice(List<pBill> bills)
        {
            if (bills == null || bills.Count == 0)
                return;

            // On Android without storage permission, the method asks for it and calls itself again
            // once it is granted. A refusal ends the export silently, and other platforms go
            // straight on.
            if (CommonService.GetAppPermission(AppPermission.Storage) != sPermissionStatus.Granted && CommonService.IsAndroid)
            {
                CommonService.RequestAppPermission(AppPermission.Storage, (isAllowed) =>
                {
                    if (isAllowed)
                        ExportProformaInvoice(bills);
                });
                return;
            }

            Task.Run(async () =>
            {
                string url, json, filename;
                // The group invoice is used only when exactly one bill is chosen and it is a group
                // bill; several bills always use their own ids. For example, ids 12 and 15 give a
                // file name ending in _12_15.pdf.
                var group = bills.Count == 1 ? bills[0].companyGroupInfo : null;
                if (group != null)
                {
                    url = TTHttpURL.urlExportProformaGroupInvoice;
                    json = JsonConvert.SerializeObject(new ParseExportProformaGroupInvoiceJSONObject { cultureCode = SettingInfo.Language, userGroupId = group.userGroupId });
                    filename = "FENLALOR_ProformaInvoice_G" + group.userGroupId + ".pdf";
                }
                else
                {
                    var ids = bills.Select(x => x.id).ToList();
                    url = TTHttpURL.urlExportProformaInvoice;
                    json = JsonConvert.SerializeObject(new ParseExportProformaInvoiceJSONObject { cultureCode = SettingInfo.Language, seasonPassIds = ids });
                    filename = "FENLALOR_ProformaInvoice_" + string.Join("_", ids) + ".pdf";
                }

                byte[] document = await TTHttp.Instance.POSTDOWNLOAD(url, true, json).ConfigureAwait(false);
                // A null or empty download shows no results and writes no file.
                if (document == null || document.Length == 0)
                {
                    ShowMessage("alert", "no_results_found");
                    return;
                }

                // WriteAllBytes overwrites an earlier download with the same name. Opening the
                // attachment is moved back to the main thread.
                File.WriteAllBytes(Path.Combine(CommonService.systemInfo.GetDownloadPath("", false), filename), document);
                var contentPath = CommonService.systemInfo.GetFileLocation(filename, Constants.PDF, false, "");
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CommonService.systemInfo.openAttachment(filename, Constants.PDF, contentPath);
                });
            });
        }

        /// <summary>
        /// Asks the server for the renewal invoice, then opens the gateway or the proof upload.
        /// </summary>
        void Renew(List<pBill> bills, bool isOnline, Action<int> promptEInvoice)
        {
            // A second call returns at once while a request is running, and the user's choice is
            // dropped.
            if (isWorking)
                return;
            isWorking = true;

            Task.Run(async () =>
            {
                try
                {
                    pBill bill = bills[0];
                    HttpResponseObj response;
                    int companyId;
                    // The group path sends the whole group info, and the individual path sends
                    // every chosen bill id. companyId is kept for the offline proof upload.
                    if (bill.companyGroupInfo != null)
                    {
                        var request = new GroupBillRenewalRequestObj { seasonPassGroup = bill.companyGroupInfo };
                        response = await TTHttp.Instance.POST(TTHttpURL.urlRenewSeasonPassGroup, true, JsonConvert.SerializeObject(request)).ConfigureAwait(false);
                        companyId = bill.companyGroupInfo.parkingOperatorCompany?.companyId ?? 0;
                    }
                    else
                    {
                        var request = new RenewalRequestObj { seasonPassIds = bills.Select(x => x.id).ToList() };
                        response = await TTHttp.Instance.POST(TTHttpURL.urlRenewSeasonPass, true, JsonConvert.SerializeObject(request)).ConfigureAwait(false);
                        companyId = bill.companyId;
                    }

                    // Only code 0 with data is parsed; JsonData.ToString() gives the JSON text of
                    // the data object. Any other code, such as 5 with IsSuccess true, or a missing
                    // invoiceId shows the update error.
                    PaymentDataReturnObj payment = response.Code == 0 && response.JsonData != null
                        ? JsonConvert.DeserializeObject<PaymentDataReturnObj>(response.JsonData.ToString())
                        : null;
                    if (payment?.invoiceId == null)
                    {
                        ShowMessage("error", "msg_err_update");
                        return;
                    }

                    int invoiceId = payment.invoiceId.Value;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (isOnline)
                        {
                            // The gateway page gets the payment url, the content prefixed with
                            // encryptedData=, and the invoice id; its result comes back through
                            // the callback.
                            var gateway = new PaymentWebView(payment.url, "encryptedData=" + payment.content, invoiceId,
                                (isPaid) => OnOnlinePaymentDone(isPaid, invoiceId, promptEInvoice));
                            await PopupNavigation.Instance.PushAsync(gateway);
                        }
                        else
                        {
                            var upload = new OfflinePaymentAttchmentPopup((isConfirmed, attachmentPath) =>
                                OnOfflinePaymentDone(isConfirmed, invoiceId, companyId, attachmentPath), invoiceId);
                            await PopupNavigation.Instance.PushAsync(upload);
                        }
                    });
                }
                catch (Exception e)
                {
                    // Any failure in the request or in parsing shows the same update error. The
                    // finally clears isWorking on every path, including the early return above.
                    Console.WriteLine("BillRenewalModel Renew failed: " + e.Message);
                    ShowMessage("error", "msg_err_update");
                }
                finally
                {
                    isWorking = false;
                }
            });
        }

        void OnOnlinePaymentDone(bool isPaid, int invoiceId, Action<int> promptEInvoice)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Every popup, gateway and chooser alike, is closed before the outcome is shown.
                await PopupNavigation.Instance.PopAllAsync(false);
                if (!isPaid)
                {
                    ShowMessage("payment", "payment_fail_msg");
                    return;
                }

                // A payment counts as complete only when the status update succeeds. Only then do
                // the bill pages get the message and promptEInvoice get the invoice id.
                if (await ParkingBillModel.Instance.UpdateRenewPassStatus(invoiceId))
                {
                    MessagingCenter.Send(this, Constants.APP_BILL_ONLINE_PAYMENT_COMPLETE);
                    promptEInvoice?.Invoke(invoiceId);
                }
                else
                {
                    ShowMessage("error", "msg_err_update");
                }
            });
        }

        /// <summary>
        /// The proof popup calls back with its confirm (a file) or skip (none); its close button
        /// ends the payment without a call.
        /// </summary>
        void OnOfflinePaymentDone(bool isConfirmed, int invoiceId, int companyId, string attachmentPath)
        {
            // When isConfirmed is false, nothing is sent and the popups stay open. On a confirm,
            // attachmentPath is passed on as it comes.
            if (!isConfirmed)
                return;

            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PopAllAsync(false);
                bool isSent = await ParkingBillModel.Instance.UpdateOfflineRenewPassStatus(invoiceId, SettingInfo.User_ID, companyId, attachmentPath);
                if (isSent)
                {
                    MessagingCenter.Send(this, Constants.APP_BILL_OFFLINE_PAYMENT_COMPLETE);
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("offline_payment"),
                        ResourceLoader.Instance.GetString("msg_offline_payment1") + "\n\n" + ResourceLoader.Instance.GetString("msg_offline_payment2"), TTAlertType.Alert);
                }
                else
                {
                    ShowMessage("error", "msg_err_update");
                }
            });
        }

        /// <summary>
        /// The keys are resource names resolved at display time. The dialog is marshalled to the
        /// main thread, so pool-thread code can call this.
        /// </summary>
        static void ShowMessage(string titleKey, string messageKey)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString(titleKey), ResourceLoader.Instance.GetString(messageKey), TTAlertType.Alert);
            });
        }
    }
}
