/*
 * Drives the exit step for a parking lot entered with a season pass: it shows the pass details and
 * the lot's exit gates, or opens a QR scanner when no lot data was given. Setting sParkingLot
 * triggers UpdatePassInfo, which either builds the pass card or starts the camera flow. Choosing a
 * gate, from the list or the single-gate button, stores it in sGate and calls CheckSPGate.
 * CheckSPGate checks the gate against the user's channel gate list and the nested-parking state,
 * then asks TTBleHelper to unlock it. OnUnlockAction handles the result by leaving the page and
 * reporting the gate, or by showing an alert.
 */
using System;
using System.Linq;
using System.Text;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SPassGateExitPage : ContentPage
    {
        /// <summary>
        /// Chained to the parameterless constructor first, so the XAML controls exist before any of
        /// them are touched.
        /// </summary>
        public SPassGateExitPage(UserParkingDataObj parkingDetail,SPassLotGateData sParkingLotData, Action<string> onQRScanned, Action<EntranceExitObj> onSPGateExitAction) : this()
        {
            ParkingDetail = parkingDetail;
            OnQRScanned = onQRScanned;
            OnSPGateExitAction = onSPGateExitAction;
            // This assignment must stay after ParkingDetail and OnQRScanned. Its setter runs
            // UpdatePassInfo, which reads ParkingDetail.userSeasonPass, or runs InitCamera, which
            // passes OnQRScanned to the scanner.
            sParkingLot = sParkingLotData;
            GridMain.InitLoader();
            // Reads ParkingDetail.parkingLotName, so ParkingDetail must be non-null here.
            SetupUI();
        }

        #region Properties
        /// <summary>
        /// The gate currently being checked or unlocked. It is set by the gate list or the
        /// single-gate button, and CheckSPGate replaces it with the matching entry from the channel
        /// list.
        /// </summary>
        EntranceExitObj sGate;
        UserParkingDataObj ParkingDetail;
        Action<EntranceExitObj> OnSPGateExitAction;
        Action<string> OnQRScanned;
        public bool IsSingleButtonVisible { get { return _IsSingleButtonVisible; } set { _IsSingleButtonVisible = value; OnPropertyChanged(nameof(IsSingleButtonVisible)); } }
        bool _IsSingleButtonVisible = false;

        public GatePassInfo sPassInfo { get => _sPassInfo; set { _sPassInfo = value; OnPropertyChanged(nameof(sPassInfo)); } }
        GatePassInfo _sPassInfo;
        /// <summary>
        /// Setting this also shows the single-gate button whenever it is non-null, so the two
        /// values stay in step.
        /// </summary>
        public EntranceExitObj sSingleEntrance { get => _sSingleEntrance; set { _sSingleEntrance = value; IsSingleButtonVisible = value != null; OnPropertyChanged(nameof(sSingleEntrance)); } }
        EntranceExitObj _sSingleEntrance;

        /// <summary>
        /// UpdatePassInfo runs before the change notification, so sPassInfo and sSingleEntrance are
        /// already updated when bindings refresh.
        /// </summary>
        public SPassLotGateData sParkingLot { get => _sParkingLot; set{_sParkingLot = value;UpdatePassInfo();OnPropertyChanged(nameof(sParkingLot)); }}
        SPassLotGateData _sParkingLot;

        #endregion

        #region Functions
        void SetupUI()
        {
            lblCvHeader.Text = ResourceLoader.Instance.GetString("exit");
            lblGsHeader.Text = ResourceLoader.Instance.GetString("exit");
            ImgCvHeader.Source = ImageExt.Icon_Out;
            ImgGsHeader.Source = ImageExt.Icon_Out;

            HeaderBar.Title = ParkingDetail.parkingLotName;
        }

        void InitCamera()
        {
            // On a denied first request, iOS asks once more without a callback, and the scanner is
            // not opened.
            var permissionStatus = CommonService.GetAppPermission(AppPermission.Camera);
            if (permissionStatus == sPermissionStatus.Granted)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The scanner is pushed only when the stack holds exactly two pages. At any
                    // other depth the request is silently dropped.
                    if(Navigation.NavigationStack.Count == 2)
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
                        return;
                    }

                    if (CommonService.IsIOS)
                    {
                        CommonService.RequestAppPermission(AppPermission.Camera);
                    }
                });
            }
        }

        /// <summary>
        /// Runs when the scanner closes. With no lot data, this page has nothing to show, so the
        /// app returns to the root. Otherwise only the scanner is popped, and only when the stack
        /// is exactly three pages deep.
        /// </summary>
        void ScannerClosedHandler()
        {
            if (sParkingLot == null)
            {
                Navigation.PopToRootAsync(false);
            }
            else
            {
                if (Navigation.NavigationStack.Count == 3)
                {
                    Navigation.PopAsync(false);
                }
            }
        }
        void UpdatePassInfo()
        {
            if (_sParkingLot != null)
            {
                // A lot with exactly one exit gets the single-gate button. With zero or several
                // exits, sSingleEntrance is null and the button is hidden.
                sSingleEntrance = _sParkingLot.exits.Count == 1 ? _sParkingLot.exits[0] : null;

                // The built info is cached on the lot object, so later assignments of the same lot
                // reuse it instead of rebuilding it.
                if(_sParkingLot.gatePassInfo == null)
                {
                    // The pass name comes from ParkingDetail, while the expiry comes from the
                    // lot's own userSeasonPass. An empty expiry is shown as "-".
                    GatePassInfo info = new GatePassInfo()
                    {
                        buildingName = _sParkingLot.building.buildingName,
                        passName = ParkingDetail.userSeasonPass.parkingRateName,
                        expiredDate = sParkingLot.userSeasonPass.expiredDate,
                        passExpiredDate = string.IsNullOrEmpty(sParkingLot.userSeasonPass.expiredDate) ? "-" : (TTDateTime.getFullDate(TTDateTime.UTCtoLocal(sParkingLot.userSeasonPass.expiredDate), false) ?? string.Empty)
                    };
                    if (sParkingLot.passRateSetting != null)
                    {
                        // effectiveOn is a comma-separated list of day codes. "0" to "6" highlight
                        // Sunday to Saturday, and "7" sets hasHoliday. For example, "1,2,7"
                        // highlights Monday and Tuesday and marks holidays. Any other token,
                        // including one with spaces such as " 2", is ignored.
                        string[] listOfDt = sParkingLot.passRateSetting.effectiveOn.Split(',');
                        foreach (string item in listOfDt)
                        {
                            switch (item)
                            {
                                case "0":
                                    info.cSun = ColorExt.HeaderStartColor;
                                    break;
                                case "1":
                                    info.cMon = ColorExt.HeaderStartColor;
                                    break;
                                case "2":
                                    info.cTue = ColorExt.HeaderStartColor;
                                    break;
                                case "3":
                                    info.cWed = ColorExt.HeaderStartColor;
                                    break;
                                case "4":
                                    info.cThu = ColorExt.HeaderStartColor;
                                    break;
                                case "5":
                                    info.cFri = ColorExt.HeaderStartColor;
                                    break;
                                case "6":
                                    info.cSat = ColorExt.HeaderStartColor;
                                    break;
                                case "7":
                                    info.hasHoliday = true;
                                    break;
                            }
                        }
                    }
                    _sParkingLot.gatePassInfo = info;
                }
                sPassInfo = _sParkingLot.gatePassInfo;
            }
            else
            {
                // Without lot data, the page goes straight to QR scanning.
                InitCamera();
            }
        }
        #endregion

        #region UnLock Handler
        /// <summary>
        /// Callback from UnlockBleDevice. On success the loader is not cleared, because the page is
        /// popped to root. The callback receives the gate after the pop has been queued on the main
        /// thread.
        /// </summary>
        void OnUnlockAction(bool isUnlocked,ConnectStatus connectStatus)
        {
            if (isUnlocked)
            {
                sGate.TurnGreen();
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.Navigation.PopToRootAsync(false);
                });
                OnSPGateExitAction?.Invoke(sGate);
            }
            else
            {
                // On failure the loader is cleared so the user can pick a gate again.
                sGate.TurnRed();
                GridMain.IsLoading = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_unlock_failed"));
                });
            }
        }

        /// <summary>
        /// Requires sGate to be set. A gate matches only when both its serial number and device id
        /// equal an entry in ParkingDetail.channel.entranceExit.
        /// </summary>
        void CheckSPGate()
        {
            // Find gate from building and active with Bluetooth
            var checkTopup = ParkingDetail.channel.entranceExit.Where(x => x.device.serialNo.Equals(sGate.device.serialNo) && x.device.deviceId == sGate.device.deviceId).FirstOrDefault();

            //check gate exists in building gate list and not in a nested parking
            bool inNested = TransactionHelper.Instance.IsUseCasualEntrance();
            // Both a matching gate and a true IsUseCasualEntrance are needed. If either fails, the
            // user sees the access-denied alert.
            if (checkTopup != null && inNested)
            {
                if (TransactionHelper.Instance.InNestedParking())
                {
                    ShowDeniedDialog();
                    return;
                }

                // Only exit-type gates are unlocked. sGate is swapped for the channel's entry, so
                // the MAC address used comes from that list.
                if(checkTopup.type == (int)GateType.exit)
                {
                    sGate = checkTopup;
                    // The loader stays on until OnUnlockAction clears it on failure.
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
                // Alert not found in gate list 
                ShowDeniedDialog();
            }
        }

        void ShowWrongExitDialog()
        {
            // The dialog is built on the calling thread and shown on the main thread.
            TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_wrong_exit_qr"),true,true);
            Device.BeginInvokeOnMainThread(() =>
            {
                dialog.Show();
            });

        }

        void ShowDeniedDialog()
        {
            TTAlertBox_Dialog dialog = new TTAlertBox_Dialog(ResourceLoader.Instance.GetString("alert"), ResourceLoader.Instance.GetString("msg_parkinglot_access_denied"), true, true);
            Device.BeginInvokeOnMainThread(() =>
            {
                dialog.Show();
            });
        }

        #endregion


        #region Event Handler
        void TurnOnBLE_Clicked(object sender, EventArgs e)
        {
            // Android can switch Bluetooth on directly. iOS can only open the app settings.
            if (CommonService.IsAndroid)
            {
                TTBleHelper.EnableBle();
            }
            else
            {
                if (CommonService.IsIOS)
                {
                    CommonService.systemInfo.openAppSettings();
                }
            }
        }

        void cvGateButton_SelectionChanged(object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection.Count > 0)
            {
                sGate = (EntranceExitObj)e.CurrentSelection[0];
                // Clearing the selection lets the same gate be tapped again. It raises another
                // SelectionChanged with an empty selection, which the count check above ignores.
                cvGateButton.SelectedItem = null;
                CheckSPGate();
            }
        }

        void Scan_Tapped(object sender, System.EventArgs e)
        {
            InitCamera();
        }

        async void HeaderBar_OnLeftBtnTapped(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        void SingleGateBtn_Tapped(object sender, System.EventArgs e)
        {
            // The button is visible only when sSingleEntrance is non-null, so sGate is set here.
            sGate = sSingleEntrance;
            CheckSPGate();
        }
        #endregion
    }
}
