/*
 * Handles the parking detail page's user actions: paying, exiting through a gate, viewing the rate
 * image, going back and reacting when the countdown timer expires. Exit taps go through
 * PrepareExitParking, which checks Bluetooth and location, then sends season-pass holders with BLE
 * gates to PrepareSPExit and everyone else to the QR scanner; both routes report back through
 * OnQRExitScanned. Payment taps either refresh the quote through PreparePayment or open the
 * payment web view. The handlers share the page fields parkingDetail, paymentDetail,
 * lastUpdatePayment and isSeasonPass, and the GridMain.IsLoading spinner. The last payment quote
 * is also kept as JSON in Preferences under pKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    public partial class ParkingDetailPage : ContentPage
    {
        /// <summary>
        /// Finds the device name of the gate recorded as the entry (GetEntranceId). It looks first
        /// in the page's own channel, then in every channel of nestedParkingDetails. It returns an
        /// empty string when parkingDetail is null or no matching gate is found.
        /// </summary>
        string getEntranceGateName()
        {
            string gateName = "";
            if (parkingDetail != null)
            {
                var entrance = parkingDetail.channel?.entranceExit.Where(x => x.entranceExitId == parkingDetail.GetEntranceId).FirstOrDefault();
                if (entrance != null)
                {
                    gateName = entrance.device.name;
                }
                else
                {
                    // Reached only when the own channel has no match; the nested lookup first
                    // picks the channel containing the id, then the gate inside it.
                    if (parkingDetail.nestedParkingDetails != null)
                    {
                        var channel = parkingDetail.nestedParkingDetails.channel.Where(ch => ch.entranceExit.Any(x => x.entranceExitId == parkingDetail.GetEntranceId)).FirstOrDefault();
                        if (channel != null)
                        {
                            var entranceNested = channel.entranceExit.Where(x => x.entranceExitId == parkingDetail.GetEntranceId).FirstOrDefault();
                            if (entranceNested != null)
                            {
                                gateName = entranceNested.device.name;
                            }
                        }
                    }
                }
            }
            return gateName;
        }

        #region Payment
        /// <summary>
        /// Requests the encrypted payment payload and opens it in a popup web view;
        /// onPaymentComplete is handed over as the completion callback.
        /// </summary>
        async void ShowPaymentWebview()
        {
            // Set before the request and left set whatever the outcome, so it is still true when
            // no payload comes back and no popup opens.
            App.Instance.IsWaitingParkingPayment = true;
            var content = await GetPaymentRequestBody();
            if (content != null)
            {
                // The web view receives the payload as a form-style string, e.g. content "abc"
                // becomes "encryptedData=abc".
                string redirecturl = $"encryptedData=" + content.content;
                PaymentWebView paywebview = new PaymentWebView(content.url, redirecturl,content.invoiceId, onPaymentComplete);
                await PopupNavigation.Instance.PushAsync(paywebview, true);
            }
        }

        /// <summary>
        /// Builds the payment request from the current entry and quote. It returns null both on
        /// failure and when the server answers with code 5, so callers only need a null check.
        /// </summary>
        async Task<PaymentDataReturnObj> GetPaymentRequestBody()
        {
            Dictionary<string, string> body = new Dictionary<string, string>()
            {
                { "id", $"{parkingDetail.parkingEntriesId}" },
                { "total", paymentDetail.netPay.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                { "custEmail", SettingInfo.Email??"" },
                { "custName", SettingInfo.UserFullName??"" },
                { "custPhone", SettingInfo.UserName??"" },
                { "redirectUrl", null },
            };

            // ConfigureAwait(false) lets the rest of this method, including HandleManualCheckout,
            // run off the UI thread.
            var response = await TTHttp.Instance.POST(TTHttpURL.urlGetPaymentData, body).ConfigureAwait(false);

            if (response.Code == 0)
            {
                var rtnData = JsonConvert.DeserializeObject<PaymentDataReturnObj>(response.JsonData.ToString());
                return rtnData;
            }
            else if (response.Code == 5)
            {
                // For code 5 no web view is opened; the manual checkout path takes over instead.
                HandleManualCheckout(null);
                return null;
            }
            else
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Runs once when the countdown ends. It detaches itself so it cannot fire twice. On iOS it
        /// also drops the sleep and resume subscriptions held by pClass, then marks the transaction
        /// expired.
        /// </summary>
        private void LblTimer_OnTimerOut(object sender, EventArgs e)
        {
            isTimerRunning = false;

            if (CommonService.IsIOS)
            {
                MessagingCenter.Unsubscribe<App>(pClass, Constants.APP_SLEEP_MSG);
                MessagingCenter.Unsubscribe<App>(pClass, Constants.APP_RESUME_MSG);
            }

            lblTimer.OnTimerOut -= LblTimer_OnTimerOut;
            UpdateExpiredTransaction();

            // The view reset touches controls, so it is marshalled to the main thread because the
            // timer event may arrive on another thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                SetupInData();
                SetDefaultView();
            });
        }

        /// <summary>
        /// The first exit button passes true, which PrepareSPExit treats as a request for the
        /// level-2 entry in a nested lot.
        /// </summary>
        private void BtnExit_Clicked(object sender, EventArgs e)
        {
            PrepareExitParking(true);
        }

        private void BtnExit2_Clicked(object sender, EventArgs e)
        {
            PrepareExitParking();
        }

        /// <summary>
        /// Before opening a gate for a non-season-pass user in the free access period, it checks
        /// that the quote is recent. For example, 45 seconds since lastUpdatePayment is over the
        /// 30-second limit, so it calls PreparePayment and stops there without going on to the
        /// gate.
        /// </summary>
        async void PrepareExitParking(bool isNestlv2Entry = false)
        {

            if (!isSeasonPass)
            {
                if (isFreeAccessPeriod)
                {
                    var diffInSeconds = (DateTime.Now - lastUpdatePayment).TotalSeconds;
                    if (diffInSeconds > 30)
                    {
                        PreparePayment();
                        return;
                    }
                }
            }

            // The gate is opened over Bluetooth, so with BLE off only an alert is shown.
            if (TTBleHelper.Instance.BLE.IsOn)
            {
                if (CommonService.IsAndroid)
                {
                    //Need check GPS here
                    if (CommonService.GetAppPermission(AppPermission.Location) != sPermissionStatus.Granted || !TTLocationService.Instance.IsGPSEnable)
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("location_access"), ResourceLoader.Instance.GetString("loc_desc_accessrequired"), TTAlertType.Alert);
                        return;
                    }
                }

                // Only season-pass users whose channel has BLE gates get the gate list; the rest
                // scan the exit QR code.
                if (isSeasonPass && parkingDetail.channel != null && parkingDetail.channel.HasBLE2EntranceExit())
                {
                    if (App.IsOfflineMode)
                    {
                        // Offline, the duration is worked out locally from timeIn, truncated to
                        // whole minutes: for example, 10:00 to 11:45:30 gives 105.
                        DateTime timeIn = Convert.ToDateTime(parkingDetail.timeIn);
                        int diffInMinutes = (int)DateTime.Now.Subtract(timeIn).TotalMinutes;
                        paymentDetail = new PaymentReturnObj();
                        paymentDetail.parkingDurationMinutes = diffInMinutes;

                    }
                    else
                    {
                        GridMain.IsLoading = true;
                        var hasData = await GetSeasonPassPaymentDetail();
                        GridMain.IsLoading = false;
                        // If the server gives no season-pass detail, the same local duration
                        // estimate is used so paymentDetail is never null on the gate page.
                        if (!hasData)
                        {
                            DateTime timeIn = Convert.ToDateTime(parkingDetail.timeIn);
                            int diffInMinutes = (int)DateTime.Now.Subtract(timeIn).TotalMinutes;
                            paymentDetail = new PaymentReturnObj();
                            paymentDetail.parkingDurationMinutes = diffInMinutes;
                        }
                    }
                    PrepareSPExit(isNestlv2Entry);
                }
                else
                {
                    ShowScannerPage();
                }
            }
            else
            {
                //BLE IS OFF
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("ble_disabled"), TTAlertType.Alert);
                return;
            }
            
        }

        /// <summary>
        /// Checks that the season pass may use a gate at the current time and builds the list of
        /// BLE gates to offer, then opens SPGateExitPage. It falls back to the QR scanner when no
        /// lot data or no suitable gate is found.
        /// </summary>
        async void PrepareSPExit(bool isNestlv2Entry)
        {
            
            GridMain.IsLoading = true;
            SPassLotGateData sParkingLot;
            sParkingLot = await TTParkingLotHelper.Instance.GetSPGateExitData(parkingDetail.userSeasonPass, parkingDetail.parkingLotId);

            DateTime currentTime;
            // Online, the server clock is used for the validity check so a wrong device clock
            // cannot change the result.
            currentTime = App.IsOfflineMode ? DateTime.Now : await TTDateTime.GetServerTime();
            bool isUsableGate = false;
            isUsableGate = TTParkingLotHelper.Instance.CheckSPGateUsable(sParkingLot, currentTime);
            if (!isUsableGate)
            {
                //check with real-time data from server when online only
                if (!App.IsOfflineMode)
                {
                    // The extra true argument is only sent online and only after the first check
                    // has failed.
                    sParkingLot = await TTParkingLotHelper.Instance.GetSPGateExitData(parkingDetail.userSeasonPass, parkingDetail.parkingLotId, true);
                    isUsableGate = TTParkingLotHelper.Instance.CheckSPGateUsable(sParkingLot, currentTime);
                }

                if (!isUsableGate)
                {
                    // When isBleAccess is 0 the user is told BLE access is disabled; any other
                    // failure, including missing data, is reported as an expired pass.
                    string errMsg = sParkingLot?.userSeasonPass?.isBleAccess == 0 ? ResourceLoader.Instance.GetString("msg_bleaccess_disabled") : ResourceLoader.Instance.GetString("msg_renew_expired_spass");
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), errMsg, TTAlertType.Alert);
                    });
                    GridMain.IsLoading = false;
                    return;
                }
            }
            GridMain.IsLoading = false;

            if (sParkingLot != null)
            {
                bool hasLvl2EntryRecord = TransactionHelper.Instance.HasLevel2EntryRecord();
                bool hasLvl2ExitRecord = TransactionHelper.Instance.HasLevel2ExitRecord();
                bool isNestedParkingFlow = TransactionHelper.Instance.IsCurrentNestedParking();

                // The list is built only when exits is still null, so a list already present on
                // the lot data is reused unchanged.
                if (sParkingLot.exits == null)
                {
                    sParkingLot.exits = new List<EntranceExitObj>();

                    // Every gate that is added gets sChannelId set from its channel (channelId
                    // must have a value). Only gates with deviceType 0 are ever added.
                    foreach (ChannelObj ch in sParkingLot.channels)
                    {
                        //Normal mode
                        if (!isNestedParkingFlow)
                        {
                            foreach (var et in ch.entranceExit)
                            {
                                if (et.type == 2)
                                {
                                    if (et.device.deviceType == 0) //for ble mode only
                                    {
                                        et.sChannelId = ch.channelId.Value;
                                        sParkingLot.exits.Add(et);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Nested flow is decided per channel. A level-2 entry tap with no
                            // level-2 entry record offers level-2 type-1 gates. Otherwise, with no
                            // level-2 entry record, level-1 type-2 gates are offered. With a
                            // level-2 entry but no level-2 exit, level-2 type-2 gates are offered.
                            // With both records, level-1 type-2 gates are offered.
                            if (isNestlv2Entry && !hasLvl2EntryRecord && ch.level == 2)
                            {
                                foreach (var et in ch.entranceExit)
                                {
                                    if (et.type == 1)
                                    {
                                        if (et.device.deviceType == 0) //for ble mode only
                                        {
                                            et.sChannelId = ch.channelId.Value;
                                            sParkingLot.exits.Add(et);
                                        }
                                    }
                                }
                            }
                            else if (!isNestlv2Entry && !hasLvl2EntryRecord && ch.level == 1)
                            {
                                foreach (var et in ch.entranceExit)
                                {
                                    if (et.type == 2)
                                    {
                                        if (et.device.deviceType == 0) //for ble mode only
                                        {
                                            et.sChannelId = ch.channelId.Value;
                                            sParkingLot.exits.Add(et);
                                        }
                                    }
                                }
                            }
                            else if (hasLvl2EntryRecord && !hasLvl2ExitRecord && ch.level == 2)
                            {
                                foreach (var et in ch.entranceExit)
                                {
                                    if (et.type == 2)
                                    {
                                        if (et.device.deviceType == 0) //for ble mode only
                                        {
                                            et.sChannelId = ch.channelId.Value;
                                            sParkingLot.exits.Add(et);
                                        }
                                    }
                                }
                            }
                            else if (hasLvl2EntryRecord && hasLvl2ExitRecord && ch.level == 1)
                            {
                                foreach (var et in ch.entranceExit)
                                {
                                    if (et.type == 2)
                                    {
                                        if (et.device.deviceType == 0) //for ble mode only
                                        {
                                            et.sChannelId = ch.channelId.Value;
                                            sParkingLot.exits.Add(et);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // No usable BLE gate for the current state means the user has to scan the QR
                    // code instead.
                    if (sParkingLot.exits.Count == 0)
                    {
                        ShowScannerPage();
                        return;
                    }
                }


                // The nested-flow flags are passed on so the gate page can tell which step of the
                // nested flow the user is at.
                SPGateExitPage spGateExit = new SPGateExitPage(parkingDetail, sParkingLot, OnQRExitScanned, OnSPGateExitAction,isNestedParkingFlow,hasLvl2EntryRecord,hasLvl2ExitRecord,isNestlv2Entry);
                await Navigation.PushAsync(spGateExit, false);
            }
            else
            {
                ShowScannerPage();
            }
        }

        /// <summary>
        /// Opens the QR scanner for exit, asking for camera permission first if needed; scans are
        /// handled by OnQRExitScanned.
        /// </summary>
        async void ShowScannerPage()
        {
            sPermissionStatus status = CommonService.GetAppPermission(AppPermission.Camera);
            if (status == sPermissionStatus.Granted)
            {
                await Navigation.PushAsync(new ScannerView(ResourceLoader.Instance.GetString("scan"), OnQRExitScanned, ResourceLoader.Instance.GetString("msg_scan_qr_exit")), true);
            }
            else
            {
                CommonService.RequestAppPermission(AppPermission.Camera, (result) =>
                {
                    if (result == true)
                    {
                        // The permission callback may arrive off the UI thread, so navigation is
                        // posted to the main thread.
                        Device.BeginInvokeOnMainThread(async () =>
                       {
                           await Navigation.PushAsync(new ScannerView(ResourceLoader.Instance.GetString("scan"), OnQRExitScanned, ResourceLoader.Instance.GetString("msg_scan_qr_exit")), true);
                       });
                    }
                    else
                    {
                        if (CommonService.IsIOS)
                        {
                            // On iOS a refusal triggers a second request with no callback, so
                            // nothing further happens in the app afterwards.
                            CommonService.RequestAppPermission(AppPermission.Camera, null);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Channels without BLE gates pay at the QR scanner. Otherwise a quote that is missing or
        /// older than 120 seconds is refreshed through PreparePayment first. For example, one 150
        /// seconds old is refreshed, and the user then has to tap Pay again.
        /// </summary>
        private void BtnPayNow_Clicked(object sender, EventArgs e)
        {
            if (parkingDetail?.channel?.HasBLE2EntranceExit() != true)
            {
                ShowScannerPage();
                return;
            }

            if (paymentDetail == null)
            {
                PreparePayment();
                return;
            }

            var diffInSeconds = (DateTime.Now - lastUpdatePayment).TotalSeconds;
            if (diffInSeconds > 120)
            {
                PreparePayment();
                return;
            }

            ShowPaymentWebview();
        }

        /// <summary>
        /// Shows the rate image only online and only when a rate link exists; with a null link or
        /// offline, the tap does nothing.
        /// </summary>
        private async void ParkingRate_Tapped(object sender, EventArgs e)
        {
            if (parkingDetail.parkingRateInformation != null && !App.IsOfflineMode)
            {
                if (!string.IsNullOrWhiteSpace(parkingDetail.parkingRateInformation))
                {
                    // The raw response is checked for the text AccessDenied before showing the
                    // image; if it is there, a no-results alert is shown instead.
                    string response = await TTHttp.Instance.GETRAW(parkingDetail.parkingRateInformation, false);
                    if (!response.Contains("AccessDenied"))
                    {
                        await ParkingRateView.ShowImageFromURL(parkingDetail.parkingRateInformation);
                    }
                    else
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
                    }
                }
                else
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
                }
            }
        }

        /// <summary>
        /// Dropping the quote makes the next Pay tap fetch a fresh one.
        /// </summary>
        private void BtnCancelCalculate_Clicked(object sender, EventArgs e)
        {
            paymentDetail = null;
            SetDefaultView();
        }


        /// <summary>
        /// Sends the level-1 exit transaction. On success it clears the stored quote, resets
        /// TransactionHelper and returns to the main tabs; on no record or an exception it offers a
        /// retry dialog that calls this handler again.
        /// </summary>
        private async void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            GridMain.IsLoading = true;
            try
            {
                // The recorded entrance id is used unless the channel has a type-2 gate, in which
                // case the first one found is used.
                int exitID = parkingDetail.GetEntranceId;
                if (parkingDetail.channel != null && parkingDetail.channel.entranceExit != null && parkingDetail.channel.entranceExit.Count > 0)
                {
                    var exitGate = parkingDetail.channel.entranceExit.Where(x => x.type == 2).FirstOrDefault();
                    if (exitGate != null)
                    {
                        exitID = exitGate.entranceExitId;
                    }
                }

                bool hasRecord = false;
                if (isSeasonPass)
                {
                    var hasData = await GetSeasonPassPaymentDetail();
                    // Season-pass duration sent with the exit: 100 when no detail comes back;
                    // otherwise the minutes multiplied by 60, e.g. 15 becomes 900, or 30 when the
                    // minutes are zero or less.
                    int duration = 100;
                    if (hasData)
                    {
                        duration = paymentDetail.parkingDurationMinutes > 0 ? paymentDetail.parkingDurationMinutes * 60 : 30;
                    }
                    hasRecord = await TransactionHelper.Instance.SendTxExitLvl1(exitID, isSeasonPass, duration);
                }
                else
                {
                    hasRecord = await TransactionHelper.Instance.SendTxExitLvl1(exitID, isSeasonPass);
                }

                GridMain.IsLoading = false;
                if (hasRecord)
                {
                    // The stored quote and transaction state are cleared only once the server
                    // records the exit, so a failed attempt can be retried with the same state.
                    ClearLocalPaymentData();
                    TransactionHelper.Instance.Reset();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        App.Instance.SetMainTabbedPage(true);
                    });
                }
                else
                {
                    
                    var internetDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("request_timeout"), ResourceLoader.Instance.GetString("request_timeout_msg"), true, true, TTAlertType.Alert);
                    internetDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("tryagain"), TTAlertButtonType.Default, () =>
                    {
                        internetDialog.Dismiss();
                        HeaderBar_OnRightBtnTapped(null, EventArgs.Empty);
                        GridMain.IsLoading = true;
                    }));

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        internetDialog.Show();
                    });
                }
            }
            catch(Exception ex)
            {
                GridMain.IsLoading = false;
                // The raw exception message and stack trace are shown to the user in the dialog.
                var exceptionDialog = new TTAlertBox_Dialog("Exception caught", ex.Message + "\n" + ex.StackTrace, true, true, TTAlertType.Alert);

                exceptionDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("tryagain"), TTAlertButtonType.Default, () =>
                {
                    exceptionDialog.Dismiss();
                    HeaderBar_OnRightBtnTapped(null, EventArgs.Empty);
                    GridMain.IsLoading = true;
                }));

                Device.BeginInvokeOnMainThread(() =>
                {
                    exceptionDialog.Show();
                });
            }
            

        }

        #region Payment
        /// <summary>
        /// Reads the quote saved by StoreLocalPaymentDetail; returns null when nothing is stored
        /// under pKey.
        /// </summary>
        public PaymentReturnObj GetLocalPaymentData()
        {
            if(Preferences.ContainsKey(pKey))
            {
                var paymentData = JsonConvert.DeserializeObject<PaymentReturnObj>(Preferences.Get(pKey, null));
                return paymentData;
            }
            return null;
        }

        public void ClearLocalPaymentData()
        {
            Preferences.Remove(pKey);
        }
        #endregion

        /// <summary>
        /// Spins the loader for 100 ms, then rebuilds the main tabs, passing true only when
        /// TransactionHelper says the user is not currently in a parking lot.
        /// </summary>
        private async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            //Back
            GridMain.IsLoading = true;
            await Task.Delay(100);

            App.Instance.SetMainTabbedPage(!TransactionHelper.Instance.IsCurrentInParkingLot);
            GridMain.IsLoading = false;
        }

        /// <summary>
        /// Saves the quote as JSON under pKey, overwriting any earlier one; GetLocalPaymentData
        /// reads it back and ClearLocalPaymentData removes it.
        /// </summary>
        public void StoreLocalPaymentDetail(PaymentReturnObj paymentDetail)
        {
            string paymentData = JsonConvert.SerializeObject(paymentDetail);
            Preferences.Set(pKey, paymentData);
        }

    }
}
