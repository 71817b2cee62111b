/*
 * The parts of SeasonPassModel that talk to the user: completing a zero-fee pass (then back to the
 * root page with the "new application" message) and downloading a pass invoice as a PDF that the
 * device opens. They need the app's dialogs, the page's loading grid and the device services.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;

namespace EvmeZa.Model
{
    public partial class SeasonPassModel
    {
        /// <summary>
        /// Completes a pass that costs nothing: the payment update needs no proof. On success the app
        /// goes back to its root page and tells the user the application was made.
        /// </summary>
        public async Task<bool> UploadPaymentReceiptPopupForZeroFee(SeasonPassObj pass, INavigation navigation)
        {
            string url = TTHttpURL.urlUpdatePurchasePayment.Replace("{invoiceId}", pass.invoiceId.ToString());
            HttpResponseObj result;
            using (var formData = new MultipartFormDataContent())
            {
                formData.Add(new StringContent(pass.invoiceId.ToString()), "invoiceId");
                result = await TTHttp.Instance.PUT(url, formData).ConfigureAwait(false);
            }

            bool isSuccess = result.Code == 0;
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                if (isSuccess)
                {
                    await navigation.PopToRootAsync();
                    string message = pass.isPublicPass || string.IsNullOrEmpty(pass.companyName)
                        ? string.Format(ResourceLoader.Instance.GetString("msg_publicpass_application"), pass.buildingName)
                        : string.Format(ResourceLoader.Instance.GetString("msg_seasonpass_application"), pass.buildingName, pass.companyName);
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("new_application"), message, TTAlertType.Alert);
                }
                else
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("error"), ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                }
            });
            return isSuccess;
        }

        /// <summary>
        /// Downloads the invoice as a PDF into the download folder and opens it.
        /// </summary>
        public static void ExportSeasonPassReceipt(int invoiceId, CustomGridMain loader)
        {
            Task.Run(async () =>
            {
                loader.IsLoading = true;
                var body = new ParseExportInvoiceJSONObject
                {
                    exportType = 1,
                    invoiceList = new List<int> { invoiceId },
                    cultureCode = SettingInfo.Language
                };
                byte[] pdf = await TTHttp.Instance.POSTDOWNLOAD(TTHttpURL.urlExportSeasonPassInvoiceList, true, JsonConvert.SerializeObject(body)).ConfigureAwait(false);
                loader.IsLoading = false;
                if (pdf == null)
                {
                    Device.BeginInvokeOnMainThread(() => TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert));
                    return;
                }
                string filename = "Invoice_" + invoiceId + ".pdf";
                File.WriteAllBytes(Path.Combine(CommonService.systemInfo.GetDownloadPath("", false), filename), pdf);
                var contentPath = CommonService.systemInfo.GetFileLocation(filename, Constants.PDF, false, "");
                Device.BeginInvokeOnMainThread(async () => await CommonService.systemInfo.openAttachment(filename, Constants.PDF, contentPath));
            });
        }
    }
}
