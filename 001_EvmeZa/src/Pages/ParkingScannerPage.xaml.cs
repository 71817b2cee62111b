/*
 * A Xamarin.Forms page that scans a QR code at a parking gate and opens the gate's device over
 * Bluetooth. The camera scanner only runs while Bluetooth is on and permitted, and camera
 * permission is granted; otherwise a panel asking the user to turn on Bluetooth is shown. A
 * detected code is either a payment URL, which opens in a web popup, or an encrypted six-part
 * parking code. For a parking code the page checks location, fetches the lot data, matches the
 * gate device by serial number, unlocks it, records the entry transaction and then moves to the
 * parking detail screen. The hasResult flag stops further detections until a dialog closes, the
 * popup is popped or the unlock ends.
 */
using Plugin.BLE.Abstractions.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParkingScannerPage : ContentPage
    {
        /// <summary>
        /// hasResult is set on the first handled detection so that repeated reads of the same code
        /// are ignored. isHasGateData records whether gate parking lot data was returned; it drives
        /// the header's right button and the back button.
        /// </summary>
        bool hasResult = false, isHasGateData;
        private string resultTestStr;
        private ParkingQRObj QRObj;
        private SelectedParkingData parkingInOutData;
        private bool isSkipOnAppearing = true;
        /// <summary>
        /// Recreated on every OnAppearingFunc call and cancelled in OnDisappearing. The token is
        /// only passed to Task.Run, so cancelling stops a gate check that has not started yet but
        /// does not interrupt one already running.
        /// </summary>
        private CancellationTokenSource tcsGateDataChecking = new CancellationTokenSource();
        /// <summary>
        /// Read by BLE_StateChanged on iOS, so the camera is only restarted when Bluetooth comes
        /// back on while this page is shown.
        /// </summary>
        private bool isPageDisplaying;

        #region Properties
        /// <summary>
        /// The four bool properties below store the value and raise PropertyChanged with their own
        /// name, so bound views update. InitCamera sets the first three together to show and start
        /// the scanner.
        /// </summary>
        private bool _IsScannerVisible;
        public bool IsScannerVisible
        {
            get
            {
                return _IsScannerVisible;
            }
            set
            {
                _IsScannerVisible = value;
                OnPropertyChanged("IsScannerVisible");
            }
        }

        private bool _IsScanning;
        public bool IsScanning
        {
            get
            {
                return _IsScanning;
            }
            set
            {
                _IsScanning = value;
                OnPropertyChanged("IsScanning");
            }
        }

        public bool _IsCapturing;
        public bool IsCapturing
        {
            get
            {
                return _IsCapturing;
            }
            set
            {
                _IsCapturing = value;
                OnPropertyChanged("IsCapturing");
            }
        }

        private bool _IsStackBluetoothVisible;
        public bool IsStackBluetoothVisible
        {
            get
            {
                return _IsStackBluetoothVisible;
            }
            set
            {
                _IsStackBluetoothVisible = value;
                OnPropertyChanged("IsStackBluetoothVisible");
            }
        }
        #endregion

        public ParkingScannerPage()
        {
            InitializeComponent();

            GridMain.InitLoader();

            // Also subscribed in OnAppearing, which removes the handler before adding it, so the
            // handler is attached at most once.
            TTBleHelper.Instance.BLE.StateChanged += BLE_StateChanged;
            SetupView();
        }

        private async void SetupView()
        {
            // The scanner frame is a square sized from the screen width, for example 400 gives 400
            // * 3.5 / 5 = 280 on Android and 400 * 3 / 5 = 240 on iOS.
            double width = CommonService.GetScreenWidth() * (CommonService.IsAndroid ? 3.5 : 3) / 5;
            GridScannerFrame.HeightRequest = width;
            ScannerFrameColumn.Width = width;
            LblMsgRequireBLE.SetBinding(Label.TextProperty, new Binding("[fenlalor_msg_require_bluetooth]", source: ResourceLoader.Instance));
            LblTurnOnBLE.SetBinding(Label.TextProperty, new Binding("[fenlalor_msg_turnon_bluetooth]", source: ResourceLoader.Instance));

            // async void: the header button is set only after this await returns, so the page may
            // first appear with the button set from XAML.
            var gateListNullable = await TTParkingLotHelper.Instance.GetSPGateParkingLotDataAsync(false);
            isHasGateData = gateListNullable != null && gateListNullable.Count > 0;

            if (isHasGateData)
            {
                HeaderBar.RightButtonType = HeaderButtonEnum.GateIcon;
            }
            else
            {
                HeaderBar.RightButtonType = HeaderButtonEnum.None;
            }
        }

        #region Camera
        /// <summary>
        /// With permission already granted the scanner starts at once; otherwise the same three
        /// flags are set in the permission callback. On iOS a denial triggers a second request,
        /// made without a callback.
        /// </summary>
        private void InitCamera()
        {
            var permissionStatus = CommonService.GetAppPermission(AppPermission.Camera);

            if (permissionStatus == sPermissionStatus.Granted)
            {
                IsScannerVisible = true;
                IsScanning = true;
                IsCapturing = true;
            }
            else
            {
                CommonService.RequestAppPermission(AppPermission.Camera, result =>
                {
                    if (result)
                    {
                        IsScannerVisible = true;
                        IsScanning = true;
                        IsCapturing = true;
                    }
                    else if (CommonService.IsIOS)
                        CommonService.RequestAppPermission(AppPermission.Camera);
                });
            }
        }
        #endregion

        /// <summary>
        /// Returning true consumes the hardware back press, so back is blocked when there is no
        /// gate data and handled normally when gate data exists.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return !isHasGateData;
        }

        /// <summary>
        /// Public so it can be run outside OnAppearing; it does the gate data refresh and the
        /// Bluetooth check without touching the event subscription.
        /// </summary>
        public void OnAppearingFunc()
        {

            tcsGateDataChecking = new CancellationTokenSource();
            //Detect new gate access
            if (!App.IsOfflineMode)
            {
                // Skipped in offline mode; the result is read on a worker thread, so the header is
                // updated through BeginInvokeOnMainThread.
                Task.Run((async () => {
                    var gateListNullable = await TTParkingLotHelper.Instance.GetSPGateParkingLotDataAsync(true);
                    isHasGateData = gateListNullable != null && gateListNullable.Count > 0;

                    if (isHasGateData)
                    {
                        Device.BeginInvokeOnMainThread(() => HeaderBar.RightButtonType = HeaderButtonEnum.GateIcon);
                    }
                    else {
                        Device.BeginInvokeOnMainThread(() => HeaderBar.RightButtonType = HeaderButtonEnum.None);
                    }
                }),tcsGateDataChecking.Token);
            }

            var bluetoothStatus = CommonService.GetAppPermission(AppPermission.Bluetooth);

            // The camera starts only when Bluetooth is both on and permitted; either condition
            // failing shows the Bluetooth panel and leaves the scanner flags as they are.
            if (TTBleHelper.Instance.BLE.IsOn && bluetoothStatus == sPermissionStatus.Granted)
            {
                IsStackBluetoothVisible = false;
                InitCamera();
                
            }
            else
            {
                IsStackBluetoothVisible = true;
            }

        }
        protected override void OnAppearing()
        {
            isPageDisplaying = true;
            base.OnAppearing();
            TTBleHelper.Instance.BLE.StateChanged -= BLE_StateChanged;
            TTBleHelper.Instance.BLE.StateChanged += BLE_StateChanged;

            // While a permission request is in progress, the gate refresh and scanner start are
            // skipped; the event subscription above still happens.
            if (CommonService.isRequestingPermission)
                return;

            OnAppearingFunc();

        }

        protected override void OnDisappearing()
        {
            // Clears the display flag before stopping the scanner so a Bluetooth state change
            // arriving now will not restart the camera on iOS.
            isPageDisplaying = false;
            IsScanning = false;
            IsCapturing = false;
            IsScannerVisible = false;
            tcsGateDataChecking.Cancel();
            TTBleHelper.Instance.BLE.StateChanged -= BLE_StateChanged;
            base.OnDisappearing();

        }

        private void startScanning()
        {
            IsScanning = true;
        }

        private void stopScanning()
        {
            IsScanning = false;
        }

        private async void CamScanner_OnDetected(object sender, string resultText)
        {
            // Returns before hasResult is set, so a code read while Bluetooth is off is dropped
            // and the next read is still handled.
            if (!TTBleHelper.Instance.BLE.IsOn) return;

            if (!hasResult)
            {
                hasResult = true;

                stopScanning();

                // Codes starting with the parking web base URL plus "Payment/" are treated as
                // payment links and skip decryption.
                bool IsWebUrl = resultText.StartsWith(TTHttp.PARKINGWEB_URL + "Payment/"), isParkingQR = false;
                var decyptValue = "";
                if (!IsWebUrl)
                {
                    try
                    {
                        decyptValue = TTEncryption.Instance.WelbeRixDecrypt(resultText);
                        // Decryption can leave NUL padding at the end, which would corrupt the
                        // last of the six parts.
                        decyptValue = decyptValue.Replace("\0", string.Empty); //Remove Trailing Zero
                        var decryptionArr = decyptValue.Split('_');
                        // A parking code must split on '_' into exactly six parts with "PRK" in
                        // the first, for example "PRK1_a_b_c_d_e". Any decryption error counts as
                        // not a parking code.
                        isParkingQR = (decryptionArr.Length == 6) && decryptionArr[0].Contains("PRK");
                    }
                    catch
                    {
                        isParkingQR = false;
                    }
                }

                if (isParkingQR)
                {

                    // Entry needs location permission and GPS on; without them the GPS dialog is
                    // shown and its close handler resumes scanning.
                    if (CommonService.GetAppPermission(AppPermission.Location) != sPermissionStatus.Granted || !TTLocationService.Instance.IsGPSEnable)
                    {
                        ShowEntryFailDialog(ParkingLotErrorStatus.GPSoff);
                        return;
                    }

                    resultTestStr = decyptValue;
                    // QRObj must be set before GetEntranceExit, which matches devices against its
                    // DeviceSerialNo.
                    QRObj = new ParkingQRObj(decyptValue);
                    
                    try
                    {
                        SelectedParkingDataWithStatus returnObj = await TTParkingLotHelper.Instance.GetParkingLotData(QRObj.BuildingId, QRObj.CompanyId, QRObj.ParkingLotId, QRObj.DeviceSerialNo);

                        if (returnObj.Status == ParkingLotErrorStatus.none)
                        {
                            EntranceExitObj entranceExit = GetEntranceExit(returnObj.LotReturnObj);

                            // A null result means no entrance/exit in the channel has the scanned
                            // device serial number.
                            if (entranceExit == null || entranceExit.type == 2) //Type (0 = Entrance & Exit, 1 = Entrance, 2 = Exit)
                            {
                                ShowEntryFailDialog(ParkingLotErrorStatus.wrongEntrance);
                                return;
                            }

                            // Kept for UpdateTransaction, which runs after the Bluetooth unlock
                            // callback.
                            parkingInOutData = returnObj.LotReturnObj;

                            GridMain.IsLoading = true;
                            // hasResult stays true and the loader stays visible until
                            // OnUnlockAction reports the outcome.
                            TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.ble2, QRObj.MacAddress, OnUnlockAction, false);
                        }
                        else
                        {
                            ShowEntryFailDialog(returnObj.Status);
                        }
                    }
                    catch (Exception err)
                    {
                        // In live builds a generic denied dialog is shown and its close handler
                        // restarts scanning; otherwise the exception text is shown in an alert and
                        // scanning restarts once it is dismissed.
                        hasResult = false;
                        if (SettingInfo.isLive)
                        {
                            ShowEntryFailDialog(ParkingLotErrorStatus.denied);
                            return;
                        }

                        Device.BeginInvokeOnMainThread(async () => { await DisplayAlert("Exception", err.Message + " Trace : " + err.StackTrace, "cancel"); startScanning(); });
                    }
                }
                else if (IsWebUrl) // if URL
                {
                    // The handler is attached before the push so the pop is not missed; it
                    // detaches itself when the payment popup closes.
                    PopupNavigation.Instance.Popped += WebViewPopup_Popped;
                    Device.BeginInvokeOnMainThread(async () => {
                        await PopupNavigation.Instance.PushAsync(new WebViewPopupPage(ResourceLoader.Instance.GetString("payment"), resultText));
                    });
                }
                else
                {
                    // Unrecognised codes show an alert whose close handler clears hasResult and
                    // resumes scanning.
                    TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("invalid_qr_code"), ResourceLoader.Instance.GetString("msg_invalid_qr_code"), true, true, TTAlertType.Alert);
                    dialog.CloseHandler = () =>
                    {
                        hasResult = false;
                        startScanning();
                    };
                    Device.BeginInvokeOnMainThread(() => dialog.Show());
                }
            }
        }

        private void WebViewPopup_Popped(object sender, PopupNavigationEventArgs e)
        {
            // Pops of other popup types are ignored and leave the handler attached.
            if (e.Page.GetType() == typeof(WebViewPopupPage))
            {
                PopupNavigation.Instance.Popped -= WebViewPopup_Popped;
                hasResult = false;
                startScanning();
            }
        }


        /// <summary>
        /// Statuses without a case, including denied, keep the default access denied message and
        /// alert title. For invalidAccessTime the "{0}" placeholder is filled with the current date
        /// as formatted by TTDateTime.
        /// </summary>
        private void ShowEntryFailDialog(ParkingLotErrorStatus Status)
        {
            string msg = ResourceLoader.Instance.GetString("msg_parkinglot_access_denied");
            string title = ResourceLoader.Instance.GetString("alert");
            switch (Status)
            {
                case ParkingLotErrorStatus.SeasonPassWrongLot:
                    msg = ResourceLoader.Instance.GetString("msg_parkinglot_access_denied");
                    break;
                case ParkingLotErrorStatus.SeasonPassExpired:
                    msg = ResourceLoader.Instance.GetString("msg_renew_expired_spass");
                    break;
                case ParkingLotErrorStatus.tooFar:
                    msg = ResourceLoader.Instance.GetString("msg_parkinglot_outrange");
                    break;
                case ParkingLotErrorStatus.SeasonPassOnly:
                    msg = ResourceLoader.Instance.GetString("msg_parkinglot_access_denied");
                    break;
                case ParkingLotErrorStatus.invalidAccessTime:
                    title = ResourceLoader.Instance.GetString("invalid_access");
                    msg =  ResourceLoader.Instance.GetString("invalid_access_time_msg").Replace("{0}", TTDateTime.getDisplayDate(DateTime.Now.ToString(), false));
                    break;
                case ParkingLotErrorStatus.wrongEntrance:
                    msg = ResourceLoader.Instance.GetString("msg_wrong_entrance_qr");
                    break;
                case ParkingLotErrorStatus.GPSoff:
                    title = ResourceLoader.Instance.GetString("location_access");
                    msg = ResourceLoader.Instance.GetString("fenlalor_loc_desc_accessrequired");
                    break;
            }

            TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(title, msg, true, true, TTAlertType.Alert);
            // Every message shown here resumes scanning on close, which is how the lot check
            // failures in CamScanner_OnDetected get back to scanning.
            dialog.CloseHandler = () =>
            {
                hasResult = false;
                startScanning();
            };
            Device.BeginInvokeOnMainThread(() => dialog.Show());
        }

        /// <summary>
        /// On success hasResult is cleared before the transaction is sent. On failure the loader is
        /// hidden; a noPermission status shows the Bluetooth permission dialog and does not restart
        /// scanning, while any other status shows a retry alert.
        /// </summary>
        private void OnUnlockAction(bool isUnlocked, ConnectStatus connectStatus)
        {
            if (isUnlocked)
            {
                hasResult = false;
                UpdateTransaction();
            }
            else
            {
                Console.WriteLine("Error Code = " + connectStatus);
                GridMain.IsLoading = false;
                if (connectStatus == ConnectStatus.noPermission)
                {
                    Device.BeginInvokeOnMainThread(() => { TTAlertBox_Dialog.GetPermissionDialog(AppPermission.Bluetooth, false).Show(); });
                }
                else
                {
                    TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_unlock_failed"), true, true, TTAlertType.Alert);
                    // Both the OK button and closing the dialog clear hasResult and restart
                    // scanning.
                    dialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("ok"), TTAlertButtonType.Default, () =>
                    {
                        dialog.Dismiss();
                        hasResult = false;
                        startScanning();
                    }));
                    dialog.CloseHandler = () =>
                    {
                        hasResult = false;
                        startScanning();
                    };
                    Device.BeginInvokeOnMainThread(() => dialog.Show());
                }
            }
        }

        private async void UpdateTransaction()
        {
            try
            {
                // The entrance/exit is looked up again from the stored lot data and QRObj, so both
                // must still hold the values from the scan that started the unlock.
                EntranceExitObj entranceExit = GetEntranceExit(parkingInOutData);

                var tx = TransactionHelper.Instance.SendTxEntryLevel1(parkingInOutData, entranceExit.entranceExitId);
                bool isSuccess = await tx;

                GridMain.IsLoading = false;
                Console.WriteLine("transaction is " + isSuccess);

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (isSuccess)
                    {
                        // On success the camera is stopped and this page removed before switching
                        // to the parking detail navigation, then the unlock widget is refreshed.
                        IsScanning = false;
                        IsCapturing = false;
                        Navigation.RemovePage(this);
                        App.Instance.SetParkingDetailNavigationPage();

                        var sysInfo = CommonService.systemInfo;
                        sysInfo.UpdateUnlockWidget();
                    }
                    else
                    {
                        GridMain.IsLoading = false;
                        TTAlertBox_Dialog internetDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("request_timeout"), ResourceLoader.Instance.GetString("request_timeout_msg"), true, true, TTAlertType.Alert);
                      
                        // Try again dismisses the dialog, calls UpdateTransaction again and shows
                        // the loader; the dialog has no other button that restarts scanning.
                        internetDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("tryagain"), TTAlertButtonType.Default, () => {
                            internetDialog.Dismiss();
                            UpdateTransaction();
                            GridMain.IsLoading = true;
                        }));

                        internetDialog.Show();

                    }
                });
            }
            catch (Exception ex)
            {
                // Any exception, including a lookup returning null, hides the loader and resumes
                // scanning on the main thread.
                Console.WriteLine(ex.Message + ex.Source + ex.StackTrace);
                Device.BeginInvokeOnMainThread(() => { GridMain.IsLoading = false; hasResult = false; startScanning(); });
            }

        }

        /// <summary>
        /// Lots without nested parking search the single sChannel; nested lots first pick the
        /// channel whose channelId equals NestedParking.channelId. Either way the first
        /// entrance/exit whose device serial equals the scanned serial is returned, or null if none
        /// matches.
        /// </summary>
        private EntranceExitObj GetEntranceExit(SelectedParkingData parkingInOutData)
        {
            if (parkingInOutData.NestedParking == null)
            {
                var channel = parkingInOutData.sChannel;
                var entranceExit = channel.entranceExit.Where(x => x.device.serialNo == QRObj.DeviceSerialNo).FirstOrDefault();

                return entranceExit;
            }
            else
            {
                var nestedChannel = parkingInOutData.AllNestedChannel.Where(x => x.channelId == parkingInOutData.NestedParking.channelId).FirstOrDefault();

                var entranceExit = nestedChannel.entranceExit.Where(x => x.device.serialNo == QRObj.DeviceSerialNo).FirstOrDefault();

                return entranceExit;
            }
        }
        #region Turn on BLE Stack

        private void BLE_StateChanged(object sender, Plugin.BLE.Abstractions.EventArgs.BluetoothStateChangedArgs e)
        {
            // Bluetooth going off hides and stops the scanner, shows the Bluetooth panel and
            // removes the gate button.
            if (e.NewState == BluetoothState.Off)
            {
                IsStackBluetoothVisible = true;
                IsScannerVisible = false;
                IsScanning = false;
                IsCapturing = false;
                HeaderBar.RightButtonType = HeaderButtonEnum.None;
            }
            else if (e.NewState == BluetoothState.On)
            {
                var permissionResult = CommonService.GetAppPermission(AppPermission.Bluetooth);
                if (permissionResult == sPermissionStatus.Granted)
                {
                    IsStackBluetoothVisible = false;
                    // The camera restarts on Android only while the app is in the foreground and
                    // on iOS only while this page is displayed; the gate button returns only if
                    // gate data was found.
                    if (Device.RuntimePlatform == "Android" && !App.IsInBackground) InitCamera();
                    else if (Device.RuntimePlatform == "iOS" && isPageDisplaying) InitCamera();

                    if (isHasGateData) HeaderBar.RightButtonType = HeaderButtonEnum.GateIcon;
                }

            }
        }

        private void TurnOnBLE_Clicked(object sender, EventArgs e)
        {
            // Android turns Bluetooth on through the helper; iOS opens the app settings.
            if (CommonService.IsAndroid)
            {
                TTBleHelper.EnableBle();
            }
            else if (CommonService.IsIOS)
            {
                CommonService.systemInfo.openAppSettings();
            }
        }

        private async void HeaderBar_OnRightBtnTapped(object sender, EventArgs e)
        {
            // The gate button returns to the root page without animation.
            await Navigation.PopToRootAsync(false);
        }
        #endregion
    }
}
