/*
 * Runs one unlock attempt against a reader whose advertised name equals the given address string.
 * It scans until the reader appears or the adapter's scan timeout passes, stops scanning, connects
 * with retries, looks up the service and its two characteristics, and writes an encrypted payload
 * with retries. StartUnlockProcess drives these steps in that order, stops at the first failure
 * and records the failed step in Status. The scan result passes from adapter events to the waiting
 * code through scanDeviceTCS, and each step stores the device, service or characteristics in
 * fields that the next step reads. Clear must be called afterwards to detach the handlers that
 * scanning and iOS notifications attach.
 */
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Linq;
using System.Threading.Tasks;
using EvmeZa.Utils;
using Xamarin.Forms;
using static Plugin.BLE.Abstractions.Contracts.IAdapter;

namespace EvmeZa.General
{
    public class BLE2UnlockHandler
    {
        // UUID
        const string BLE2_CONNECTSERVICE_UUID = "ad11cf40-063f-11e5-be3e-0002a5d5c51b";
        const string BLE2_WRITECHARACTERISTIC_UUID = "bf3fbd80-063f-11e5-9e69-0002a5d5c503";
        const string BLE2_READCHARACTERISTIC_UUID = "bf3fbd80-063f-11e5-9e69-0002a5d5c501";

        /// <summary>
        /// Text appended at each step for diagnostics; it is never reset, so it covers the
        /// handler's whole life.
        /// </summary>
        public string debugLog { get; private set; }
        IAdapter Adapter => CrossBluetoothLE.Current.Adapter;
        IDevice device;
        IService service;
        ICharacteristic readChar;
        ICharacteristic writeChar;

        /// <summary>
        /// Stays None on success and when an exception ends the process; otherwise it names the
        /// first step that failed.
        /// </summary>
        public BLE2UnlockStatus Status { get; private set; } = BLE2UnlockStatus.None;
        string MacAddress;
        /// <summary>
        /// Turns the event-based scan into an awaitable result that completes once, from whichever
        /// comes first: discovery, timeout or a scan exception.
        /// </summary>
        TaskCompletionSource<bool> scanDeviceTCS;

        public enum BLE2UnlockStatus
        {
            None = -1,
            FailedToConnect = 1,
            FailedToObtainCharacteristic = 2,
            FailedToReadCharacteristic = 3,
            FailedToWriteCharacteristic = 4,
            DeviceNotFound = 5,
            TimeOut = 10
        }

        public BLE2UnlockHandler(string macAddress)
        {
            MacAddress = macAddress;
        }

        public async Task<bool> StartUnlockProcess(bool IsReadCharValue = true)
        {
            try
            {
                // A scan exception comes back through this task and falls to the catch below,
                // which returns false.
                bool IsDeviceFound = await ScanForDevice();

                // When the device is found early the scan is stopped here; otherwise the adapter
                // would keep scanning until its timeout while the connection is made.
                if (Adapter.IsScanning)
                {
                    await StopScanning();
                }
                if (!IsDeviceFound)
                {
                    Status = BLE2UnlockStatus.DeviceNotFound;
                    return false;
                }
                bool IsConnected = await ConnectDevice();
                if (!IsConnected)
                {
                    Status = BLE2UnlockStatus.FailedToConnect;
                    return false;
                }
                bool IsObtainedSuccessfully = await GetServiceCharacteristic();
                if (!IsObtainedSuccessfully)
                {
                    Status = BLE2UnlockStatus.FailedToObtainCharacteristic;
                    return false;
                }
                bool IsWriteSuccess = await WriteChar();
                if (!IsWriteSuccess)
                {
                    Status = BLE2UnlockStatus.FailedToWriteCharacteristic;
                    return false;
                }
                return IsWriteSuccess;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        public void Clear()
        {
            // Removing a handler that was never added has no effect; readChar is subscribed only
            // on iOS, hence the null check.
            Adapter.ScanTimeoutElapsed -= Adapter_ScanTimeoutElapsed;
            Adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
            if (readChar != null)
            {
                readChar.ValueUpdated -= readChar_ValueUpdated;
            }
        }

        private Task<bool> ScanForDevice()
        {
            // Each scan gets a new source, so a result from an earlier scan cannot complete this
            // one.
            scanDeviceTCS = new TaskCompletionSource<bool>();
            debugLog += "Start Scanning BLE \n";
            StartScanning();
            return scanDeviceTCS.Task;
        }

        /// <summary>
        /// Declared async void so ScanForDevice can return the task at once; because nothing awaits
        /// it, exceptions must be caught here. Handlers are attached before the scan starts so an
        /// early discovery is not missed.
        /// </summary>
        private async void StartScanning()
        {
            try
            {
                Adapter.ScanTimeoutElapsed += Adapter_ScanTimeoutElapsed;
                Adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
                // The name filter asks the adapter to report only devices that advertise exactly
                // the joined address.
                await Adapter.StartScanningForDevicesAsync(new ScanFilterOptions() { DeviceNames = new string[] { MacAddress } });
            }
            catch (Exception ex)
            {
                debugLog += "Exception caught while Scanning BLE \n " + ex.Message;
                scanDeviceTCS.SetException(ex);
            }
        }
        private async Task StopScanning()
        {
            debugLog += "Stop Scanning BLE \n";
            await Adapter.StopScanningForDevicesAsync();
        }

        private void Adapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            debugLog += "Timeout Scanning BLE \n";
            // Reports whether a device was captured before the timeout; if discovery already
            // completed the task, TrySetResult leaves it unchanged.
            scanDeviceTCS?.TrySetResult(device != null);
        }

        private void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            // The comparison is exact, so a name that differs in case or still has separators does
            // not match.
            if (!string.IsNullOrEmpty(e.Device.Name) && e.Device.Name == MacAddress)
            {
                debugLog += "BLE Device found\n";
                device = e.Device;
                scanDeviceTCS?.TrySetResult(true);
            }
        }

        private async Task<bool> ConnectDevice()
        {
            debugLog += "Connecitng  BLE device\n";
            int retryCount = 0;
            try
            {
                // Makes at most three connect calls and stops early once the adapter lists the
                // device as connected. Success is judged afterwards by the device state, and any
                // exception gives false.
                while (retryCount < 3 && !Adapter.ConnectedDevices.Contains(device))
                {
                    await Adapter.ConnectToDeviceAsync(device);
                    retryCount++;
                }
                if (device.State == DeviceState.Connected)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task<bool> GetServiceCharacteristic()
        {
            debugLog += "Getting device Service & Characteristic\n";
            try
            {
                // An exception from any of these lookups returns false, and StartUnlockProcess
                // then records FailedToObtainCharacteristic.
                service = await device.GetServiceAsync(new Guid(BLE2_CONNECTSERVICE_UUID));
                readChar = await service.GetCharacteristicAsync(new Guid(BLE2_READCHARACTERISTIC_UUID));
                writeChar = await service.GetCharacteristicAsync(new Guid(BLE2_WRITECHARACTERISTIC_UUID));
                // IOS value cannot update without this line
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await CheckIsValueUpdated();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private async Task CheckIsValueUpdated()
        {
            // Notifications are enabled only while connected; the values they bring are logged and
            // do not decide the result.
            if (device.State != DeviceState.Connected) { return; }
            readChar.ValueUpdated += readChar_ValueUpdated;
            await readChar.StartUpdatesAsync();
        }

        private void readChar_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            // Needs at least five bytes; a byte at index 4 above zero is logged as open, and
            // nothing else uses it.
            if (e.Characteristic.Value != null && e.Characteristic.Value.Length > 4)
            {
                byte[] prevValue = e.Characteristic.Value;
                bool isOpen = prevValue[4] > 0;
                Console.WriteLine($"Is Unlock Success :{isOpen} , value = {prevValue[4]}");
            }
        }

        public async Task<bool> WriteChar()
        {
            // Rechecks the link, which can drop between connecting and writing.
            if (device.State != DeviceState.Connected)
            {
                debugLog = debugLog + "Device State = " + device.State.ToString() + "\n";
                return false;
            }
            debugLog += "Start Write Char \n";
            // The payload is built once from the joined address and reused by every retry.
            var writeValue = BLEEncryptUtils.getBLE2Data(MacAddress); 
            int retryCounter = 0;
            bool IsWritten = false;
            // Makes up to five attempts, each on the main thread with 100 ms waits before and
            // after the write, so a reader that never accepts costs about 1 s of waiting plus
            // write time. A result of 0 counts as written; exceptions are logged and the loop
            // tries again.
            while (retryCounter < 5 && !IsWritten)
            {
                retryCounter++;
                await Device.InvokeOnMainThreadAsync(async() =>
                {
                    await Task.Delay(100);
                    try
                    {
                        int result = await writeChar.WriteAsync(writeValue);
                        IsWritten = result == 0;
                    }
                    catch (Exception e)
                    {
                        debugLog = debugLog + "Err Write Char " + e.Message;
                        Console.WriteLine(e);
                    }
                    await Task.Delay(100);
                });
            }

            return IsWritten;
        }
    }
}
