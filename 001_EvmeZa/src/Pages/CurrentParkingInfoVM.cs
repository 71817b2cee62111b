/*
 * Runs the screen for a vehicle that is currently parked: it takes the shared parking record from
 * TransactionHelper, picks a ParkingState from it, and swaps the content and button views to
 * match. Button commands lead into fee calculation, web payment, QR scanning or BLE gate
 * unlocking, and these paths end in SetExitParkingMode, which makes every view change on the main
 * thread. The host page must assign ShowLoading and ShowLeftHeaderButton before any command runs,
 * because both are invoked directly. exitObj is shared state: the QR scan or the season-pass gate
 * picker sets it, and the exit-transaction senders then read it.
 */
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.GoogleMaps;
using System.Runtime.InteropServices;
using FFImageLoading;
using System.Security.Cryptography;
using FFImageLoading.Work;
using EvmeZa.Object;
using EvmeZa.General;
using EvmeZa.SystemService;

namespace EvmeZa.Pages
{
    public class CurrentParkingInfoVM : ObservableObject
    {
        /// <summary>
        /// Re-entry guard used only by CalculateBtnClicked and PayNowBtnClicked. It is cleared at
        /// the end of their background task, so a second tap is ignored until that task finishes.
        /// </summary>
        bool IsBusy = false;

        /// <summary>
        /// Host callback that shows or hides the loading indicator. It is called both from
        /// background tasks and from main-thread handlers.
        /// </summary>
        public Action<bool> ShowLoading;
        /// <summary>
        /// Set for each state in SetExitParkingMode. It is true only for NonBLEDefault and
        /// BasicEntryReceipt.
        /// </summary>
        public Action<bool> ShowLeftHeaderButton;

        /// <summary>
        /// Time of the last successful fee fetch. IsPaymentDetailValid treats the fee as fresh for
        /// 60 seconds after this time. The construction-time value has no effect, because
        /// BasicPaymentDetail is null until a fetch succeeds.
        /// </summary>
        DateTime lastUpdatePayment = DateTime.UtcNow;

        /// <summary>
        /// Written only inside the main-thread dispatch in SetExitParkingMode, so it lags briefly
        /// behind a call to that method.
        /// </summary>
        public ParkingState CurrentParkingState { get; private set; }

        /// <summary>
        /// The gate used for leaving. A scanned QR that matches a type 2 entry sets it, and so does
        /// the season-pass exit picker. SendCasualExit and SendSPExitLevel1 need it set before they
        /// run.
        /// </summary>
        EntranceExitObj exitObj;
        
        UserParkingDataObj parkingDetail;
        /// <summary>
        /// Copy of TransactionHelper's current record, refreshed in RefreshParkingDetailView.
        /// onPaymentComplete replaces the backing field directly, so that write raises no change
        /// notification.
        /// </summary>
        public UserParkingDataObj ParkingDetail
        {
            get => parkingDetail;
            set => SetProperty(ref parkingDetail, value);
        }

        PaymentReturnObj _BasicPaymentDetail;
        /// <summary>
        /// Fee result from the server. Null means no fee is calculated yet. It is cleared by
        /// RefreshParkingDetailView and CancelCalculateBtnClicked, and SetExitDurationData rebuilds
        /// it for the receipt.
        /// </summary>
        public PaymentReturnObj BasicPaymentDetail
        {
            get => _BasicPaymentDetail;
            set => SetProperty(ref _BasicPaymentDetail, value);
        }

        ContentView _CurrentContentView;
        /// <summary>
        /// Replaced with a new view instance on every state change.
        /// </summary>
        public ContentView CurrentContentView
        {
            get => _CurrentContentView;
            set => SetProperty(ref _CurrentContentView, value);
        }

        ContentView _CurrentButtonView;
        /// <summary>
        /// Button view paired with CurrentContentView. Its type and constructor flags depend on the
        /// state.
        /// </summary>
        public ContentView CurrentButtonView
        {
            get => _CurrentButtonView;
            set => SetProperty(ref _CurrentButtonView, value);
        }

        bool _IsShowParkingRateView = true;
        /// <summary>
        /// False only in the receipt state. Every other state sets it back to true.
        /// </summary>
        public bool IsShowParkingRateView
        {
            get => _IsShowParkingRateView;
            set => SetProperty(ref _IsShowParkingRateView, value);
        }

        public string DisplayGateOut
        {
            get
            {
                // Shows "-" until an exit gate has been chosen.
                return exitObj?.device.name ?? "-";
            }
        }

        /// <summary>
        /// Drives the countdown after payment. The BasicEntryCountdown state starts it, and a
        /// successful casual exit stops it.
        /// </summary>
        public EvmeZa.Pages.ParkingInfo.ExitParkingTimerVM ExitLotTimerVM { get; set; } = new EvmeZa.Pages.ParkingInfo.ExitParkingTimerVM();


        public Command CalculateBtnCommand { get; private set; }
        public Command SPassExitBtnCommand { get; private set; }
        public Command ScanLPRPaymentQRBtnCommand { get; private set; }
        public Command PayNowBtnCommand { get; private set; }
        public Command CancelCalculateBtnCommand { get; private set; }
        public Command BasicExitBtnCommand { get; private set; }

        /// <summary>
        /// Wires each command to its handler. None of the commands has a CanExecute, so any guards
        /// live inside the handlers.
        /// </summary>
        public CurrentParkingInfoVM()
        {
            CalculateBtnCommand = new Command(CalculateBtnClicked);

            SPassExitBtnCommand = new Command(SPassExitBtnClicked);

            ScanLPRPaymentQRBtnCommand = new Command(ScanLPRPaymentQRBtnClicked);

            PayNowBtnCommand = new Command(PayNowBtnClicked);

            CancelCalculateBtnCommand = new Command(CancelCalculateBtnClicked);

            BasicExitBtnCommand = new Command(BasicExitBtnClicked);
        }

        /// <summary>
        /// Picks the screen state from the shared record. A paid record that is not season-pass
        /// parking goes to manual checkout, which shows either the countdown or the expiry
        /// handling. Otherwise the choice depends on the gate: no BLE gate gives NonBLEDefault,
        /// season-pass parking gives SeasonPassDefault, and anything else gives Default.
        /// </summary>
        public void RefreshParkingDetailView()
        {
            ParkingDetail = TransactionHelper.Instance.CurrentParkingDetail;

            // Cleared before branching, so HandleBasicManualCheckout always loads the stored
            // payment detail again instead of reusing an older fee.
            BasicPaymentDetail = null;

            // With no record, the current views are left as they were.
            if (ParkingDetail == null)
            {

            }
            else if (ParkingDetail.parkingEntryStatus == (int)ParkingEntryStatus.Paid && !ParkingDetail.IsSeasonPassParking())
            {
                HandleBasicManualCheckout();
            }
            else
            {
                // The field is the same object that was just assigned to ParkingDetail above.
                if (!parkingDetail.HasBLEGate)
                {
                    SetExitParkingMode(ParkingState.NonBLEDefault);
                }
                else if (parkingDetail.IsSeasonPassParking())
                {
                    SetExitParkingMode(ParkingState.SeasonPassDefault);
                }
                else
                {
                    SetExitParkingMode(ParkingState.Default);
                }
            }
        }

        /// <summary>
        /// Reloads the parking status on a background task. Success stores the result in the shared
        /// helper and re-runs RefreshParkingDetailView. NoRecordFound means the session is gone, so
        /// the helper is reset and the app returns to the main tabs. Any other code only hides the
        /// loading indicator.
        /// </summary>
        public void UpdateParkingDetail()
        {
            Task.Run(async () =>
            {
                ShowLoading.Invoke(true);
                var (userPassData, responseCode) = await TransactionHelper.Instance.APIService.GetParkingStatus();

                ShowLoading.Invoke(false);

                if (responseCode == HttpResultCode.Success)
                {
                    TransactionHelper.Instance.CurrentParkingDetail = userPassData;
                    RefreshParkingDetailView();
                }
                else if (responseCode == HttpResultCode.NoRecordFound)
                {
                    TransactionHelper.Instance.Reset();

                    // The surrounding code runs inside Task.Run, so the page switch is sent to the
                    // UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        App.Instance.SetMainTabbedPage(true);
                    });
                }
            });
        }

        /// <summary>
        /// Asks the server for the fee from timeIn to now. Code 0 with data deserializes the fee,
        /// formats it with the company's currency symbol, stores it, stamps the time and switches
        /// to BasicEntryCalculated. Code 0 without data, or NoRecordFound, reloads the status
        /// instead, which may move the screen to another state. A null response, any other code, or
        /// a parse exception shows the "no results found" alert.
        /// </summary>
        public async Task GetEntryBasicPaymentDetail()
        {
            bool showErrDialog = false;

            // The end time is the device's local time converted to the API format. A missing
            // holidayListId is sent as 0.
            var response = await TransactionHelper.Instance.APIService.GetPaymentDetail(parkingDetail.parkingEntriesId, parkingDetail.parkingRateId, parkingDetail.timeIn, TTDateTime.ConvertToAPIStr(DateTime.Now) ?? "", parkingDetail.holidayListId ?? 0, 0);
            if (response != null && response.Code == 0)
            {
                if (response.JsonData == null)
                {
                    UpdateParkingDetail();
                }
                else
                {
                    try
                    {
                        // Any exception from deserialization or SetupFeeData falls to the catch
                        // below and ends in the error alert.
                        PaymentReturnObj responseObj = Newtonsoft.Json.JsonConvert.DeserializeObject<PaymentReturnObj>(response.JsonData.ToString());

                        responseObj.SetupFeeData(parkingDetail.company.country.currencySymbol);

                        BasicPaymentDetail = responseObj;

                        // Stamped only after a successful parse, so the 60-second freshness window
                        // starts from real data.
                        lastUpdatePayment = DateTime.UtcNow;

                        SetExitParkingMode(ParkingState.BasicEntryCalculated);

                    } catch (Exception ex)
                    {
                        showErrDialog = true;
                        System.Console.WriteLine("CurrentParkingInfoVM GetEntryBasicPaymentDetail caught exception : " + ex.Message);
                    }
                }
            }
            else if (response != null && response.Code == (int)HttpResultCode.NoRecordFound)
            {
                UpdateParkingDetail();
            }
            else
            {
                showErrDialog = true;
            }

            // The caller may be on a background thread, so the alert is sent to the main thread.
            if (showErrDialog)
            {
                Device.BeginInvokeOnMainThread(() => {

                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("no_results_found"), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// Example: a fee fetched at 10:00:00 is still valid at 10:00:59 (59 &lt; 60). It is stale
        /// at 10:01:00, because 60 is not below 60.
        /// </summary>
        private bool IsPaymentDetailValid()
        {
            if (BasicPaymentDetail == null)
            {
                return false;
            }
            else
            {
                return (DateTime.UtcNow - lastUpdatePayment).TotalSeconds < 60;
            }
        }

        /// <summary>
        /// Fetches the fee in the background behind the loading indicator. On success,
        /// GetEntryBasicPaymentDetail itself switches the screen to the calculated view.
        /// </summary>
        public void CalculateBtnClicked()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            Task.Run(async () =>
            {
                ShowLoading.Invoke(true);

                await GetEntryBasicPaymentDetail();

                ShowLoading.Invoke(false);

                IsBusy = false;
            });

        }

        /// <summary>
        /// Reuses the fee if it is under 60 seconds old and fetches it again otherwise. A refetch
        /// also switches the view to BasicEntryCalculated. A channel with BLE2 entrance/exit then
        /// goes to the web payment. Any other channel opens the scanner for a payment QR.
        /// </summary>
        public void PayNowBtnClicked()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            Task.Run(async() =>
            {
                if (IsPaymentDetailValid())
                {

                }
                else
                {
                    ShowLoading.Invoke(true);

                    await GetEntryBasicPaymentDetail();

                    ShowLoading.Invoke(false);
                }

                if (parkingDetail?.channel?.HasBLE2EntranceExit() == true)
                {
                    // If the refetch failed, BasicPaymentDetail keeps its earlier value. When that
                    // value is null, only the error alert appears.
                    if (BasicPaymentDetail != null)
                        ShowPaymentWebview();
                }
                else
                {
                    // The scanner push must run on the UI thread because this code is inside
                    // Task.Run.
                    Device.BeginInvokeOnMainThread(() => ShowScannerPage(OnQRLPRPaymentScanned));
                }

                IsBusy = false;
            });
        }

        /// <summary>
        /// Opening the exit QR scanner requires Bluetooth to be on. On Android, it also requires
        /// the location permission and GPS to be enabled. If any check fails, an alert is shown
        /// instead.
        /// </summary>
        public void BasicExitBtnClicked()
        {
            if (TTBleHelper.Instance.BLE.IsOn)
            {
                if (CommonService.IsAndroid)
                {
                    if (CommonService.GetAppPermission(AppPermission.Location) != sPermissionStatus.Granted
                    || !TTLocationService.Instance.IsGPSEnable)
                    {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("location_access"), ResourceLoader.Instance.GetString("loc_desc_accessrequired"), TTAlertType.Alert);
                        return;
                    }
                }
                
                ShowScannerPage(OnQRExitScanned);
            }
            else
            {
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("ble_disabled"), TTAlertType.Alert);
            }
        }

        /// <summary>
        /// Season-pass exit. After the Bluetooth and location checks it loads the gate data, first
        /// with the final flag false. If the gate is not usable and the app is online, it loads
        /// again with the flag true. A still-unusable gate ends with an alert. Otherwise the exits
        /// are collected and either the plain scanner or the gate picker page opens.
        /// </summary>
        async void SPassExitBtnClicked()
        {
            if (!TTBleHelper.Instance.BLE.IsOn)
            {
                TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("ble_disabled"), TTAlertType.Alert);
                return;
            }
            if (CommonService.IsAndroid)
            {
                if (CommonService.GetAppPermission(AppPermission.Location) != sPermissionStatus.Granted 
                    || !TTLocationService.Instance.IsGPSEnable)
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("location_access"), ResourceLoader.Instance.GetString("loc_desc_accessrequired"), TTAlertType.Alert);
                    return;
                }
            }

            ShowLoading.Invoke(true);
            SPassLotGateData sParkingLot = await TTParkingLotHelper.Instance.GetSPGateExitData(parkingDetail.userSeasonPass, parkingDetail.parkingLotId, false);

            DateTime currentTime;

            // Offline mode falls back to device time. Online mode uses server time.
            if (App.IsOfflineMode)
            {
                currentTime = DateTime.Now;
            }
            else
            {
                currentTime = await TTDateTime.GetServerTime();
            }

            bool usable = TTParkingLotHelper.Instance.CheckSPGateUsable(sParkingLot, currentTime, checkSlot : false);

            if (!usable)
            {
                // The second lookup happens only online. Offline mode keeps the first result.
                if (!App.IsOfflineMode)
                {
                    sParkingLot = await TTParkingLotHelper.Instance.GetSPGateExitData(parkingDetail.userSeasonPass, parkingDetail.parkingLotId, true);

                    usable = TTParkingLotHelper.Instance.CheckSPGateUsable(sParkingLot, currentTime, checkSlot: false);
                }

                if (!usable)
                {
                    Device.BeginInvokeOnMainThread(() => {

                        // A pass with isBleAccess of 0 gets the "BLE access disabled" message.
                        // Every other unusable case gets the renew/expired message.
                        if (sParkingLot?.userSeasonPass?.isBleAccess == 0)
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_bleaccess_disabled"), TTAlertType.Alert);
                        }
                        else
                        {
                            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_renew_expired_spass"), TTAlertType.Alert);
                        }
                    });

                    // Hidden after dispatching the alert, on the same path as the early return.
                    ShowLoading.Invoke(false);
                    return;
                }
            }

            ShowLoading.Invoke(false);

            if (sParkingLot != null)
            {
                // The exit list is built only once and stored on the gate data object, so later
                // reads reuse it. It keeps entries of type 2 with device type 0 from all channels.
                if (sParkingLot.exits == null)
                {
                    sParkingLot.exits = new List<EntranceExitObj>();
                    foreach (var c in sParkingLot.channels)
                        foreach(var e in c.entranceExit)
                            if (e.type == 2 && e.device.deviceType == 0)
                            {
                                // Copies the owning channel's id onto each collected exit.
                                e.sChannelId = (int)c.channelId;
                                sParkingLot.exits.Add(e);
                            }   
                }

                // With no matching exits, the user scans a gate QR instead of choosing from a
                // list.
                if (sParkingLot.exits.Count == 0)
                {
                    ShowScannerPage(OnQRExitScanned);
                }
                else {
                    // The picker's callback stores the chosen gate and sends the season-pass exit
                    // directly. The QR callback is also passed in for scanning from the picker.
                    var spExitsPage = new SPassGateExitPage(parkingDetail, sParkingLot, OnQRExitScanned, (EntranceExitObj spExitObj) =>
                    {
                        exitObj = spExitObj;
                        SendSPExitLevel1();
                    });

                    await App.Instance.parkingDetailNavigationPage.PushAsync(spExitsPage, false);
                }
            }
            else
            {
                // With no gate data at all, the flow falls back to the plain exit QR scanner.
                ShowScannerPage(OnQRExitScanned);
            }
        }

        public void ScanLPRPaymentQRBtnClicked()
        {
            // Payment-only scan. OnQRLPRPaymentScanned ignores anything that is not a payment URL.
            ShowScannerPage(OnQRLPRPaymentScanned);
        }

        /// <summary>
        /// Discards the calculated fee and returns to the default state that
        /// RefreshParkingDetailView would pick for an unpaid record.
        /// </summary>
        public void CancelCalculateBtnClicked()
        {
            BasicPaymentDetail = null;

            SetExitParkingMode(!parkingDetail.HasBLEGate ? ParkingState.NonBLEDefault : parkingDetail.IsSeasonPassParking() ? ParkingState.SeasonPassDefault : ParkingState.Default);
        }

        /// <summary>
        /// Pushes the scanner page with the given result callback onto the parking navigation
        /// stack. Without camera permission it asks for it first and pushes the page only when
        /// permission is granted. After a denial, iOS asks again with no callback, and other
        /// platforms do nothing further.
        /// </summary>
        async void ShowScannerPage(Action<string> scannedAction)
        {
            var cameraPermission = CommonService.GetAppPermission(AppPermission.Camera);
            if (cameraPermission == sPermissionStatus.Granted)
            {
                await App.Instance.parkingDetailNavigationPage.PushAsync(new ScannerView(ResourceLoader.Instance.GetString("scan"), scannedAction, ResourceLoader.Instance.GetString("msg_scan_qr_exit")));
            }
            else
            {
                // The permission result may arrive off the UI thread, so the push inside it is
                // sent to the main thread.
                CommonService.RequestAppPermission(AppPermission.Camera, (result) =>
                {

                    if (result)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await App.Instance.parkingDetailNavigationPage.PushAsync(new ScannerView(ResourceLoader.Instance.GetString("scan"), scannedAction, ResourceLoader.Instance.GetString("msg_scan_qr_exit")));
                        });
                    }
                    else
                    {
                        if (CommonService.IsIOS)
                        {
                            CommonService.RequestAppPermission(AppPermission.Camera, null);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Requests a payment body for netPay and opens it in a popup web view that posts
        /// "encryptedData=" plus the returned content. onPaymentComplete receives the result.
        /// NoRecordFound reloads the parking status. Other failures open nothing.
        /// </summary>
        async void ShowPaymentWebview()
        {
            // Set before the request starts. onPaymentComplete clears it.
            App.Instance.IsWaitingParkingPayment = true;

            var (paymentObj, responseCode) = await TransactionHelper.Instance.APIService.GetPaymentRequestBody(parkingDetail.parkingEntriesId, BasicPaymentDetail.netPay);

            if (paymentObj != null && responseCode == 0)
            {
                var paymentWebview = new PaymentWebView(paymentObj.url, "encryptedData=" + paymentObj.content, paymentObj.invoiceId, onPaymentComplete);

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(paymentWebview);
            }
            else if (responseCode == (int)HttpResultCode.NoRecordFound)
            {
                UpdateParkingDetail();
            }
        }

        /// <summary>
        /// Handles a record that is already paid. With no exit deadline it does nothing. Before the
        /// deadline it loads the stored payment detail when none is held and shows the countdown.
        /// After the deadline it marks the transaction expired, which then refreshes the screen.
        /// </summary>
        async void HandleBasicManualCheckout()
        {
            var exitExpiredTime = ParkingDetail.ExitTimeOutOn();
            if (!exitExpiredTime.HasValue)
            {
                return;
            }

            // Example: with a deadline of 10:15, a time of 10:10 shows the countdown and a time of
            // 10:16 goes to expiry.
            if (exitExpiredTime >= DateTime.Now)
            {
                if (BasicPaymentDetail == null)
                {
                    BasicPaymentDetail = await TransactionHelper.Instance.APIService.GetExistedPaymentDetail(parkingDetail.parkingEntriesId, parkingDetail.company.country.currencySymbol);
                }

                SetExitParkingMode(ParkingState.BasicEntryCountdown);
            }
            else
            {
                UpdateExpiredTransaction(false);
            }
        }

        /// <summary>
        /// Called when the countdown reaches zero. It returns to the root page and marks the
        /// transaction expired.
        /// </summary>
        private void OnExitExpired()
        {
            Device.BeginInvokeOnMainThread(async () => {
                await App.Instance.parkingDetailNavigationPage.PopToRootAsync();
            });

            UpdateExpiredTransaction(false);
        }

        /// <summary>
        /// Asks the helper to close the expired transaction. Success refreshes the screen state.
        /// Failure shows a timeout dialog whose retry calls this method again. Exceptions are only
        /// logged.
        /// </summary>
        async void UpdateExpiredTransaction(bool isSeasonPass = false)
        {
            try
            {
                System.Console.WriteLine("Expired");
                ShowLoading.Invoke(true);
                bool result = await TransactionHelper.Instance.UpdateExpiredTransaction(isSeasonPass);
                ShowLoading.Invoke(false);

                if (result)
                {
                    RefreshParkingDetailView();
                }
                else
                {
                    ShowErrorDialog(() =>
                    {
                        UpdateExpiredTransaction(false);
                    });
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Closes the payment popup if one is open. On reported success it confirms the payment
        /// with the server, reloads the parking status and starts the exit countdown. On an
        /// unverified or failed payment it shows the payment-failed alert.
        /// </summary>
        async void onPaymentComplete(bool isSuccess)
        {
            App.Instance.IsWaitingParkingPayment = false;

            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            }

            if (isSuccess)
            {
                ShowLoading.Invoke(true);
                bool isVerified = await TransactionHelper.Instance.APIService.VerifyPaymentSuccess(parkingDetail, BasicPaymentDetail);

                if (isVerified)
                {
                    // If the reload returns null, the previous record is kept. The countdown reads
                    // paymentDate from this record, so the reload must finish before
                    // SetExitParkingMode.
                    parkingDetail = await TransactionHelper.Instance.GetParkingStatus() ?? parkingDetail;

                    SetExitParkingMode(ParkingState.BasicEntryCountdown);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => {
                        TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("payment"), ResourceLoader.Instance.GetString("payment_fail_msg"), TTAlertType.Alert);
                    });
                }

                ShowLoading.Invoke(false);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("payment"), ResourceLoader.Instance.GetString("payment_fail_msg"), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// A plain prefix match against the parking web site's Payment path.
        /// </summary>
        bool IsValidPaymentCode(string text)
        {
            return text.StartsWith(TTHttp.PARKINGWEB_URL + "Payment/");
        }

        (bool, string) IsValidParkingLotCode(string resultText)
        {
            // Decrypts the scanned text and splits it on '_'. It accepts only exactly six fields
            // where the first contains "PRK". For example, "PRKA_1_2_3_4_5" passes, and a
            // five-field string fails. A decryption exception returns (false, null).
            try
            {
                string odString = TTEncryption.Instance.TimeTecDecrypt(resultText);
                // Strips NUL characters so they do not stay in the last field.
                odString = odString.Replace("\0", string.Empty);

                string[] data = odString.Split('_');

                return (data.Length == 6 && data[0].Contains("PRK"), odString);
            }
            catch
            {
                return (false, null);
            }
        }

        /// <summary>
        /// Pops the scanner, then sorts the scan into three kinds. A parking-lot QR must match a
        /// device serial on this record's channel, be of type 2 and pass the casual-entrance check
        /// before the gate is unlocked over BLE2. A payment URL opens the web popup. Anything else
        /// gets the invalid-QR dialog.
        /// </summary>
        private void OnQRExitScanned(string resultText)
        {
            Device.BeginInvokeOnMainThread(async () => {
                await App.Instance.parkingDetailNavigationPage.PopToRootAsync();
            });

            var isValidQRCode = IsValidParkingLotCode(resultText);

            if (isValidQRCode.Item1)
            {
                ParkingQRObj QRObj = new ParkingQRObj(isValidQRCode.Item2);

                // Check matched Exit QR
                var exitEntrance =
                    parkingDetail.channel.entranceExit.Where(x => x.device.serialNo.Equals(QRObj.DeviceSerialNo))
                          .FirstOrDefault();

                // If casual entrance use is not allowed, the scan ends in the same denied dialog
                // as an unmatched device.
                bool usableExit = TransactionHelper.Instance.IsUseCasualEntrance();
                if (exitEntrance != null && usableExit)
                {
                    if (exitEntrance.type == 2)
                    {
                        exitObj = exitEntrance;

                        ShowLoading.Invoke(true);

                        // The loading indicator stays visible until OnBasicExitAction or one of
                        // the exit senders hides it.
                        TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.ble2, QRObj.MacAddress, OnBasicExitAction);
                    }
                    else
                    {
                        ShowWrongExitDialog();
                    }
                }
                else
                {
                    ShowDeniedDialog();
                }
            }
            else if (IsValidPaymentCode(resultText))
            {
                Device.BeginInvokeOnMainThread(() => {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new WebViewPopupPage(ResourceLoader.Instance.GetString("payment"), resultText), true);
                });
            }
            else
            {
                ShowInvalidQRDialog();
            }
        }

        /// <summary>
        /// Only payment URLs are acted on. Other scans are ignored without a message, and the
        /// scanner page is not popped here.
        /// </summary>
        private void OnQRLPRPaymentScanned(string resultText)
        {
            if (IsValidPaymentCode(resultText))
            {
                Device.BeginInvokeOnMainThread(() => {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new WebViewPopupPage(ResourceLoader.Instance.GetString("payment"), resultText), true);
                });
            }
        }

        /// <summary>
        /// BLE unlock callback. After an unlock, season-pass parking sends the season-pass exit and
        /// other parking sends the casual exit. A failed unlock hides the loading indicator and
        /// shows an alert.
        /// </summary>
        void OnBasicExitAction(bool isUnlocked, ConnectStatus status)
        {
            if(isUnlocked)
            {

                if (parkingDetail.IsSeasonPassParking())
                {
                    SendSPExitLevel1();
                }
                else
                {
                    SendCasualExit();
                }
            }
            else
            {
                ShowLoading.Invoke(false);

                Device.BeginInvokeOnMainThread(() => {

                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_unlock_failed"), TTAlertType.Alert);
                });
            }
        }

        /// <summary>
        /// Sends the level-1 exit for the chosen gate. On success it stops the countdown, resets
        /// the helper, shows the receipt and updates the unlock widget. On failure it offers a
        /// retry that repeats the call with the same exitObj.
        /// </summary>
        async void SendCasualExit()
        {
            // ConfigureAwait(false) lets the rest run on a pool thread. SetExitParkingMode sends
            // its own work to the main thread.
            bool success = await TransactionHelper.Instance.SendTxExitLvl1(exitObj.entranceExitId, false, 0).ConfigureAwait(false);
            ShowLoading.Invoke(false);

            if (success)
            {
                ExitLotTimerVM.StopTimer();
                TransactionHelper.Instance.Reset();
                SetExitParkingMode(ParkingState.BasicEntryReceipt);
                CommonService.systemInfo.UpdateUnlockWidget();
            }
            else
            {
                ShowErrorDialog(() => {
                    SendCasualExit();
                });
            }
        }

        async void SendSPExitLevel1()
        {
            // Seconds since entry, defaulting to 30 when timeIn is empty. Example: an entry at
            // 10:00:00 and an exit at 10:02:30 give 150. Convert.ToDateTime parses timeIn with the
            // current culture.
            double secondsDiff = string.IsNullOrEmpty(parkingDetail.timeIn) ? 30 : (DateTime.Now - Convert.ToDateTime(parkingDetail.timeIn)).TotalSeconds;
            bool success = await TransactionHelper.Instance.SendTxExitLvl1(exitObj.entranceExitId, true, Convert.ToInt32(secondsDiff) ).ConfigureAwait(false);

            ShowLoading.Invoke(false);

            if (success)
            {
                // Unlike the casual exit, this path does not stop ExitLotTimerVM.
                TransactionHelper.Instance.Reset();
                SetExitParkingMode(ParkingState.BasicEntryReceipt);
                CommonService.systemInfo.UpdateUnlockWidget();
            }
            else
            {
                ShowErrorDialog(() => {
                    SendSPExitLevel1();
                });
            }
        }

        /// <summary>
        /// All state changes run on the main thread, and each state builds fresh view instances.
        /// The receipt state first fills in the exit time and duration. The countdown state
        /// computes the remaining seconds from paymentDate plus the grace period.
        /// </summary>
        void SetExitParkingMode(ParkingState state)
        {
            Device.BeginInvokeOnMainThread(() => {

                CurrentParkingState = state;

                switch(state)
                {
                    case ParkingState.Default:
                        CurrentContentView = new ParkingInfo.Views.BasicEntryDefaultView();
                        CurrentButtonView = new ParkingInfo.Views.BasicEntryDefaultButtonView(false, true);
                        IsShowParkingRateView = true;
                        ShowLeftHeaderButton.Invoke(false);
                        break;
                    case ParkingState.NonBLEDefault:
                        CurrentContentView = new ParkingInfo.Views.BasicEntryDefaultView();
                        // Unlike the Default and SeasonPassDefault states, the first button flag
                        // here follows the record's season-pass status.
                        CurrentButtonView = new ParkingInfo.Views.BasicEntryDefaultButtonView(parkingDetail.IsSeasonPassParking(), false);
                        IsShowParkingRateView = true;
                        ShowLeftHeaderButton.Invoke(true);
                        break;
                    case ParkingState.SeasonPassDefault:
                        CurrentContentView = new ParkingInfo.Views.BasicEntryDefaultView();
                        CurrentButtonView = new ParkingInfo.Views.BasicEntryDefaultButtonView(true, true);
                        IsShowParkingRateView = true;
                        ShowLeftHeaderButton.Invoke(false);
                        break;
                    case ParkingState.BasicEntryCalculated:
                        CurrentContentView = new ParkingInfo.Views.BasicEntryCalculatedView();
                        // BasicPaymentDetail must be set before this state.
                        // GetEntryBasicPaymentDetail assigns it before switching.
                        CurrentButtonView = new ParkingInfo.Views.BasicEntryCalculatedButtonView(BasicPaymentDetail.IsFreeAccess);
                        IsShowParkingRateView = true;
                        ShowLeftHeaderButton.Invoke(false);
                        break;
                    case ParkingState.BasicEntryCountdown:
                        // The message's {0} is replaced with the grace period in minutes, which is
                        // 15 when unset.
                        ExitLotTimerVM.Description = ResourceLoader.Instance.GetString("payment_success_msg").Replace("{0}", $"{parkingDetail.exitGracePeriod ?? 15}");
                        CurrentContentView = new ParkingInfo.Views.BasicEntryCountDownView();
                        CurrentButtonView = new ParkingInfo.Views.BasicEntryCountDownButtonView();

                        // Example: paid at 10:00 with a 15-minute grace period and now 10:05, this
                        // gives 600 seconds. A passed deadline gives a negative value, which goes
                        // to the timer unchanged.
                        int secondsLeft = (int)(Convert.ToDateTime(ParkingDetail.paymentDate).AddMinutes(parkingDetail.exitGracePeriod ?? 15) - DateTime.Now).TotalSeconds;

                        ExitLotTimerVM.StartCountDown(secondsLeft, OnExitExpired);
                        IsShowParkingRateView = true;
                        ShowLeftHeaderButton.Invoke(false);
                        break;
                    case ParkingState.BasicEntryReceipt:
                        // Must run before the receipt views are created, so they see the exit time
                        // and duration.
                        SetExitDurationData();

                        CurrentContentView = new ParkingInfo.Views.BasicEntryReceiptView(parkingDetail.IsSeasonPassParking());
                        CurrentButtonView = new ParkingInfo.Views.BasicEntryReceiptButtonView();
                        IsShowParkingRateView = false;
                        ShowLeftHeaderButton.Invoke(true);
                        break;
                }
            });
        }

        /// <summary>
        /// With no fee record, as on a season-pass exit, it builds one with the current time and
        /// the duration rounded up to whole minutes. For example, an entry at 10:00:00 and now
        /// 10:30:10 give 30.17 minutes, which becomes 31. An existing fee record only gets a new
        /// outTime.
        /// </summary>
        void SetExitDurationData()
        {
            if(BasicPaymentDetail == null) {
                DateTime entryTime = Convert.ToDateTime(parkingDetail.timeIn);
                DateTime outTime = DateTime.Now;

                int parkingMinutes = (int)Math.Ceiling((outTime - entryTime).TotalMinutes);

                BasicPaymentDetail = new PaymentReturnObj {
                    outTime = outTime.ToString(),
                    parkingDurationMinutes = parkingMinutes,
                };

                BasicPaymentDetail.SetupOutTimeData();
            }
            else
            {
                BasicPaymentDetail.outTime = DateTime.Now.ToString();
                BasicPaymentDetail.SetupOutTimeData();
            }
        }


        /// <summary>
        /// Timeout dialog. The "try again" button is added only when a retry action is given, and
        /// it dismisses the dialog before running the action.
        /// </summary>
        void ShowErrorDialog(Action retryAction = null)
        {
            var internetDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("request_timeout"), ResourceLoader.Instance.GetString("request_timeout_msg"), true, true);
            if (retryAction != null)
            {
                internetDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("tryagain"), TTAlertButtonType.Default, () =>
                {
                    internetDialog.Dismiss();
                    retryAction?.Invoke();
                }));
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                internetDialog.Show();
            });
        }

        void ShowWrongExitDialog()
        {
            // Shown when the scanned gate belongs to this channel but is not of type 2.
            var dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_wrong_exit_qr"), true, true);
            Device.BeginInvokeOnMainThread(() =>
            {
                dialog.Show();
            });
        }

        void ShowDeniedDialog()
        {
            // Shown when no device on the channel matches the scan, or when casual entrance use is
            // not allowed.
            var dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_parkinglot_access_denied"), true, true);
            Device.BeginInvokeOnMainThread(() =>
            {
                dialog.Show();
            });
        }

        void ShowInvalidQRDialog()
        {
            // Shown when the scan is neither a parking-lot code nor a payment URL.
            var dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("invalid_qr_code"), ResourceLoader.Instance.GetString("msg_invalid_qr_code"), true, true);
            Device.BeginInvokeOnMainThread(() =>
            {
                dialog.Show();
            });
        }

        /// <summary>
        /// Sends a level-1 exit for GetDebugExitID directly, with no QR scan or BLE unlock.
        /// Season-pass parking sends a fixed elapsed value of 100. Success resets the helper and
        /// returns to the main tabs. Failure shows the timeout dialog, and an exception shows its
        /// message and stack trace.
        /// </summary>
        public void DebugExit()
        {
            Task.Run(async () =>
            {
                try
                {
                    ShowLoading.Invoke(true);
                    int exitId = parkingDetail.GetDebugExitID();

                    bool success = false;

                    if (parkingDetail.IsSeasonPassParking())
                    {
                        success = await TransactionHelper.Instance.SendTxExitLvl1(exitId, true, 100);
                    }
                    else
                    {
                        success = await TransactionHelper.Instance.SendTxExitLvl1(exitId, false, 0);
                    }

                    ShowLoading.Invoke(false);

                    if (success)
                    {
                        TransactionHelper.Instance.Reset();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            App.Instance.SetMainTabbedPage(true);
                        });
                    }
                    else
                    {
                        var internetDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("request_timeout"), ResourceLoader.Instance.GetString("request_timeout_msg"), true, true);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            internetDialog.Show();
                        });
                    }

                }
                catch (Exception ex)
                {
                    var exceptionDialog = new TTAlertBox_Dialog("Exception caught", ex.Message + "\n" + ex.StackTrace, true, true);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        exceptionDialog.Show();
                    });
                }
            });
        }
    }
}
