/*
 * Exports a selection of bills as one PDF and opens it, through an invoice action and a receipt
 * action. Each tap handler sets a busy flag and calls its export method. On Android that method
 * first makes sure storage permission is granted, then closes the popup, splits the bills by
 * whether invoiceType is set, downloads one PDF per group, writes or merges them in the download
 * folder and opens the result. The two export methods differ only in the exportType of the
 * season-pass request. Failures and empty responses end in an alert instead of a file.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.SystemService;
using EvmeZa.Constant;
using System.IO;
using System.Threading.Tasks;
using EvmeZa.General;
using EvmeZa.Utils;
using EvmeZa.Object;
using Newtonsoft.Json;

namespace EvmeZa.UI.Popup.Bills
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvoiceReceiptPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Bills chosen by the caller. Their order matters, since the first and last entries give
        /// the dates in the output file name.
        /// </summary>
        List<pBill> _selectedData;
        /// <summary>
        /// Set while an invoice export runs so repeated taps are ignored; it is cleared at the end
        /// of ExportSeasonPassInvoice.
        /// </summary>
        bool isInvoiceTapped;
        /// <summary>
        /// Same guard for the receipt action, cleared at the end of ExportSeasonPassReceipt.
        /// </summary>
        bool isReceiptTapped;
        public InvoiceReceiptPopup(List<pBill> selectedData)
        {
            InitializeComponent();
            _selectedData = selectedData;
        }

        /// <summary>
        /// Closes without animation and starts no export.
        /// </summary>
        void CloseButton_Clicked(object sender, System.EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(false);
        }

        async void Invoice_Tapped(object sender, EventArgs e)
        {
            // The export is not awaited, so the handler returns at once; only this flag keeps a
            // second tap from starting a parallel export.
            if (isInvoiceTapped)
            {
                return;
            }
            isInvoiceTapped = true;

            ExportSeasonPassInvoice(_selectedData);
        }

        async void Receipt_Tapped(object sender, EventArgs e)
        {
            if (isReceiptTapped)
            {
                return;
            }
            isReceiptTapped = true;

            ExportSeasonPassReceipt(_selectedData);
        }

        /// <summary>
        /// Builds a PDF with exportType 1 for the given bills. Bills with an invoiceType go to the
        /// season-pass invoice endpoint and the rest go to the parking-record receipt endpoint.
        /// Whichever responses come back are combined into one file named after the first and last
        /// payment dates.
        /// </summary>
        async void ExportSeasonPassInvoice(List<pBill> selectedData)
        {
            // Permission is requested only on Android; on other platforms the export branch runs
            // whatever the status.
            if (CommonService.GetAppPermission(AppPermission.Storage) != sPermissionStatus.Granted && CommonService.IsAndroid)
            {
                // If the user allows it, the method calls itself again on the main thread and this
                // time takes the export branch; if refused, nothing further happens. This branch
                // does not wait for the answer, so the busy flag at the end is cleared as soon as
                // the request is made.
                CommonService.RequestAppPermission(AppPermission.Storage, (bool isAllowed) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (isAllowed)
                        {
                            ExportSeasonPassInvoice(selectedData);
                        }
                    });
                });
            }
            else
            {
                // The popup is dismissed before the downloads, so later alerts and the opened file
                // appear over the page underneath.
                await PopupNavigation.Instance.PopAsync(false);
                try
                {
                    List<int> selectedInvoiceData = new List<int>();
                    List<int> dataBillList = new List<int>();

                    // Example: bills with id 5 (invoiceType set) and id 7 (invoiceType null) give
                    // selectedInvoiceData [5] and dataBillList [7].
                    for (int i = 0; i < selectedData.Count; i++)
                    {
                        if (selectedData[i].invoiceType != null)
                        {
                            selectedInvoiceData.Add(selectedData[i].id);
                        }
                        else
                        {
                            dataBillList.Add(selectedData[i].id);
                        }
                    }

                    // This request is sent even when selectedInvoiceData is empty; cultureCode
                    // carries the app language setting.
                    ParseExportInvoiceJSONObject obj = new ParseExportInvoiceJSONObject()
                    {
                        exportType = 1,
                        invoiceList = selectedInvoiceData,
                        cultureCode = SettingInfo.Language
                    };
                    string jsonData = JsonConvert.SerializeObject(obj);
                    // ConfigureAwait(false) lets the rest of the method continue off the UI
                    // thread, which is why every UI call below is wrapped in
                    // Device.BeginInvokeOnMainThread.
                    var responseSP = await TTHttp.Instance.POSTDOWNLOAD(TTHttpURL.urlExportSeasonPassInvoiceList, true, jsonData).ConfigureAwait(false);
                    byte[] receipt = null;

                    // The receipt request is skipped when every bill has an invoiceType, which
                    // leaves receipt null.
                    if (dataBillList.Count != 0)
                    {
                        ParseExportReceiptListJSONObject exportReceipt = new ParseExportReceiptListJSONObject()
                        {
                            receiptType = 2,
                            receiptList = dataBillList,
                            cultureCode = SettingInfo.Language,
                            receiptSetting = new ReceiptSetting()
                            {
                                timezone = CommonService.GetDeviceTimeZone(),
                                dateFormat = SettingInfo.DateFormat,
                                timeFormat = SettingInfo.TimeFormat
                            }
                        };

                        string data = JsonConvert.SerializeObject(exportReceipt);
                        receipt = await TTHttp.Instance.POSTDOWNLOAD(TTHttpURL.urlExportParkingRecordReceiptList, true, data).ConfigureAwait(false);
                    }

                    string destinationSP = null;
                    string destinationReceipt = null;

                    // A null result from POSTDOWNLOAD counts as no document; if both are null the
                    // user gets the no-results alert.
                    if (receipt != null || responseSP != null)
                    {
                        // The date format has '/' replaced by '-' so the dates can sit in a file
                        // name; a format of dd/MM/yyyy becomes dd-MM-yyyy. An empty selection
                        // makes selectedData[0] throw here, which ends in the catch block.
                        var firstId = Convert.ToDateTime(selectedData[0].paymentDate, TTDateTime.ci).ToString(TTDateTime.getDateFormat(-1).Replace('/', '-'));
                        var lastId = Convert.ToDateTime(selectedData[selectedData.Count - 1].paymentDate, TTDateTime.ci).ToString(TTDateTime.getDateFormat(-1).Replace('/', '-'));

                        var filename = "FENLALOR_Bills_" + firstId + "_" + lastId + ".pdf";
                        string path = CommonService.systemInfo.GetDownloadPath("", false);

                        string filePath = Path.Combine(path, filename);

                        // When both documents are present, each is first written to a fixed
                        // temporary name in the download folder. They are then merged into
                        // filePath with the season-pass PDF first and the receipt PDF after it.
                        // The temporary names are the same on every export, so each run overwrites
                        // the previous ones.
                        if (responseSP != null && receipt != null)
                        {
                            destinationReceipt = Path.Combine(path, "TempFile2.pdf");
                            File.WriteAllBytes(destinationReceipt, receipt);

                            destinationSP = Path.Combine(path, "TempFile1.pdf");
                            File.WriteAllBytes(destinationSP, responseSP);

                            PDFMerger.MergePDF(destinationSP, destinationReceipt, filePath);
                        }
                        else if (receipt != null && responseSP == null)
                        {
                            // Only one document came back, so its bytes go straight to the final
                            // name with no merge.
                            File.WriteAllBytes(filePath, receipt);
                        }
                        else if (receipt == null && responseSP != null)
                        {
                            File.WriteAllBytes(filePath, responseSP);
                        }

                        // The file is looked up again by name rather than through filePath, and
                        // opening it is posted to the main thread.
                        var contentPath = CommonService.systemInfo.GetFileLocation(filename, Constants.PDF, false, "");
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await CommonService.systemInfo.openAttachment(filename, Constants.PDF, contentPath);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
                        });
                    }
                }
                catch (Exception err)
                {
                    // When SettingInfo.isLive is set, any error shows the same generic no-results
                    // alert as an empty download. Otherwise the exception message and stack trace
                    // are shown.
                    if (SettingInfo.isLive)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Exception", err.Message + " Trace : " + err.StackTrace, "cancel");
                        });
                    }
                }
            }

            // Reached after the export finishes or fails, and also straight after a permission
            // request, so the user can tap again.
            isInvoiceTapped = false;
        }

        /// <summary>
        /// Follows the same steps as ExportSeasonPassInvoice, except that the season-pass request
        /// asks for exportType 2. The parking-record request and the file handling are unchanged,
        /// so both actions write to the same file name.
        /// </summary>
        async void ExportSeasonPassReceipt(List<pBill> selectedData)
        {
            if (CommonService.GetAppPermission(AppPermission.Storage) != sPermissionStatus.Granted && CommonService.IsAndroid)
            {
                CommonService.RequestAppPermission(AppPermission.Storage, (bool isAllowed) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (isAllowed)
                        {
                            ExportSeasonPassReceipt(selectedData);
                        }
                    });
                });
            }
            else
            {
                await PopupNavigation.Instance.PopAsync(false);
                try
                {
                    List<int> selectedInvoiceData = new List<int>();
                    List<int> dataBillList = new List<int>();

                    for (int i = 0; i < selectedData.Count; i++)
                    {
                        if (selectedData[i].invoiceType != null)
                        {
                            selectedInvoiceData.Add(selectedData[i].id);
                        }
                        else
                        {
                            dataBillList.Add(selectedData[i].id);
                        }
                    }

                    // exportType 2 here, against 1 in the invoice export, is the only difference
                    // between the two requests to this endpoint.
                    ParseExportInvoiceJSONObject obj = new ParseExportInvoiceJSONObject()
                    {
                        exportType = 2,
                        invoiceList = selectedInvoiceData,
                        cultureCode = SettingInfo.Language
                    };
                    string jsonData = JsonConvert.SerializeObject(obj);
                    // As in the invoice export, the continuation may run off the UI thread, so UI
                    // work below goes through Device.BeginInvokeOnMainThread.
                    var responseSP = await TTHttp.Instance.POSTDOWNLOAD(TTHttpURL.urlExportSeasonPassInvoiceList, true, jsonData).ConfigureAwait(false);
                    byte[] receipt = null;

                    if (dataBillList.Count != 0)
                    {
                        ParseExportReceiptListJSONObject exportReceipt = new ParseExportReceiptListJSONObject()
                        {
                            receiptType = 2,
                            receiptList = dataBillList,
                            cultureCode = SettingInfo.Language,
                            receiptSetting = new ReceiptSetting()
                            {
                                timezone = CommonService.GetDeviceTimeZone(),
                                dateFormat = SettingInfo.DateFormat,
                                timeFormat = SettingInfo.TimeFormat
                            }
                        };

                        string data = JsonConvert.SerializeObject(exportReceipt);
                        receipt = await TTHttp.Instance.POSTDOWNLOAD(TTHttpURL.urlExportParkingRecordReceiptList, true, data).ConfigureAwait(false);
                    }

                    string destinationSP = null;
                    string destinationReceipt = null;

                    if (receipt != null || responseSP != null)
                    {
                        var firstId = Convert.ToDateTime(selectedData[0].paymentDate, TTDateTime.ci).ToString(TTDateTime.getDateFormat(-1).Replace('/', '-'));
                        var lastId = Convert.ToDateTime(selectedData[selectedData.Count - 1].paymentDate, TTDateTime.ci).ToString(TTDateTime.getDateFormat(-1).Replace('/', '-'));

                        var filename = "FENLALOR_Bills_" + firstId + "_" + lastId + ".pdf";
                        string path = CommonService.systemInfo.GetDownloadPath("", false);

                        string filePath = Path.Combine(path, filename);

                        if (responseSP != null && receipt != null)
                        {
                            destinationReceipt = Path.Combine(path, "TempFile2.pdf");
                            File.WriteAllBytes(destinationReceipt, receipt);

                            destinationSP = Path.Combine(path, "TempFile1.pdf");
                            File.WriteAllBytes(destinationSP, responseSP);

                            PDFMerger.MergePDF(destinationSP, destinationReceipt, filePath);
                        }
                        else if (receipt != null && responseSP == null)
                        {
                            File.WriteAllBytes(filePath, receipt);
                        }
                        else if (receipt == null && responseSP != null)
                        {
                            File.WriteAllBytes(filePath, responseSP);
                        }

                        var contentPath = CommonService.systemInfo.GetFileLocation(filename, Constants.PDF, false, "");
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await CommonService.systemInfo.openAttachment(filename, Constants.PDF, contentPath);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
                        });
                    }
                }
                catch (Exception err)
                {
                    if (SettingInfo.isLive)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Exception", err.Message + " Trace : " + err.StackTrace, "cancel");
                        });
                    }
                }
            }

            // Cleared on every path, including right after a permission request, as in the invoice
            // export.
            isReceiptTapped = false;
        }
    }
}
