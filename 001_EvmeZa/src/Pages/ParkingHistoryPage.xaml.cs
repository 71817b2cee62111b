/*
 * Shows a server-side list of parking history records and loads them in pages of 50 as the user
 * scrolls. The list can be filtered by date range, building and parking rate type, and an edit
 * mode lets the user select records and download them as one PDF receipt. The paging fields
 * (viewLimitOffsetValue, maxDataCount) and the filter fields are shared by every handler. Each
 * reload path clears the model and resets the offset to 0 and the threshold to 49 before calling
 * getHistoryRecordsListing, which appends the returned page to the model. Offline mode shows an
 * overlay and hides the filter button, and WifiBtn_Clicked can restart loading from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Object;
using EvmeZa.SystemService;
using EvmeZa.UI.Popup;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ParkingHistoryPage : ContentPage
    {
        /// <summary>
        /// Only wires up controls and the offline overlay; no records are fetched here, because the
        /// first load happens in OnAppearing.
        /// </summary>
        public ParkingHistoryPage()
        {
            InitializeComponent();

            GridMain.InitLoader();

            SetupControl();

            if (App.IsOfflineMode)
            {
                GridOfflineMode.IsVisible = true;

                HeaderBar.RightButtonType = HeaderButtonEnum.None;
            }
        }

        /// <summary>
        /// Holds only the most recently returned page, not the accumulated list, which lives in
        /// parkingHistoryModel. It stays null until the first successful response, and
        /// lvOnItemAppearing uses its Count to tell whether another page may exist.
        /// </summary>
        List<ParkingRecordsReturnValue> parkingRecordsReturnValue;
        /// <summary>
        /// When true, tapping a row toggles its check box instead of opening details, the right
        /// header button exports, and pull-to-refresh only stops the spinner.
        /// </summary>
        bool IsEditMode = false;
        /// <summary>
        /// Paging threshold, kept one below the page size of 50. A next page is requested when last
        /// page count + offset &gt; maxDataCount, which means the last page was full. Example: the
        /// first page returns 50 rows at offset 0, and 50 &gt; 49 fetches offset 50 with threshold
        /// 99. A second page of 30 rows gives 30 + 50 = 80, which is not &gt; 99, so paging stops.
        /// </summary>
        int maxDataCount = 49;
        /// <summary>
        /// Sent to the server as viewLimitOffset and grows by 50 with each extra page.
        /// </summary>
        private int viewLimitOffsetValue = 0;
        ParkingHistoryModel parkingHistoryModel = new ParkingHistoryModel();

        /// <summary>
        /// Empty dates mean no date filter. A buildingID of 0 sends an empty building list, and a
        /// parkingRateFilter of 0 is sent as an empty string.
        /// </summary>
        string startDate = "";
        string endDate = "";
        int parkingRateFilter = 0;
        int buildingID = 0 ;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // While a permission request is in progress, the page reloads through OnAppearingFunc,
            // which leaves edit mode, the select-all box and the left header button untouched.
            if (!CommonService.isRequestingPermission)
            {
                if (App.IsOfflineMode)
                {
                    GridOfflineMode.IsVisible = true;

                    HeaderBar.RightButtonType = HeaderButtonEnum.None;
                }
                else
                {
                    GridOfflineMode.IsVisible = false;

                    HeaderBar.RightButtonType = HeaderButtonEnum.FilterIcon;

                    // Records are reloaded only when this page is the only page in the navigation
                    // stack, for example after returning from ParkingHistoryDetail. Current
                    // filters are kept.
                    if (this.Navigation.NavigationStack.Count == 1)
                    {
                        parkingHistoryModel.ClearData();
                        viewLimitOffsetValue = 0;
                        maxDataCount = 49;
                        // Fire-and-forget: the discard lets OnAppearing return without waiting for
                        // the request.
                        _ = getHistoryRecordsListing(startDate, endDate, viewLimitOffsetValue, buildingID).ConfigureAwait(false);

                        IsEditMode = false;
                        selectAllLayout.IsVisible = false;

                        if (cbSelectAll.IsChecked)
                        {
                            cbSelectAll.IsChecked = false;
                        }

                        HeaderBar.LeftButtonType = HeaderButtonEnum.None;
                        HeaderBar.RightButtonType = HeaderButtonEnum.FilterIcon;
                    }
                }
            }
            else
            {
                OnAppearingFunc();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unchecks edit mode on the model's items. The IsEditMode field itself is reset on the
            // next OnAppearing.
            parkingHistoryModel.TriggerEditMode(false);
        }
        /// <summary>
        /// Same offline/online handling and root-page reload as OnAppearing, but without resetting
        /// edit mode or the select-all state.
        /// </summary>
        public void OnAppearingFunc()
        {
            if (App.IsOfflineMode)
            {
                GridOfflineMode.IsVisible = true;

                HeaderBar.RightButtonType = HeaderButtonEnum.None;
            }
            else
            {
                GridOfflineMode.IsVisible = false;

                HeaderBar.RightButtonType = HeaderButtonEnum.FilterIcon;

                if (this.Navigation.NavigationStack.Count == 1)
                {
                    parkingHistoryModel.ClearData();
                    viewLimitOffsetValue = 0;
                    maxDataCount = 49;
                    _ = getHistoryRecordsListing(startDate, endDate, viewLimitOffsetValue, buildingID).ConfigureAwait(false);
                }
            }
        }

        private void SetupControl()
        {
            lvParkingHistory.BindingContext = parkingHistoryModel;

            HeaderBar.OnTitleTapped += HeaderBar_OnTitleTapped;
            lvParkingHistory.ItemTapped += LvParkingHistory_ItemTapped;

            // The empty-state view has its own refresh command; it hides itself and then runs the
            // same full refresh as pulling the list.
            StackEmptyView.Command = new Command(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    StackEmptyView.IsRefreshing = false;
                    StackEmptyView.IsVisible = false;
                });
                historyList_Refreshing(null, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Fires as each row becomes visible. Disabling the list is the guard that keeps a second
        /// page fetch from starting until the current one finishes and the list is re-enabled on
        /// the main thread.
        /// </summary>
        private async void lvOnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (lvParkingHistory.IsEnabled)
            {
                if (parkingRecordsReturnValue.Count + viewLimitOffsetValue > maxDataCount)
                {
                    var last = e.Item as ParkingRecordsReturnValue;
                    // The fetch starts only when the row that appeared is the last row in the
                    // model's accumulated list, matched by id.
                    var myHist = parkingHistoryModel.historyObjects[parkingHistoryModel.historyObjects.Count-1];

                    if (last.id == myHist.id )
                    {
                        layFooter.IsVisible = true;
                        layFooter.HeightRequest = 50;
                        lvParkingHistory.IsEnabled = false;
                        // Offset and threshold advance together so the check above stays one below
                        // the next page boundary.
                        viewLimitOffsetValue += 50;
                        maxDataCount += 50;
                        await getHistoryRecordsListing(startDate, endDate, viewLimitOffsetValue, buildingID);

                        // Recomputed because the newly appended records may not be selected, which
                        // changes the select-all state.
                        var isAllSelected = parkingHistoryModel.IsAllPublicRecordSelected();

                        // Binded properties can only be updated on the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (IsEditMode)
                            {
                                cbSelectAll.IsChecked = isAllSelected;
                            }
                            layFooter.IsVisible = false;
                            layFooter.HeightRequest = 1;
                            lvParkingHistory.IsEnabled = true;
                        });
                    }
                }
            }
        }

        //List get data
        private async Task<bool> getHistoryRecordsListing(string startDateValue, string endDateValue, int viewLimitOffsetValue, int buildingID)
        {
            // Serialises the filter and offset into a POST body. On success it deserialises the
            // page, appends it to the model and shows the list, returning true. On failure it logs
            // the code and returns false; if the model is then empty it switches to the empty
            // view. The viewLimitOffsetValue parameter shadows the field of the same name.
            GridMain.IsLoading = true;
            List<int> listBuildingID = new List<int>();
            // Only a positive building id is sent; otherwise the list stays empty.
            if(buildingID > 0)
            {
                listBuildingID.Add(buildingID);
            }

            // A rate filter of 0 becomes an empty string, and any other value is sent as its
            // decimal text.
            ParseHistoryJSONObject parsePassDownloadObject = new ParseHistoryJSONObject()
            {
                startDate = startDateValue,
                endDate = endDateValue,
                viewLimitOffset = viewLimitOffsetValue,
                listBuildingID = listBuildingID,
                parkingRateType = parkingRateFilter == 0 ? "" : $"{parkingRateFilter}",
            };

            String sendDataStr = Newtonsoft.Json.JsonConvert.SerializeObject(parsePassDownloadObject);
            string httpUrl = TTHttpURL.urlGetParkingRecordsListing;

            var httpResponse = await TTHttp.Instance.POST(httpUrl, true, sendDataStr);

            // Cleared before the result is checked, so the loader also disappears on failure.
            GridMain.IsLoading = false;

            // Success requires both a successful HTTP exchange and a server result code of 0.
            if (httpResponse.IsSuccess && httpResponse.Code == 0)
            {
                parkingRecordsReturnValue = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ParkingRecordsReturnValue>>(httpResponse.JsonData.ToString());
                processParkingRecords(parkingRecordsReturnValue);

                Device.BeginInvokeOnMainThread(() =>
                {
                    StackEmptyView.IsVisible = false;
                    StackContentView.IsVisible = true;
                    ExportBtn.IsVisible = true;
                });

                return true;
            }
            else
            {
                Console.WriteLine(string.Format("Code is {0} ,{1}", httpResponse.Code, httpResponse.JsonData));
            }

            // If records are already shown, for example when a later page fails, the list is left
            // as it is.
            if (hasParkingRecords() == false)
            {
                // The field still holds the previous page here, so it is emptied and the empty
                // list is passed to the model.
                if (parkingRecordsReturnValue != null)
                {
                    parkingRecordsReturnValue.Clear();
                    processParkingRecords(parkingRecordsReturnValue);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    StackEmptyView.IsVisible = true;
                    StackContentView.IsVisible = false;
                    ExportBtn.IsVisible = false;
                });
            }

            return false;
        }

        /// <summary>
        /// On Android without storage permission, the method asks for it and calls itself again
        /// only if granted; a refusal ends silently. Otherwise it leaves edit mode, posts the
        /// selected ids, saves the returned bytes as a PDF in the download folder and opens it.
        /// </summary>
        private async Task ExportReceiptList(List<ParkingRecordsReturnValue> allSelectedHistoryObjects)
        {
            sPermissionStatus permissionStatus = CommonService.GetAppPermission(AppPermission.Storage);
            // Only Android asks for permission; other platforms go straight to the download
            // whatever the status.
            if (permissionStatus != sPermissionStatus.Granted && CommonService.IsAndroid) // andriod permission
            {
                CommonService.RequestAppPermission(AppPermission.Storage, async isAllowed =>
                {
                    if (isAllowed)
                    {
                        await ExportReceiptList(allSelectedHistoryObjects);
                    }
                });
            }
            else
            {


                try
                {
                    GridMain.IsLoading = true;

                    HeaderBar.LeftButtonType = HeaderButtonEnum.None;
                    HeaderBar.RightButtonType = HeaderButtonEnum.FilterIcon;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ExportBtn.IsVisible = true;
                        selectAllLayout.IsVisible = false;
                        IsEditMode = false;
                        parkingHistoryModel.TriggerEditMode(false);
                    });


                    // The receipt request identifies records by their id.
                    List<int> attachmentIDList = new List<int>();
                    for (int i = 0; i < allSelectedHistoryObjects.Count; i++)
                    {
                        attachmentIDList.Add(allSelectedHistoryObjects[i].id);
                    }

                    ParseExportReceiptListJSONObject parseExportPassDownloadObject = new ParseExportReceiptListJSONObject()
                    {
                        receiptType = 1,
                        receiptList = attachmentIDList,
                        cultureCode = SettingInfo.Language,
                        receiptSetting = new ReceiptSetting()
                        {
                            timezone = CommonService.GetDeviceTimeZone(),
                            dateFormat = SettingInfo.DateFormat,
                            timeFormat = SettingInfo.TimeFormat
                        }
                    };

                    // Selection is cleared before the request, so it is lost even if the download
                    // fails.
                    parkingHistoryModel.SelectAllPublicRecords(false);
                    String sendDataStr = Newtonsoft.Json.JsonConvert.SerializeObject(parseExportPassDownloadObject);
                    string httpUrl = TTHttpURL.urlExportParkingRecordReceiptList;
                    var response = await TTHttp.Instance.POSTDOWNLOAD(httpUrl, true, sendDataStr);

                    if (response != null)
                    {
                        // The file name uses the timeIn of the first and last selected records,
                        // formatted with the app date format with '/' replaced by '-'. Which dates
                        // these are depends on the order GetAllSelectedHistoryObjects returns.
                        var startingDate = Convert.ToDateTime(allSelectedHistoryObjects[0].timeIn, TTDateTime.ci).ToString(TTDateTime.getDateFormat().Replace('/', '-'));
                        var endDate = Convert.ToDateTime(allSelectedHistoryObjects[allSelectedHistoryObjects.Count - 1].timeIn, TTDateTime.ci).ToString(TTDateTime.getDateFormat().Replace('/', '-'));

                        string filename = "FENLALOR_Record_" + startingDate + "_" + endDate + ".pdf";

                        String dlPath = CommonService.systemInfo.GetDownloadPath("", false);
                        String dlPathFile = System.IO.Path.Combine(dlPath, filename);
                        // Writing to an existing name replaces that file.
                        System.IO.File.WriteAllBytes(dlPathFile, response);

                        string contentPath = CommonService.systemInfo.GetFileLocation(filename, Constants.PDF, false);

                        GridMain.IsLoading = false;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await CommonService.systemInfo.openAttachment(filename, Constants.PDF, contentPath);
                        });
                    }
                    else
                    {
                        GridMain.IsLoading = false;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(
                                 ResourceLoader.Instance.GetString("alert"),
                                 ResourceLoader.Instance.GetString("no_results_found"),
                                 TTAlertType.Alert);
                        });
                    }
                }
                catch (Exception err)
                {
                    // Live builds show a generic alert; other builds show the exception message
                    // and stack trace.
                    if (SettingInfo.isLive)
                    {
                        GridMain.IsLoading = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(
                                ResourceLoader.Instance.GetString("alert"),
                                ResourceLoader.Instance.GetString("no_results_found"), 
                                TTAlertType.Alert);
                        });
                    }
                    else
                    {
                        GridMain.IsLoading = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Exception", err.Message + " Trace : " + err.StackTrace, "cancel");
                        });
                    }
                }

            }
        }

        /// <summary>
        /// True when the model holds at least one accumulated record, across all pages.
        /// </summary>
        private bool hasParkingRecords()
        {
            if (parkingHistoryModel.historyObjects.Count == 0)
            {
                return false;
            }
            return true;
        }

        private void processParkingRecords(List<ParkingRecordsReturnValue> parkingRecordsReturnValue)
        {
            parkingHistoryModel.ProcessParkingRecords(parkingRecordsReturnValue);
        }

        /// <summary>
        /// Clearing SelectedItem removes the row highlight, so the same row can be tapped again.
        /// </summary>
        private void LvParkingHistory_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            lvParkingHistory.SelectedItem = null;
            var historyObject = (ParkingRecordsReturnValue)e.Item;

            if (!IsEditMode)
            {
                Navigation.PushAsync(new ParkingHistoryDetail(historyObject.id));
            }
            else
            {
                // Unchecking is always allowed; checking is allowed only when the model's
                // IsBasicEntryHistory accepts the record's id.
                if (historyObject.isChecked)
                {
                    historyObject.isChecked = false;
                }
                else if (parkingHistoryModel.IsBasicEntryHistory(historyObject.id))
                {
                    historyObject.isChecked = true;
                }
                var isAllSelected = parkingHistoryModel.IsAllPublicRecordSelected();

                cbSelectAll.IsChecked = isAllSelected;
            }
        }

        private void HeaderBar_OnTitleTapped(object sender, EventArgs e)
        {
            stackDesc.IsExpand = !stackDesc.IsExpand;
        }

        private async void ShowFilterPopup()
        {
            // Default start is seven days back, used when no records have been loaded.
            DateTime mySavedDate = DateTime.Now.AddDays(-7); //7 days
            
            // Defaults are filled in only when either date is empty. The start is the date part of
            // the last record's timeIn in the latest page, and the end is now.
            if(string.IsNullOrEmpty(startDate) || string.IsNullOrEmpty(endDate) )
            {
                if (parkingRecordsReturnValue != null && parkingRecordsReturnValue.Count > 0)
                {
                    mySavedDate = Convert.ToDateTime(parkingRecordsReturnValue.Last().timeIn);
                }
                startDate = TTDateTime.ConvertToAPIDateStr(new DateTime(mySavedDate.Year, mySavedDate.Month, mySavedDate.Day));
                endDate = TTDateTime.ConvertToAPIDateStr(DateTime.Now);

            }

            // The popup opens with the current filters and reports the chosen values back through
            // the callback.
            HistoryFilterPopup popup = new HistoryFilterPopup(startDate, endDate, this.buildingID, this.parkingRateFilter , (string startingDate, string endingDate, int buildingId , int parkingType) =>
            {
                FilterPopupAction(startingDate, endingDate, buildingId ,  parkingType);
            });

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, false);
        }

        /// <summary>
        /// Stores the chosen filters and reloads from the first page.
        /// </summary>
        private void FilterPopupAction(string startingDate, string endingDate, int buildingId , int parkingType)
        {
            startDate = startingDate;
            endDate = endingDate;
            buildingID = buildingId;
            parkingRateFilter = parkingType;

            parkingHistoryModel.ClearData();
            viewLimitOffsetValue = 0;
            maxDataCount = 49;
            _ = getHistoryRecordsListing(startDate, endDate, viewLimitOffsetValue,buildingID).ConfigureAwait(false);

        }

        private async void HeaderBarView_OnRightBtnTapped(object sender, EventArgs e)
        {

            if (IsEditMode)
            {
                // Export runs only when at least one record is selected; otherwise the tap does
                // nothing.
                if (parkingHistoryModel.GetAllSelectedHistoryObjects().Count != 0) //at least need to select 1 log
                    await ExportReceiptList(parkingHistoryModel.GetAllSelectedHistoryObjects());
            }
            else
            {
                ShowFilterPopup();
            }
        }

        /// <summary>
        /// Close icon in edit mode: leaves edit mode, clears the selection and restores the filter
        /// and export buttons.
        /// </summary>
        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            IsEditMode = false;
            selectAllLayout.IsVisible = false;

            parkingHistoryModel.TriggerEditMode(false);

            parkingHistoryModel.SelectAllPublicRecords(false);

            HeaderBar.LeftButtonType = HeaderButtonEnum.None;
            HeaderBar.RightButtonType = HeaderButtonEnum.FilterIcon;
            ExportBtn.IsVisible = true;
        }


        /// <summary>
        /// To call when swap to refresh
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void historyList_Refreshing(object sender, EventArgs e)
        {
            // Outside edit mode, a refresh drops every filter and reloads from the first page. In
            // edit mode only the spinner stops, so the selection survives.
            if (!IsEditMode)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    StackContentView.IsVisible = false;
                    lvParkingHistory.IsRefreshing = false;
                });

                parkingHistoryModel.ClearData();
                viewLimitOffsetValue = 0;
                maxDataCount = 49;
                startDate = "";
                endDate = "";
                buildingID = 0;
                parkingRateFilter = 0;
                _ = getHistoryRecordsListing("", "", viewLimitOffsetValue,0).ConfigureAwait(false);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lvParkingHistory.IsRefreshing = false;
                });
            }
        }

        /// <summary>
        /// Enters edit mode: row check boxes and the select-all row appear, and the header switches
        /// to close and tick buttons.
        /// </summary>
        void ExportBtn_Clicked(object sender, EventArgs e)
        {
            if (!IsEditMode)
            {
                IsEditMode = true;
                selectAllLayout.IsVisible = true;

                parkingHistoryModel.TriggerEditMode(true);

                HeaderBar.LeftButtonType = HeaderButtonEnum.CloseIcon;
                HeaderBar.RightButtonType = HeaderButtonEnum.TickIcon;

                ExportBtn.IsVisible = false;
            }
        }

        void SelectAll_Tapped(object sender, EventArgs e)
        {
            // Flips the box and applies the new value to the model's records.
            if (!cbSelectAll.IsChecked)
            {
                cbSelectAll.IsChecked = true;
                parkingHistoryModel.SelectAllPublicRecords(cbSelectAll.IsChecked);
            }
            else
            {
                cbSelectAll.IsChecked = false;
                parkingHistoryModel.SelectAllPublicRecords(cbSelectAll.IsChecked);
            }
        }

        private void WifiBtn_Clicked(object sender, EventArgs e)
        {
            // Without connectivity nothing changes and the overlay stays. With connectivity the
            // same root-page reload rule as OnAppearing applies.
            bool hasNetwork = CommonService.CheckConnectivity();
            if (hasNetwork)
            {
                GridOfflineMode.IsVisible = false;

                HeaderBar.RightButtonType = HeaderButtonEnum.FilterIcon;

                if (this.Navigation.NavigationStack.Count == 1)
                {
                    parkingHistoryModel.ClearData();
                    viewLimitOffsetValue = 0;
                    maxDataCount = 49;
                    _ = getHistoryRecordsListing(startDate, endDate, viewLimitOffsetValue, buildingID).ConfigureAwait(false);
                }
            }
        }
    }
}
