/*
 * Runs one Bluetooth unlock at a time for the app. UnlockBleDevice checks that Bluetooth is on and
 * permitted, turns the address into a device name, and hands it to a BLE2UnlockHandler on a
 * background task. The handler's true or false result goes to SuccessWriteBLE or FailWritingBLE,
 * which record the access event, disconnect every connected device through ReleaseBLE and call the
 * stored callback. IsBusy and IsUnlocking are shared flags that keep overlapping requests and
 * duplicate reports apart.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions;
using EvmeZa.Object;
using EvmeZa.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvmeZa.General
{
    public class TTBleHelper
    {
        /// <summary>
        /// Created on first access; the private constructor means every caller shares the same
        /// adapter subscription and flags.
        /// </summary>
        private static TTBleHelper instance;
        public static TTBleHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TTBleHelper();
                }
                return instance;
            }
        }
        public IBluetoothLE BLE => CrossBluetoothLE.Current;
        private IAdapter Adapter => BLE.Adapter;
        /// <summary>
        /// Reads and writes the adapter's scan timeout, which is what ends a scan that never finds
        /// the named device.
        /// </summary>
        private int ScanDuration
        {
            get => Adapter.ScanTimeout;
            set => Adapter.ScanTimeout = value;
        }

        /// <summary>
        /// Outcome of the last unlock; it starts as none and changes only when a result is
        /// reported.
        /// </summary>
        public AccessEventType GetAccessEventType { get; private set; } = AccessEventType.none;
        ObservableCollection<IDevice> DeviceList = new ObservableCollection<IDevice>();
        ICharacteristic readingChar;

        /// <summary>
        /// IsBusy is raised when an unlock is accepted and lowered only by ReleaseBLE; IsUnlocking
        /// lets only the first of success or failure be reported per attempt.
        /// </summary>
        bool IsBusy;
        bool IsUnlocking;
        string MacAddress;
        /// <summary>
        /// Callback from the most recent accepted UnlockBleDevice call; the next accepted call
        /// replaces it.
        /// </summary>
        Action<bool, ConnectStatus> CompletedHandler;

        private TTBleHelper()
        {
            InitBLE();
        }

        private void InitBLE()
        {
            BLE.StateChanged += BLE_StateChanged;
            // Low-latency scanning finds the reader faster during the short scan window at the
            // cost of more radio use.
            Adapter.ScanMode = ScanMode.LowLatency;
        }

        public static string log = "";

        private void BLE_StateChanged(object sender, Plugin.BLE.Abstractions.EventArgs.BluetoothStateChangedArgs e)
        {
            Console.WriteLine(e.NewState);
        }

        private void SuccessWriteBLE()
        {
            // A repeat call after the flag is cleared does nothing, so the callback fires once per
            // attempt.
            if (IsUnlocking)
            {
                IsUnlocking = false;
                GetAccessEventType = AccessEventType.granted;
                ReleaseBLE();
                CompletedHandler?.Invoke(true, ConnectStatus.success);
            }
        }

        private void FailWritingBLE()
        {
            if (IsUnlocking)
            {
                IsUnlocking = false;
                GetAccessEventType = AccessEventType.bleConnectionFail;
                ReleaseBLE();
                // When SettingInfo.IsBLEUnlock is set, a failed write is still reported to the
                // caller as success, while GetAccessEventType keeps bleConnectionFail.
                if (SettingInfo.IsBLEUnlock)
                {
                    CompletedHandler?.Invoke(true, ConnectStatus.success);
                }
                else
                {
                    CompletedHandler?.Invoke(false, ConnectStatus.timeOut);
                }
            }
        }

        private void ReleaseBLE()
        {
            Console.WriteLine("release ble");
            MacAddress = null;
            // With nothing connected the busy flag drops at once; otherwise it drops only after
            // the background disconnects finish, so an unlock requested in between is answered as
            // busy.
            if (Adapter.ConnectedDevices != null && Adapter.ConnectedDevices.Count > 0)
            {
                var connectedDevice = Adapter.ConnectedDevices.Where(x => x.State == DeviceState.Connected);
                Task.Run(async () =>
                {
                    foreach (var c in connectedDevice)
                    {
                        // Disconnect errors are swallowed so one failing device does not stop the
                        // rest from being released or leave IsBusy set.
                        try
                        {
                            await Adapter.DisconnectDeviceAsync(c);
                        }
                        catch { }
                    }
                    IsBusy = false;
                    foreach (var d in Adapter.ConnectedDevices)
                    {
                        Console.WriteLine("Device " + d.Name + " is " + d.State.ToString());
                    }
                });
            }
            else
            {
                IsBusy = false;
            }
        }

        public void UnlockBleDevice(TTDeviceType deviceType, string macAddress, Action<bool, ConnectStatus> CompletionHandler = null, bool SkipPermissionChecking = false)
        {
            // Checks run in order: Bluetooth off is reported as bleBusy, missing permission as
            // noPermission unless SkipPermissionChecking is set, and a running unlock triggers a
            // release and a bleBusy reply without storing the new callback.
            if (!BLE.IsOn)
            {
                CompletionHandler?.Invoke(false, ConnectStatus.bleBusy);
            }
            else if (!SkipPermissionChecking && CommonService.GetAppPermission(AppPermission.Bluetooth) != sPermissionStatus.Granted)
            {
                CompletionHandler?.Invoke(false, ConnectStatus.noPermission);
            }
            else
            {
                if (IsBusy)
                {
                    ReleaseBLE();
                    CompletionHandler?.Invoke(false, ConnectStatus.bleBusy);
                    return;
                }
                IsBusy = true;
                CompletedHandler = CompletionHandler;
                
                // The unlock runs off the calling thread, so the completion callback is invoked
                // from a background task.
                Task.Run(async () =>
                {
                    IsUnlocking = true;
                    // Colons and dots are removed, e.g. "AA:BB:CC:DD:EE:FF" becomes
                    // "AABBCCDDEEFF", the form the handler compares with advertised device names.
                    this.MacAddress = string.Join(string.Empty, macAddress.Split(new[] { ':', '.' }));
                    var handler = new BLE2UnlockHandler(this.MacAddress);
                    var Unlocked = await handler.StartUnlockProcess();
                    // Clear detaches the handler's events from the shared adapter so they do not
                    // pile up across attempts.
                    handler.Clear();
                    
                    if (Unlocked)
                    {
                        SuccessWriteBLE();
                    }
                    else
                    {
                        FailWritingBLE();
                    }
                });
            }
        }


        public string getAccessEventName(AccessEventType type)
        {
            // Maps the outcome to a snake_case event name; none and any other value give an empty
            // string.
            switch (type)
            {
                case AccessEventType.granted:
                    return "access_granted";
                case AccessEventType.denied:
                    return "access_denied";
                case AccessEventType.bleConnectionFail:
                    return "ble_connection_fail";
                case AccessEventType.userCancelled:
                    return "user_cancelled";
                default:
                    return "";
            }
        }

        public static void EnableBle()
        {
            CommonService.systemInfo.EnableBluetooth();
        }
    }
}
