// Stand-in for the Plugin.BLE package (not served here): the entry point and the phone's simulated
// Bluetooth LE radio and adapter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    /// <summary>
    /// Current returns the in-process simulated radio held by SimulatedRadio in this stub, unlike
    /// Plugin.BLE, where it is the platform's real Bluetooth LE stack.
    /// </summary>
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current => SimulatedRadio.BluetoothLE;
    }

    class BluetoothLE : IBluetoothLE
    {
        public bool IsOn => State == BluetoothState.On;
        public BluetoothState State { get; set; } = BluetoothState.On;
        public IAdapter Adapter => SimulatedRadio.Adapter;
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public void RaiseStateChanged()
        {
            StateChanged?.Invoke(this, new BluetoothStateChangedArgs(State));
        }
    }

    class Adapter : IAdapter
    {
        /// <summary>How often a nearby device advertises, so how soon a scan sees it.</summary>
        const int AdvertisingIntervalMs = 100;

        readonly object sync = new object();
        readonly List<Gate> connected = new List<Gate>();
        CancellationTokenSource scanCts;

        public int ScanTimeout { get; set; } = 10000;
        public ScanMode ScanMode { get; set; } = ScanMode.Balanced;
        public bool IsScanning { get; private set; }

        public IReadOnlyList<IDevice> ConnectedDevices
        {
            get { lock (sync) { return connected.ToArray(); } }
        }

        public event EventHandler ScanTimeoutElapsed;
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        public async Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            if (!SimulatedRadio.IsBluetoothOn)
            {
                throw new InvalidOperationException("Bluetooth is off.");
            }
            CancellationTokenSource cts;
            lock (sync)
            {
                // Starting a scan while one runs cancels the running scan and starts this one in
                // this stub, unlike Plugin.BLE, which returns without starting a new scan when one
                // is already in progress.
                scanCts?.Cancel();
                cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                scanCts = cts;
                IsScanning = true;
            }
            var names = scanFilterOptions?.DeviceNames;
            var seen = new HashSet<Gate>();
            var deadline = DateTime.UtcNow.AddMilliseconds(ScanTimeout);
            bool timedOut = false;
            try
            {
                while (true)
                {
                    await Task.Delay(AdvertisingIntervalMs, cts.Token).ConfigureAwait(false);
                    foreach (var gate in SimulatedRadio.GatesNearby())
                    {
                        if (cts.IsCancellationRequested)
                        {
                            break;
                        }
                        bool nameMatches = names == null || names.Length == 0 || names.Contains(gate.Name, StringComparer.Ordinal);
                        if (nameMatches && (deviceFilter == null || deviceFilter(gate)) && (seen.Add(gate) || allowDuplicatesKey))
                        {
                            DeviceDiscovered?.Invoke(this, new DeviceEventArgs(gate));
                        }
                    }
                    if (DateTime.UtcNow >= deadline)
                    {
                        timedOut = true;
                        break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Stopped or cancelled: the scan simply ends.
            }
            finally
            {
                lock (sync)
                {
                    if (scanCts == cts)
                    {
                        scanCts = null;
                        IsScanning = false;
                    }
                }
                cts.Dispose();
            }
            if (timedOut)
            {
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            lock (sync)
            {
                scanCts?.Cancel();
                scanCts = null;
                IsScanning = false;
            }
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!(device is Gate gate))
            {
                throw new ArgumentException("Unknown device.", nameof(device));
            }
            if (!SimulatedRadio.IsBluetoothOn)
            {
                throw new DeviceConnectionException(gate.Name, "Bluetooth is off.");
            }
            if (!SimulatedRadio.IsNearby(gate))
            {
                throw new DeviceConnectionException(gate.Name, $"Device {gate.Name} is out of range.");
            }
            lock (sync)
            {
                if (!connected.Contains(gate))
                {
                    connected.Add(gate);
                }
                gate.State = DeviceState.Connected;
            }
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (device is Gate gate)
            {
                Disconnect(gate);
            }
            return Task.CompletedTask;
        }

        internal void Disconnect(Gate gate)
        {
            lock (sync)
            {
                connected.Remove(gate);
                gate.State = DeviceState.Disconnected;
            }
        }

        /// <summary>The radio went off: scans end and every link drops.</summary>
        internal void PowerOff()
        {
            StopScanningForDevicesAsync();
            foreach (Gate gate in ConnectedDevices)
            {
                Disconnect(gate);
            }
        }
    }
}
