/*
 * Exports a paid penalty's receipt as a PDF and opens it. The command debounces taps, then the
 * export checks storage permission (on Android it asks and retries once granted), posts the
 * invoice id and current language as JSON, writes the returned bytes to the download folder and
 * opens the file on the main thread. Loading state is shown and hidden through the SetLoading
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;

namespace EvmeZa.Pages.Penalty
{
    public partial class PaidPenaltyDetailPage : ContentPage
    {
        public PaidPenaltyDetailPage()
        {
            InitializeComponent();

            // Hands the page's loading toggle to the view model so the export can show and hide
            // progress.
            vm.SetLoading = SetLoading;
        }
    }

    class PaidPenaltyDetailPageVM : ObservableObject
    {
        bool IsBusy;

        PenaltyPaidObj? _PenaltyDetail;
        public PenaltyPaidObj? PenaltyDetail
        {
            get => _PenaltyDetail;
            set => SetProperty(ref _PenaltyDetail, value);
        }

        public Action<bool>? SetLoading;
        
        public Command ExportReceiptBtnCommand => new Command(ExportReceipt);

        void ExportReceipt()
        {
            // Taps within one second of the last accepted one are dropped; the flag resets on a
            // timer, independent of how long the export takes.
            if (IsBusy) return;
            IsBusy = true;

            ExportSeasonPassReceipt();

            Task.Run(async () =>
            {
                await Task.Delay(1000);

                IsBusy = false;
            });
        }
        
        async void ExportSeasonPassReceipt()
        {
            sPermissionStatus permissionStatus = CommonService.GetAppPermission(AppPermission.Storage);

            // Without permission on Android, the method returns and only re-runs itself on the
            // main thread if the user grants it; other platforms proceed whatever the status.
            if (permissionStatus != sPermissionStatus.Granted && CommonService.IsAndroid)
            {
                    CommonService.RequestAppPermission(AppPermission.Storage, (bool isAllowed) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (isAllowed) ExportSeasonPassReceipt();
                        });
                    });
                return;
            }

            try
            {
                SetLoading?.Invoke(true);

                
                // The endpoint takes a list of invoice ids; here it holds just this penalty's.
                List<int> invoiceList = new List<int>()
                {
                    PenaltyDetail.penaltyInvoiceId
                };

                ParseExportInvoiceJSONObject parse = new ParseExportInvoiceJSONObject()
                {
                    invoiceList = invoiceList,
                    cultureCode = SettingInfo.Language
                };

                string jsonParse = JsonConvert.SerializeObject(parse);
                byte[]? result = await TTHttp.Instance.POSTDOWNLOAD(TTHttpURL.urlExportPenaltyInvoiceList, true, jsonParse).ConfigureAwait(false);

                // The loading state is cleared before the file is written, whether or not bytes
                // came back.
                SetLoading?.Invoke(false);

                if (result != null)
                {
                    // For invoice id 42 this gives "FENLALOR_PenaltyReceipt_42.pdf", so a repeat
                    // export of the same receipt reuses one name.
                    string filename = "FENLALOR" + string.Format("_PenaltyReceipt_{0}", PenaltyDetail.penaltyInvoiceId) + ".pdf";

                    string strFilePath = CommonService.systemInfo.GetDownloadPath("", false);
                    string strDestinationFilePath = System.IO.Path.Combine(strFilePath, filename);
                    // WriteAllBytes replaces any earlier file with the same name.
                    System.IO.File.WriteAllBytes(strDestinationFilePath, result);

                    string contentPath = CommonService.systemInfo.GetFileLocation(filename, Constants.PDF, false, "");

                    // After ConfigureAwait(false) this code may run off the UI thread, so opening
                    // the attachment is marshalled back to it.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await CommonService.systemInfo.openAttachment(filename, Constants.PDF, contentPath);
                    });
                }
                else
                {
                    // A null download is reported to the user as no results.
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
                }
            }
            catch (Exception ex)
            {
                // Any failure hides the loading state and shows the same alert as an empty
                // download.
                SetLoading?.Invoke(false);

                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
            }
        }
    }
}
