/*
 * Lets a season-pass holder open a car-park gate over Bluetooth, either by picking an exit from
 * the page or by scanning a QR code. Assigning the lot data builds and caches the pass summary and
 * the valid days shown on the page. When there is no lot data, the page goes straight to the
 * scanner. A gate choice is stored in sGate, and CheckSPGate matches it against the level-1 and
 * nested-level gates in ParkingDetail. It then picks a ScanActionType and asks TTBleHelper to
 * unlock the device. OnUnlockAction later reads the same sGate and uScanAction, so both must be
 * set before each unlock call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;

namespace EvmeZa.Pages
{
    public partial class SPGateExitPage : ContentPage
    {
        #region Member

        /// <summary>
        /// The gate the driver chose. CheckSPGate replaces it with the matching gate object from
        /// ParkingDetail before unlocking, and OnUnlockAction colours it by the result.
        /// </summary>
        private Object.EntranceExitObj sGate;

        /// <summary>
        /// These four flags are read only by SetupUI, to choose between the entry and exit header.
        /// </summary>
        private bool IsEnterLv2;
        private bool hasLevel2EntryRecord;
        private bool hasLevel2ExitRecord;
        private bool isNestedParking;

        /// <summary>
        /// The kind of movement the current unlock stands for. It is set just before each unlock
        /// and passed to OnSPGateExitAction when the unlock succeeds.
        /// </summary>
        ScanActionType uScanAction;

        private UserParkingDataObj ParkingDetail;

        /// <summary>
        /// Invoked only after a successful unlock, with the action type and the unlocked gate.
        /// </summary>
        private Action<ScanActionType, EntranceExitObj> OnSPGateExitAction;

        /// <summary>
        /// Handed to every ScannerView this page pushes, so scanned text goes to the caller and not
        /// back through CheckSPGate.
        /// </summary>
        private Action<string> OnQRScanned;

        public bool IsSingleButtonVisible
        {
            get { return _IsSingleButtonVisible; }
            set
            {
                _IsSingleButtonVisible = value;
                OnPropertyChanged(nameof(IsSingleButtonVisible));
            }
        }

        public GatePassInfo sPassInfo
        {
            get { return _sPassInfo; }
            set
            {
                _sPassInfo = value;
                OnPropertyChanged(nameof(sPassInfo));
            }
        }

        /// <summary>
        /// The setter also drives IsSingleButtonVisible, so the single-gate button shows exactly
        /// when a single exit has been stored.
        /// </summary>
        public EntranceExitObj sSingleEntrance
        {
            get { return _sSingleEntrance; }
            set
            {
                _sSingleEntrance = value;
                IsSingleButtonVisible = value != null;
                OnPropertyChanged(nameof(sSingleEntrance));
            }
        }

        /// <summary>
        /// The setter runs UpdatePassInfo before raising the change, so assigning null here opens
        /// the scanner.
        /// </summary>
        public SPassLotGateData sParkingLot
        {
            get { return _sParkingLot; }
            set
            {
                _sParkingLot = value;
                UpdatePassInfo();
                OnPropertyChanged(nameof(sParkingLot));
            }
        }

        private bool _IsSingleButtonVisible;
        private GatePassInfo _sPassInfo;
        private EntranceExitObj _sSingleEntrance;
        private SPassLotGateData _sParkingLot;

        #endregion

        /// <summary>
        /// ParkingDetail must be assigned before sParkingLot, because the sParkingLot setter reads
        /// ParkingDetail.userSeasonPass. GridMain and the header labels exist only after
        /// InitializeComponent, so the loader and SetupUI come last.
        /// </summary>
        public SPGateExitPage(UserParkingDataObj parkingDetail, SPassLotGateData sParkingLotData, Action<string> onQRScanned, Action<ScanActionType, EntranceExitObj> onSPGateExitAction, bool isNestedGate, bool hasEntryLv2, bool hasExitLv2, bool isNestlv2Entry)
        {
            ParkingDetail = parkingDetail;
            OnQRScanned = onQRScanned;
            OnSPGateExitAction = onSPGateExitAction;
            sParkingLot = sParkingLotData;
            isNestedParking = isNestedGate;
            hasLevel2EntryRecord = hasEntryLv2;
            hasLevel2ExitRecord = hasExitLv2;
            IsEnterLv2 = isNestlv2Entry;

            InitializeComponent();
            GridMain.InitLoader();
            SetupUI();
        }

        private void SetupUI()
        {
            // Shows the entry header only when the car park is nested, there is no level-2 entry
            // or exit record, and the level-2 entry flag is set. Every other combination shows the
            // exit header.
            if (isNestedParking && !hasLevel2EntryRecord && !hasLevel2ExitRecord && IsEnterLv2)
            {
                lblCvHeader.Text = ResourceLoader.Instance.GetString("entry");
                lblGsHeader.Text = ResourceLoader.Instance.GetString("entry");
                ImgCvHeader.Source = ImageExt.Icon_In;
                ImgGsHeader.Source = ImageExt.Icon_In;
            }
            else
            {
                lblCvHeader.Text = ResourceLoader.Instance.GetString("exit");
                lblGsHeader.Text = ResourceLoader.Instance.GetString("exit");
                ImgCvHeader.Source = ImageExt.Icon_Out;
                ImgGsHeader.Source = ImageExt.Icon_Out;
            }

            HeaderBar.Title = ParkingDetail.parkingLotName;
        }

        /// <summary>
        /// Pushes the scanner once camera permission is held, or after a granted request. Both
        /// paths push on the main thread.
        /// </summary>
        private void InitCamera()
        {
            sPermissionStatus permission = CommonService.GetAppPermission(AppPermission.Camera);
            if (permission == sPermissionStatus.Granted)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The push happens only when the stack holds exactly two pages. A second tap
                    // while the scanner is already on top, making three pages, therefore pushes
                    // nothing.
                    if (Navigation.NavigationStack.Count == 2)
                    {
                        Navigation.PushAsync(new ScannerView(ResourceLoader.Instance.GetString("scan"), OnQRScanned, ResourceLoader.Instance.GetString("msg_scan_qr_exit"), ScannerClosedHandler), false);
                    }
                });
            }
            else
            {
                CommonService.RequestAppPermission(AppPermission.Camera, (bool result) =>
                {
                    if (result)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (Navigation.NavigationStack.Count == 2)
                            {
                                Navigation.PushAsync(new ScannerView(ResourceLoader.Instance.GetString("scan"), OnQRScanned, ResourceLoader.Instance.GetString("msg_scan_qr_exit"), ScannerClosedHandler), false);
                            }
                        });
                    }
                    else
                    {
                        // After a denied request, iOS asks once more with no callback, so the
                        // scanner is not opened from that second request.
                        if (CommonService.IsIOS)
                        {
                            CommonService.RequestAppPermission(AppPermission.Camera, null);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Runs when the scanner closes. Without lot data, the page was opened only to scan, so it
        /// returns to the root. Otherwise it pops the scanner, but only when the scanner is the
        /// third page.
        /// </summary>
        private void ScannerClosedHandler()
        {
            if (sParkingLot == null)
            {
                Navigation.PopToRootAsync(false);
            }
            else if (Navigation.NavigationStack.Count == 3)
            {
                Navigation.PopAsync(false);
            }
        }

        private void UpdatePassInfo()
        {
            if (_sParkingLot != null) {
                // Exactly one exit fills sSingleEntrance and shows the single button. Zero or
                // several exits set it to null and hide the button.
                sSingleEntrance = _sParkingLot.exits.Count == 1 ? _sParkingLot.exits[0] : null;

                // The summary is built once and stored on the lot object. Assigning the same
                // object again reuses it and skips the rebuild.
                if (_sParkingLot.gatePassInfo == null)
                {
                    var passInfo = new GatePassInfo()
                    {
                        buildingName = _sParkingLot.building.buildingName,
                        passName = ParkingDetail.userSeasonPass.parkingRateName,
                        expiredDate = sParkingLot.userSeasonPass.expiredDate
                    };
                    // A non-empty expiry string is formatted as a full date, or shown as "" if the
                    // formatter returns null. A null or empty expiry is shown as "-".
                    passInfo.passExpiredDate = !string.IsNullOrEmpty(sParkingLot.userSeasonPass.expiredDate) ? TTDateTime.getFullDate(TTDateTime.UTCtoLocal(sParkingLot.userSeasonPass.expiredDate), false) ?? "" : "-";

                    if (sParkingLot.passRateSetting != null)
                    {
                        // effectiveOn is a comma list where "0" to "6" are Sunday to Saturday and
                        // "7" marks holidays. For "1,3,7", Monday and Wednesday are coloured and
                        // hasHoliday is set. Any other token, including one with spaces such as "
                        // 3", is ignored.
                        string[] days = sParkingLot.passRateSetting.effectiveOn.Split(',');
                        foreach (string day in days)
                        {
                            switch (day)
                            {
                                case "0":
                                    passInfo.cSun = ColorExt.HeaderStartColor;
                                    break;
                                case "1":
                                    passInfo.cMon = ColorExt.HeaderStartColor;
                                    break;
                                case "2":
                                    passInfo.cTue = ColorExt.HeaderStartColor;
                                    break;
                                case "3":
                                    passInfo.cWed = ColorExt.HeaderStartColor;
                                    break;
                                case "4":
                                    passInfo.cThu = ColorExt.HeaderStartColor;
                                    break;
                                case "5":
                                    passInfo.cFri = ColorExt.HeaderStartColor;
                                    break;
                                case "6":
                                    passInfo.cSat = ColorExt.HeaderStartColor;
                                    break;
                                case "7":
                                    passInfo.hasHoliday = true;
                                    break;
                            }
                        }
                    }

                    _sParkingLot.gatePassInfo = passInfo;
                }

                sPassInfo = _sParkingLot.gatePassInfo;
            }
            else
            {
                // With no lot data there are no gates to list, so scanning is the only way on.
                InitCamera();
            }
        }

        /// <summary>
        /// Called by TTBleHelper with the unlock result. On success, the loader is not cleared
        /// here, because the page is popped to the root instead. The caller's action is invoked
        /// right after the pop is queued.
        /// </summary>
        private void OnUnlockAction(bool isUnlocked, ConnectStatus connectStatus)
        {
            if (isUnlocked)
            {
                sGate.TurnGreen();

                Device.BeginInvokeOnMainThread(() => { _ = Navigation.PopToRootAsync(false); });
                OnSPGateExitAction?.Invoke(uScanAction, sGate);
            }
            else
            {
                sGate.TurnRed();

                // The loader is cleared only on failure, so the driver can pick another gate.
                GridMain.IsLoading = false;
                Device.BeginInvokeOnMainThread(() => { TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_unlock_failed"), TTAlertType.Alert); });
            }
        }

        private void CheckSPGate()
        {
            // Looks for a level-1 gate with the same serial number and device id as the chosen
            // one.
            EntranceExitObj entranceExit = ParkingDetail.channel.entranceExit.Where(x => x.device.serialNo.Equals(sGate.device.serialNo) && x.device.deviceId == sGate.device.deviceId).FirstOrDefault();

            List<EntranceExitObj> arrEntranceExit = new List<EntranceExitObj>();
            if (ParkingDetail.nestedParkingDetails != null)
            {
                foreach (ChannelObj channel in ParkingDetail.nestedParkingDetails.channel)
                {
                    foreach (EntranceExitObj entrance in channel.entranceExit)
                    {
                        // A nested gate does not carry its channel, so the channel id is copied
                        // onto it. This lets the gate be matched to its nestedParking entry later.
                        // A null channel id becomes 0.
                        entrance.sChannelId = channel.channelId ?? default(int);
                        arrEntranceExit.Add(entrance);
                    }
                }
            }
            EntranceExitObj entranceExitLevel2 = arrEntranceExit.Where(x => x.device.serialNo.Equals(sGate.device.serialNo) && x.device.deviceId == sGate.device.deviceId).FirstOrDefault();

            bool isEntryUnlockAllow = TransactionHelper.Instance.IsUseCasualEntrance();
            bool isEntryLevel2UnlockAllow = TransactionHelper.Instance.IsUseNestedEntrance();

            // A level-1 match is checked first. If it matches but casual-entrance use is not
            // allowed, control falls through to the nested match. Type 2 gates are unlocked as
            // exits, and a type 1 gate is only ever unlocked as a level-2 entry.
            if (entranceExit != null && isEntryUnlockAllow)
            {
                // While the driver is still inside the nested level, a level-1 gate is refused.
                if (TransactionHelper.Instance.InNestedParking())
                {
                    ShowDeniedDialog();
                    return;
                }

                if (entranceExit.type == 2)
                {
                    sGate = entranceExit;
                    uScanAction = ScanActionType.ExitLevel1;
                    GridMain.IsLoading = true;
                    TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.ble2, sGate.device.macAddress, OnUnlockAction, false);
                }
                else
                {
                    ShowWrongExitDialog();
                }
            }
            else if (entranceExitLevel2 != null)
            {
                if (isEntryLevel2UnlockAllow)
                {
                    bool isInNested = TransactionHelper.Instance.InNestedParking();

                    var nestedParkingObj = ParkingDetail.nestedParkingDetails.nestedParking.Where(x => x.channelId == entranceExitLevel2.sChannelId).FirstOrDefault();
                    // A nested gate whose entry has sequence 1 counts as a level-1 exit and opens
                    // only when the driver is not inside the nested level.
                    if (nestedParkingObj.sequence == 1)
                    {
                        if (!isInNested && entranceExitLevel2.type == 2)
                        {
                            sGate = entranceExitLevel2;
                            uScanAction = ScanActionType.ExitLevel1;
                            GridMain.IsLoading = true;
                            TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.ble2, sGate.device.macAddress, OnUnlockAction, false);
                        }
                        else
                        {
                            ShowWrongExitDialog();
                        }
                    }
                    else
                    {
                        // Gates with any other sequence belong to the inner level. Inside it, a
                        // type 2 gate is an ExitLevel2. Outside it with no nested record, a type 1
                        // gate is an EntryLevel2. For example, outside the level with a record and
                        // a type 1 gate, the driver gets the denied dialog and not the wrong-exit
                        // one.
                        bool isHasRecord = TransactionHelper.Instance.HasNestedRecord();

                        if (isInNested && entranceExitLevel2.type == 2)
                        {
                            sGate = entranceExitLevel2;
                            uScanAction = ScanActionType.ExitLevel2;
                            GridMain.IsLoading = true;
                            TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.ble2, sGate.device.macAddress, OnUnlockAction, false);
                        }
                        else if (!isInNested && entranceExitLevel2.type == 1 && !isHasRecord)
                        {
                            sGate = entranceExitLevel2;
                            uScanAction = ScanActionType.EntryLevel2;
                            GridMain.IsLoading = true;
                            TTBleHelper.Instance.UnlockBleDevice(TTDeviceType.ble2, sGate.device.macAddress, OnUnlockAction, false);
                        }
                        else if (isHasRecord)
                        {
                            ShowDeniedDialog();
                        }
                        else
                        {
                            ShowWrongExitDialog();
                        }
                    }
                }
                else
                {
                    // The gate is on the nested level, but nested-entrance use is not allowed.
                    ShowDeniedDialog();
                }
            }
            else
            {
                // The gate matches neither the level-1 gates nor the nested gates.
                ShowDeniedDialog();
            }
        }

        /// <summary>
        /// Used when the gate is known but does not fit the driver's current state, such as a type
        /// 1 gate at level 1.
        /// </summary>
        private void ShowWrongExitDialog()
        {
            TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_wrong_exit_qr"), true, true, TTAlertType.Alert);
            Device.BeginInvokeOnMainThread(() => { dialog.Show(false); });
        }

        /// <summary>
        /// Used when the driver may not use this gate at all.
        /// </summary>
        private void ShowDeniedDialog()
        {
            TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_parkinglot_access_denied"), true, true, TTAlertType.Alert);
            Device.BeginInvokeOnMainThread(() => { dialog.Show(false); });
        }

        /// <summary>
        /// Android switches Bluetooth on directly, and iOS opens the app's settings. Other
        /// platforms do nothing.
        /// </summary>
        private void TurnOnBLE_Clicked(object sender, EventArgs e)
        {
            if (CommonService.IsAndroid)
            {
                TTBleHelper.EnableBle();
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
                sGate = (EntranceExitObj)e.CurrentSelection[0];
                // Clearing the selection lets the same gate be picked again. The extra
                // SelectionChanged this raises has an empty selection, which the Count check
                // ignores.
                cvGateButton.SelectedItem = null;

                CheckSPGate();
            }
        }

        private void Scan_Tapped(object sender, EventArgs e)
        {
            InitCamera();
        }

        private async void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Uses the only exit, so the driver does not have to pick from the list. sGate is set
        /// before CheckSPGate, which reads it.
        /// </summary>
        private void SingleGateBtn_Tapped(object sender, EventArgs e)
        {
            sGate = sSingleEntrance;
            CheckSPGate();
        }
    }
}
