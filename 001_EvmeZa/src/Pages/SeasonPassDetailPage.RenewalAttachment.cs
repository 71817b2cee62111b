/*
 * Sends an offline renewal request for the current pass's invoice through an HTTP PUT, with a
 * local file attached as Base64 when one exists. A zero result code pops back to the root page and
 * then shows the completion alert; any other code shows an update error dialog.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace EvmeZa.Pages
{
    public partial class SeasonPassDetailPage : ContentPage
    {
        public async Task UpdateAttachment(string attchmentPath)
        {
                GridMain.IsLoading = true;

                // The invoice comes from passData, and the remaining request fields are fixed
                // values.
                OfflinePaymentRequestObj offlinePaymentRequestObj = new OfflinePaymentRequestObj()
                {
                    invoiceId = passData.invoiceId,
                    invoiceType = 0,
                    offlinePaymentMode = 6,
                    paymentMethod = 1
                };

                // If the path is null, empty or names a missing file, itemAttachment stays unset
                // and the request is sent without an attachment.
                if (!string.IsNullOrEmpty(attchmentPath) && File.Exists(attchmentPath))
                {
                    string fileName = Path.GetFileName(attchmentPath);

                    // The whole file is read into memory, and Base64 turns every 3 bytes into 4
                    // characters, so a 3 MB file becomes about 4 MB of JSON text.
                    byte[] bytes = File.ReadAllBytes(attchmentPath);

                    OfflinePaymentRequestAttachmentObj attachmentObj = new OfflinePaymentRequestAttachmentObj()
                    {
                        userId = SettingInfo.User_ID,
                        companyId = passDetail.parkingDetails.companyId,

                        fileName = fileName,
                        data = Convert.ToBase64String(bytes)
                    };

                    offlinePaymentRequestObj.itemAttachment = attachmentObj;
                }

                string jsonInput = CommonService.SerializeDict(offlinePaymentRequestObj);

                var result = await TTHttp.Instance.PUT(TTHttpURL.urlUpdatePassRenewalOffline, true, jsonInput);

            // The loading state is cleared before branching, so it ends on both the success and
            // the error path.
            GridMain.IsLoading = false;

                if (result.Code == 0)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The pop is awaited so the completion alert appears only after navigation
                        // reaches the root page.
                        await Navigation.PopToRootAsync();

                        ShowRegCompleteAlert();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(SystemService.ResourceLoader.Instance.GetString("error"), SystemService.ResourceLoader.Instance.GetString("msg_err_update"), TTAlertType.Alert);
                    });
                }
           
        }

    }
}
