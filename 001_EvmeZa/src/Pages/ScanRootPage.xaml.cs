/*
 * Shows the season-pass gate entrances for a chosen parking lot and opens a selected gate over
 * Bluetooth LE, then records the entry. Lot data is loaded through TTParkingLotHelper into
 * SPGateData, and SetParkingLot picks sParkingLot. The sParkingLot setter runs UpdatePassInfo,
 * which builds the entrance list, the single-button state, the inactive flag and the pass card. A
 * gate tap, from the list or the single button, stores sGate and parkingData and starts
 * UnlockBleDevice. Its callback OnUnlockAction then calls UpdateTransaction, which sends the entry
 * and moves to the parking detail page. Bluetooth state events show or hide the Bluetooth prompt
 * while the page is visible, and the scanner page opens when there are no lots.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using EvmeZa.UI.Popup;
using Rg.Plugins.Popup.Services;
using Plugin.BLE;
using Plugin.BLE.Abstractions.EventArgs;

namespace EvmeZa.Pages
{
    public partial class ScanRootPage : ContentPage
    {
        /// <summary>
        /// Latest list of season-pass lots from the helper. The login message, OnAppearingFunc and
        /// pull-to-refresh replace it, and the lot picker takes its choices from it.
        /// </summary>
        private SPassLotGateList SPGateData;
        /// <summary>
        /// Built just before each unlock starts, and read later by UpdateTransaction once the
        /// unlock callback reports success.
        /// </summary>
        private SelectedParkingData parkingData;
        /// <summary>
        /// The entrance being unlocked. OnUnlockAction turns it green or red, and UpdateTransaction
        /// sends its entranceExitId.
        /// </summary>
        private EntranceExitObj sGate;
        private bool _IsStackBluetoothVisible = false;
        public bool IsStackBluetoothVisible { get { return _IsStackBluetoothVisible; } set { _IsStackBluetoothVisible = value; OnPropertyChanged("IsStackBluetoothVisible"); } }

        private bool _IsSingleButtonVisible = false;
        public bool IsSingleButtonVisible { get { return _IsSingleButtonVisible; } set { _IsSingleButtonVisible = value; OnPropertyChanged("IsSingleButtonVisible"); } }

        private GatePassInfo _sPassInfo;
        public GatePassInfo sPassInfo { get { return _sPassInfo; } set { _sPassInfo = value; OnPropertyChanged("sPassInfo"); } }

        private EntranceExitObj _sSingleEntrance;
        public EntranceExitObj sSingleEntrance
        {
            get { return _sSingleEntrance; }
            // A non-null value means UpdatePassInfo found exactly one entrance, so the single gate
            // button is shown whenever this is set.
            set { _sSingleEntrance = value; IsSingleButtonVisible = (value != null); OnPropertyChanged("sSingleEntrance"); }
        }

        private bool _IsPassInactive = false;
        /// <summary>
        /// Both gate tap handlers read the backing field and ignore taps while this is true.
        /// </summary>
        public bool IsPassInactive { get { return _IsPassInactive; } set { _IsPassInactive = value; OnPropertyChanged("IsPassInactive"); } }

        private bool _IsRefreshing = false;
        public bool IsRefreshing { get { return _IsRefreshing; } set { _IsRefreshing = value; OnPropertyChanged("IsRefreshing"); } }

        private SPassLotGateData _sParkingLot;
        public SPassLotGateData sParkingLot
        {
            get { return _sParkingLot; }
            // UpdatePassInfo runs before the change notification. Because it is async void, the
            // part after its await finishes only after sParkingLot has already been announced.
            set { _sParkingLot = value; UpdatePassInfo();  OnPropertyChanged("sParkingLot"); }
        }

        public ScanRootPage()
        {
            InitializeComponent();
            // Sets up the loading overlay that the IsLoading assignments below switch on and off.
            GridMain.InitLoader();
            
            lblMsgRequireBLE.SetBinding(Label.TextProperty, new Binding("[aicb_msg_require_bluetooth]", BindingMode.OneWay, null, null, null, ResourceLoader.Instance));
            LblTurnOnBLE.SetBinding(Label.TextProperty, new Binding("[aicb_msg_turnon_bluetooth]", BindingMode.OneWay, null, null, null, ResourceLoader.Instance));

            var isBleOn = CrossBluetoothLE.Current.IsOn;
            // First subscription. OnAppearing removes and re-adds the handler, so it stays
            // registered only once.
            TTBleHelper.Instance.BLE.StateChanged += BLE_StateChanged;

            // With no token yet, the page waits for the login message. The handler unsubscribes
            // itself on the first delivery, so a later login message does not reload again. The
            // load uses forced refresh (true).
            if (SettingInfo.token == null)
            {
                MessagingCenter.Subscribe<App, bool>(this, Constants.APP_DONELOGIN_MSG, async (page, message) =>
                {
                    MessagingCenter.Unsubscribe<App, bool>(this, Constants.APP_DONELOGIN_MSG);
                    GridMain.IsLoading = true;
                    SPGateData = await TTParkingLotHelper.Instance.GetSPGateParkingLotDataAsync(true);
                    // The lot selection and loader change run on the main thread because they
                    // touch bound UI.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SetParkingLot();
                        GridMain.IsLoading = false;
                    });
                });
            }
        }

        /// <summary>
        /// Called from OnAppearing without being awaited. Inside a lot, it only shows
        /// StackInParkingLot and picks the title ("entry" if any season-pass lot exists, otherwise
        /// "scan"), and the loaded list is not stored. Outside a lot, it reloads SPGateData and
        /// refreshes the Bluetooth prompt.
        /// </summary>
        public async void OnAppearingFunc()
        {
            if (TransactionHelper.Instance.IsCurrentInParkingLot)
            {
                StackInParkingLot.IsVisible = true;
                var res = await TTParkingLotHelper.Instance.GetSPGateParkingLotDataAsync(false);
                if (res != null && res.Count > 0)
                {
                    HeaderBar.Title = ResourceLoader.Instance.GetString("entry");
                }
                else
                {
                    HeaderBar.Title = ResourceLoader.Instance.GetString("scan");
                }
            }
            else
            {
                StackInParkingLot.IsVisible = false;
                // The title follows the selected lot's name through a binding on this page, so
                // choosing a lot in the picker updates the title by itself.
                HeaderBar.SetBinding(HeaderBarView.TitleProperty, new Binding("sParkingLot.parkingLotName", BindingMode.OneWay, null, null, null, this));

                GridMain.IsLoading = true;
                SPGateData = await TTParkingLotHelper.Instance.GetSPGateParkingLotDataAsync(false);
                SetParkingLot();
                GridMain.IsLoading = false;

                // The prompt is hidden only when BLE is on and permission is granted. For example,
                // BLE on with permission denied still shows the prompt.
                var permission = CommonService.GetAppPermission(AppPermission.Bluetooth);
                if (TTBleHelper.Instance.BLE.IsOn && permission == sPermissionStatus.Granted)
                {
                    IsStackBluetoothVisible = false;
                }
                else
                {
                    LblTurnOnBLE.SetBinding(Label.TextProperty, new Binding("[aicb_msg_turnon_bluetooth]", BindingMode.OneWay, null, null, null, ResourceLoader.Instance));
                    IsStackBluetoothVisible = true;
                }
            }
            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Removing before adding keeps a single subscription. The constructor already added
            // one, and without the removal every appearance would add another handler.
            TTBleHelper.Instance.BLE.StateChanged -= BLE_StateChanged;
            TTBleHelper.Instance.BLE.StateChanged += BLE_StateChanged;
            OnAppearingFunc();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Detaching stops a hidden page from reacting to Bluetooth changes. OnAppearing
            // attaches it again.
            TTBleHelper.Instance.BLE.StateChanged -= BLE_StateChanged;
        }

        /// <summary>
        /// After a reload, keeps the user's lot when an entry with the same parkingLotId and
        /// seasonPassId is still in the list. Otherwise it falls back to the first entry, and each
        /// assignment reruns UpdatePassInfo.
        /// </summary>
        private void SetParkingLot()
        {
            if (SPGateData != null && SPGateData.Count > 0)
            {
                if (sParkingLot != null)
                {
                    var temp = SPGateData.FirstOrDefault(x => x.parkingLotId == sParkingLot.parkingLotId && x.userSeasonPass.seasonPassId == sParkingLot.userSeasonPass.seasonPassId);
                    if (temp != null)
                    {
                        sParkingLot = temp;
                    }
                    else
                    {
                        sParkingLot = SPGateData[0];
                    }
                }
                else
                {
                    sParkingLot = SPGateData[0];
                }

                // The title dropdown only makes sense when the list has another lot to switch to,
                // which matches the Count > 1 check in HeaderBar_OnTitleTapped.
                if (SPGateData.Count > 1)
                {
                    HeaderBar.IsShowTitleDropDown = true;
                }
                else
                {
                    HeaderBar.IsShowTitleDropDown = false;
                }
            }
            else
            {
                // A null or empty lot list leaves nothing to show here, so the QR scanner page is
                // opened instead.
                Device.BeginInvokeOnMainThread(() =>
                {
                    InitCamera();
                });
            }
        }

        private async void UpdatePassInfo()
        {
            if (_sParkingLot != null)
            {
                // The entrance list is worked out once per lot object and cached on it. A lot
                // object that comes back from a reload has no list yet and is filtered again.
                if (_sParkingLot.entrances == null)
                {
                    // filter entrances from channels
                    _sParkingLot.entrances = new System.Collections.Generic.List<EntranceExitObj>();
                    foreach (var c in _sParkingLot.channels)
                    {
                        // Keeps channels below level 2 and, within them, entrances with type 1 on
                        // deviceType 0. Each kept entrance records its channel id so
                        // GetBtnPageParkingData can find the channel again.
                        if (c.level < 2)
                        {
                            foreach (var e in c.entranceExit)
                            {
                                if (e.type == 1 && e.device.deviceType == 0)
                                {
                                    e.sChannelId = c.channelId.Value;
                                    _sParkingLot.entrances.Add(e);
                                }
                            }
                        }
                    }
                }
                    
                // For example, one filtered entrance shows the single button for it, while zero or
                // two or more set null and leave the list to the collection view.
                sSingleEntrance = (_sParkingLot.entrances.Count == 1) ? _sParkingLot.entrances[0] : null;

                DateTime currentUtcTime;

                // Usability is checked against server time when online and against device UTC time
                // in offline mode.
                if (!App.IsOfflineMode)
                {
                    currentUtcTime = await TTDateTime.GetServerTime();
                }
                else
                {
                    currentUtcTime = DateTime.UtcNow;
                }

                // The helper's result is negated, so a lot the helper rejects marks the pass
                // inactive and blocks gate taps.
                IsPassInactive = !TTParkingLotHelper.Instance.CheckSPGateUsable(_sParkingLot, currentUtcTime, true, true);

                // Only the header text depends on isBleAccess. A value of 0 explains that BLE
                // access is disabled, and any other value uses the inactive-pass text.
                if (_sParkingLot.userSeasonPass.isBleAccess == 0)
                {
                    lblAlertHeader.SetBinding(Label.TextProperty, new Binding() { Path = "[msg_bleaccess_disabled]", Source = ResourceLoader.Instance });
                }
                else
                {
                    lblAlertHeader.SetBinding(Label.TextProperty, new Binding() { Path = "[season_pass_inactive]", Source = ResourceLoader.Instance });
                }
                

                // The pass card is built once per lot object. When the app language changes, only
                // the expiry text and the stored language are rebuilt. A missing expiry shows "-",
                // and a formatting result of null shows an empty string.
                if (_sParkingLot.gatePassInfo == null)
                {
                    GatePassInfo gate_info = new GatePassInfo()
                    {
                        language = SettingInfo.Language,
                        buildingName = _sParkingLot.building.buildingName,
                        passName = _sParkingLot.userSeasonPass.parkingRateName,
                        expiredDate = sParkingLot.userSeasonPass.expiredDate,
                        passExpiredDate = (!string.IsNullOrEmpty(sParkingLot.userSeasonPass.expiredDate)) ? (TTDateTime.getFullDate(TTDateTime.UTCtoLocal(sParkingLot.userSeasonPass.expiredDate), false) ?? "") : "-",
                    };
                    if (sParkingLot.passRateSetting != null)
                    {
                        // effectiveOn holds comma-separated codes: "0" to "6" highlight Sunday to
                        // Saturday, and "7" sets hasHoliday. For example, "1,2,7" highlights
                        // Monday and Tuesday and sets hasHoliday. Tokens are compared exactly as
                        // they are, so a value such as "1, 2" leaves " 2" unmatched.
                        var daysArr = sParkingLot.passRateSetting.effectiveOn.Split(',');
                        foreach (var day in daysArr)
                        {
                            switch (day)
                            {
                                case "0":
                                    gate_info.cSun = ColorExt.HeaderStartColor;
                                    break;
                                case "1":
                                    gate_info.cMon = ColorExt.HeaderStartColor;
                                    break;
                                case "2":
                                    gate_info.cTue = ColorExt.HeaderStartColor;
                                    break;
                                case "3":
                                    gate_info.cWed = ColorExt.HeaderStartColor;
                                    break;
                                case "4":
                                    gate_info.cThu = ColorExt.HeaderStartColor;
                                    break;
                                case "5":
                                    gate_info.cFri = ColorExt.HeaderStartColor;
                                    break;
                                case "6":
                                    gate_info.cSat = ColorExt.HeaderStartColor;
                                    break;
                                case "7":
                                    gate_info.hasHoliday = true;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    _sParkingLot.gatePassInfo = gate_info;
                }
                else if (!_sParkingLot.gatePassInfo.language.Equals(SettingInfo.Language))
                {
                    _sParkingLot.gatePassInfo.passExpiredDate = (!string.IsNullOrEmpty(_sParkingLot.userSeasonPass.expiredDate)) ? (TTDateTime.getFullDate(TTDateTime.UTCtoLocal(_sParkingLot.userSeasonPass.expiredDate), false) ?? "") : "-";
                    _sParkingLot.gatePassInfo.language = SettingInfo.Language;
                }

                // Assigned last so the bound card sees the finished object.
                sPassInfo = _sParkingLot.gatePassInfo;
            }
        }

        private void InitCamera()
        {
            // The scanner is pushed only when this page is the only page on the stack. This way a
            // repeated Scan tap or empty reload does not push a second scanner on top of one
            // already open.
            if (Navigation.NavigationStack.Count == 1)
            {
                Navigation.PushAsync(new ParkingScannerPage(), false);
            }
        }

        private void ShowEntryFailDialog(ParkingLotErrorStatus Status)
        {
            // Title and message start at the generic defaults. Any status not listed below, such
            // as noLotData, keeps them.
            string message = ResourceLoader.Instance.GetString("msg_parkinglot_access_denied");
            string title = ResourceLoader.Instance.GetString("alert");
            switch (Status)
            {
                case ParkingLotErrorStatus.SeasonPassWrongLot:
                    message = ResourceLoader.Instance.GetString("msg_parkinglot_access_denied");
                    break;
                case ParkingLotErrorStatus.SeasonPassExpired:
                    message = ResourceLoader.Instance.GetString("msg_renew_expired_spass");
                    break;
                case ParkingLotErrorStatus.tooFar:
                    message = ResourceLoader.Instance.GetString("msg_parkinglot_outrange");
                    break;
                case ParkingLotErrorStatus.SeasonPassOnly:
                    message = ResourceLoader.Instance.GetString("msg_parkinglot_access_denied");
                    break;
                case ParkingLotErrorStatus.invalidAccessTime:
                    title = ResourceLoader.Instance.GetString("invalid_access");
                    // The current local time is put into the message's {0} placeholder.
                    message = ResourceLoader.Instance.GetString("invalid_access_time_msg").Replace("{0}", TTDateTime.getDisplayDate(DateTime.Now.ToString(),false));
                    break;
                case ParkingLotErrorStatus.wrongEntrance:
                    message = ResourceLoader.Instance.GetString("msg_wrong_entrance_qr");
                    break;
                case ParkingLotErrorStatus.GPSoff:
                    title = ResourceLoader.Instance.GetString("location_access");
                    message = ResourceLoader.Instance.GetString("aicb_loc_desc_accessrequired");
                    break;
            }
            var invalidGateEntryPassDialog = new TTAlertBox_Dialog(title, message, true, true, TTAlertType.Alert);
            Device.BeginInvokeOnMainThread(() =>
            {
                invalidGateEntryPassDialog.Show(false);
            });
        }

        /// <summary>
        /// Unlock callback. On success the loader stays on, because UpdateTransaction clears it
        /// after the entry is sent. On failure it is cleared here.
        /// </summary>
        private void OnUnlockAction(bool isUnlocked, ConnectStatus connectStatus)
        {
            if (isUnlocked)
            {
                sGate.TurnGreen();
                UpdateTransaction();
            }
            else
            {
                Console.WriteLine(string.Format("Error Code = {0}", connectStatus));
                sGate.TurnRed();
                GridMain.IsLoading = false;
                // A missing Bluetooth permission opens the permission dialog. Every other failure
                // shows a generic unlock-failed alert with an OK button.
                if (connectStatus == ConnectStatus.noPermission)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TTAlertBox_Dialog.GetPermissionDialog(AppPermission.Bluetooth, false).Show(false);
                    });
                }
                else
                {
                    var errorDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_unlock_failed"), true, true, TTAlertType.Alert);
                    errorDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("ok"), TTAlertButtonType.Default, () => { errorDialog.Dismiss(); }, null));
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        errorDialog.Show(false);
                    });
                }
            }
        }

        /// <summary>
        /// Sends the entry for the stored parkingData and sGate. A false result and an exception
        /// both show the same timeout dialog, whose retry button calls this method again and turns
        /// the loader back on.
        /// </summary>
        private async void UpdateTransaction()
        {
            try
            {
                bool isSuccess = await TransactionHelper.Instance.SendTxEntryLevel1(parkingData, sGate.entranceExitId);
                System.Console.WriteLine("transaction is " + isSuccess);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (isSuccess)
                    {
                        // show successful
                        GridMain.IsLoading = false;

                        // On success the app moves to the parking detail page, and the unlock
                        // widget is refreshed.
                        App.Instance.SetParkingDetailNavigationPage();
                        CommonService.systemInfo.UpdateUnlockWidget();
                    }
                    else
                    {
                        TTAlertBox_Dialog internetDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("request_timeout"), ResourceLoader.Instance.GetString("request_timeout_msg"), true, true, TTAlertType.Alert);
                        internetDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("tryagain"), TTAlertButtonType.Default, () => { internetDialog.Dismiss(); UpdateTransaction(); GridMain.IsLoading = true; }, null));
                        internetDialog.Show(false);
                    }
                });
            }
            catch (Exception e)
            {
                System.Console.WriteLine("transaction failed " + e?.ToString());
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog internetDialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("request_timeout"), ResourceLoader.Instance.GetString("request_timeout_msg"), true, true, TTAlertType.Alert);
                    internetDialog.AddButton(new TTAlertButton(ResourceLoader.Instance.GetString("tryagain"), TTAlertButtonType.Default, () => { internetDialog.Dismiss(); UpdateTransaction(); GridMain.IsLoading = true; }, null));
                    internetDialog.Show(false);
                });
            }
        }

        /// <summary>
        /// Builds the data needed to send the entry from the selected lot and the tapped gate's
        /// channel. Any exception while doing so returns null, and both callers report that as
        /// noLotData.
        /// </summary>
        private SelectedParkingData GetBtnPageParkingData()
        {
            try
            {
                // find the channel of the entrance selected
                var entrance_channel = sParkingLot.channels.FirstOrDefault(x => x.channelId == sGate.sChannelId);
                SelectedParkingData parkingData = new SelectedParkingData()
                {
                    ParkingBuilding = sParkingLot.building,
                    UserSeasonPass = sParkingLot.userSeasonPass,
                    AllNestedChannel = sParkingLot.channels,
                    sChannel = entrance_channel
                };
                // ParkingBuilding is the same object as sParkingLot.building. Setting
                // currentParkingLot here is what gives the next line a value to read.
                parkingData.ParkingBuilding.currentParkingLot = parkingData.ParkingBuilding.parkingLot.FirstOrDefault(x => x.parkingLotId == sParkingLot.parkingLotId);
                if (sParkingLot.building.currentParkingLot.nestedParking != null)
                {
                    // Nested parking is matched on the gate's channel id. If there is no match,
                    // NestedParking is null.
                    NsParkingObj nsParking = sParkingLot.building.currentParkingLot.nestedParking.FirstOrDefault(x => x.channelId == sGate.sChannelId);
                    parkingData.NestedParking = nsParking;
                }

                return parkingData;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Off shows the prompt. On hides it only when permission is granted. Any other state
        /// leaves it unchanged.
        /// </summary>
        private void BLE_StateChanged(object sender, BluetoothStateChangedArgs e)
        {
            if (e.NewState == Plugin.BLE.Abstractions.Contracts.BluetoothState.Off)
            {
                IsStackBluetoothVisible = true;
            }
            else if(e.NewState == Plugin.BLE.Abstractions.Contracts.BluetoothState.On)
            {
                var permission = CommonService.GetAppPermission(AppPermission.Bluetooth);
                if (permission == sPermissionStatus.Granted)
                {
                    IsStackBluetoothVisible = false;
                }
            }
        }

        private void TurnOnBLE_Clicked(object sender, EventArgs e)
        {
            // On Android, BLE is enabled directly when permission is granted, and the permission
            // dialog is shown otherwise. On iOS the app settings are opened. On any other platform
            // nothing happens.
            if (CommonService.IsAndroid)
            {
                var permission = CommonService.GetAppPermission(AppPermission.Bluetooth);
                if (permission == sPermissionStatus.Granted)
                {
                    TTBleHelper.EnableBle();
                }
                else
                {
                    TTAlertBox_Dialog.GetPermissionDialog(AppPermission.Bluetooth, false).Show(false);
                }
            }
            else if (CommonService.IsIOS)
            {
                CommonService.systemInfo.openAppSettings();
            }
        }

        private void cvGateButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection.Count > 0)
            {
                // When the pass is inactive, the selection is cleared and nothing is unlocked.
                if (_IsPassInactive) // only enable selection when pass is active
                {
                    cvGateButton.SelectedItem = null;
                    return;
                }
                sGate = (EntranceExitObj)e.CurrentSelection[0];
                // Clearing the selection lets the same gate be tapped again, since
                // SelectionChanged fires only on a change. The cleared selection raises the event
                // again with no items, which the Count > 0 check ignores.
                cvGateButton.SelectedItem = null;

                // On Android an unlock needs both location permission and GPS turned on. Otherwise
                // the location dialog is shown.
                if (CommonService.IsAndroid) // check gps on
                {
                    var grant_info = CommonService.GetAppPermission(AppPermission.Location);
                    if (grant_info != sPermissionStatus.Granted || !TTLocationService.Instance.IsGPSEnable)
                    {
                        ShowEntryFailDialog(ParkingLotErrorStatus.GPSoff);
                        return;
                    }
                }

                parkingData = GetBtnPageParkingData();
                if (parkingData != null)
                {
                    GridMain.IsLoading = true;
                    // Starts a ble2 unlock at the gate device's MAC address. The result arrives in
                    // OnUnlockAction.
                    TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.ble2, sGate.device.macAddress, OnUnlockAction, false);
                }
                else
                {
                    ShowEntryFailDialog(ParkingLotErrorStatus.noLotData);
                }
            }
        }

        private void HeaderBar_OnTitleTapped(object sender, EventArgs e)
        {
            // The picker opens only when there is more than one lot and no BtnPageLotPicker is
            // already on the popup stack. It lists every lot/pass pair except the current one.
            // Choosing one closes the picker and assigns sParkingLot, which reruns UpdatePassInfo.
            if (SPGateData != null && SPGateData.Count > 1)
            {
                if (!PopupNavigation.Instance.PopupStack.Any(x => x.GetType() == typeof(EvmeZa.UI.Popup.BtnPageLotPicker)))
                {
                    var lotList = SPGateData.Where(x => x.parkingLotId != sParkingLot.parkingLotId || x.userSeasonPass.seasonPassId != sParkingLot.userSeasonPass.seasonPassId).ToList();
                    BtnPageLotPicker lotPicker = new BtnPageLotPicker(lotList, (sLot) =>
                    {
                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(false);
                        sParkingLot = sLot;
                    });
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(lotPicker, false);
                }
            }
        }

        private void Scan_Tapped(object sender, EventArgs e)
        {
            // Opens the scanner, but only when this page is the root of the navigation stack.
            InitCamera();
        }

        private async void RefreshView_Refreshing(object sender, EventArgs e)
        {
            // The pull indicator is reset at once, and the page's own loader shows progress
            // instead. Unlike OnAppearingFunc, this load forces a refresh (true).
            IsRefreshing = false;
            GridMain.IsLoading = true;
            SPGateData = await TTParkingLotHelper.Instance.GetSPGateParkingLotDataAsync(true);
            SetParkingLot();
            GridMain.IsLoading = false;
        }

        private void SingleGateBtn_Tapped(object sender, EventArgs e)
        {
            // Follows the same steps as cvGateButton_SelectionChanged, but uses the single
            // entrance instead of a list selection.
            if (_IsPassInactive) // only enable selection when pass is active
                return;

            sGate = sSingleEntrance;

            if (CommonService.IsAndroid) // check gps on
            {
                var grant_info = CommonService.GetAppPermission(AppPermission.Location);
                if (grant_info != sPermissionStatus.Granted || !TTLocationService.Instance.IsGPSEnable)
                {
                    ShowEntryFailDialog(ParkingLotErrorStatus.GPSoff);
                    return;
                }
            }

            parkingData = GetBtnPageParkingData();
            if (parkingData != null)
            {
                GridMain.IsLoading = true;
                TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.ble2, sGate.device.macAddress, OnUnlockAction, false);
            }
            else
            {
                ShowEntryFailDialog(ParkingLotErrorStatus.noLotData);
            }
        }

        private void BtnShowParkingDetail_Clicked(object sender, EventArgs e)
        {
            // Goes straight to the parking detail page, the same page a successful entry leads to.
            App.Instance.SetParkingDetailNavigationPage();
        }
    }
}
