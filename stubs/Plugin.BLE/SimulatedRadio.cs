// Stand-in for the Plugin.BLE package (not served here): the device's controls over the simulated
// Bluetooth LE world. The device turns the phone's Bluetooth on or off and puts unlock readers
// (gates) in or out of range; each unlock command a gate receives is recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    /// <summary>One unlock command a gate received: whether it opened, and for how long.</summary>
    public class GateUnlock
    {
        public GateUnlock(string gate, bool opened, int openSeconds, string payloadHex)
        {
            Gate = gate;
            Opened = opened;
            OpenSeconds = openSeconds;
            PayloadHex = payloadHex;
            Time = DateTime.Now;
        }

        /// <summary>The gate's advertised name (its MAC without separators).</summary>
        public string Gate { get; }
        public bool Opened { get; }
        public int OpenSeconds { get; }
        public string PayloadHex { get; }
        public DateTime Time { get; }

        public override string ToString()
        {
            return Opened ? $"gate {Gate} opened for {OpenSeconds} s" : $"gate {Gate} refused command {PayloadHex}";
        }
    }

    public static class SimulatedRadio
    {
        static readonly object sync = new object();
        static readonly Dictionary<string, Gate> nearby = new Dictionary<string, Gate>(StringComparer.Ordinal);
        static readonly List<GateUnlock> unlocks = new List<GateUnlock>();

        internal static readonly BluetoothLE BluetoothLE = new BluetoothLE();
        internal static readonly Adapter Adapter = new Adapter();

        /// <summary>Raised (on the radio's thread) for every unlock command a gate receives.</summary>
        public static event EventHandler<GateUnlock> UnlockReceived;

        public static bool IsBluetoothOn => BluetoothLE.IsOn;

        /// <summary>Turns the phone's Bluetooth on or off; off ends scans and drops every link.</summary>
        public static void SetBluetoothOn(bool on)
        {
            var state = on ? BluetoothState.On : BluetoothState.Off;
            if (BluetoothLE.State == state)
            {
                return;
            }
            BluetoothLE.State = state;
            if (!on)
            {
                Adapter.PowerOff();
            }
            BluetoothLE.RaiseStateChanged();
        }

        /// <summary>
        /// Puts a gate in range. The MAC may be written with or without ':' or '.' separators; the
        /// gate advertises it without them (case kept), and that name is returned.
        /// </summary>
        public static string AddGate(string mac)
        {
            string name = Join(mac);
            if (name.Length != 12 || !name.All(Uri.IsHexDigit))
            {
                throw new ArgumentException("A gate's MAC has 12 hex digits, e.g. AA:BB:CC:DD:EE:FF.", nameof(mac));
            }
            var macBytes = Enumerable.Range(0, 6).Select(i => Convert.ToByte(name.Substring(i * 2, 2), 16)).ToArray();
            lock (sync)
            {
                if (!nearby.ContainsKey(name))
                {
                    nearby[name] = new Gate(name, macBytes);
                }
            }
            return name;
        }

        /// <summary>Takes a gate out of range, dropping its link; false when it was not in range.</summary>
        public static bool RemoveGate(string mac)
        {
            Gate gate;
            lock (sync)
            {
                if (!nearby.TryGetValue(Join(mac), out gate))
                {
                    return false;
                }
                nearby.Remove(gate.Name);
            }
            Adapter.Disconnect(gate);
            return true;
        }

        /// <summary>Advertised names of the gates in range.</summary>
        public static IReadOnlyList<string> GatesInRange
        {
            get { lock (sync) { return nearby.Keys.ToArray(); } }
        }

        /// <summary>Every unlock command received so far, oldest first.</summary>
        public static IReadOnlyList<GateUnlock> Unlocks
        {
            get { lock (sync) { return unlocks.ToArray(); } }
        }

        /// <summary>Back to a fresh phone: Bluetooth on, no gates, no records.</summary>
        public static void Reset()
        {
            foreach (var name in GatesInRange)
            {
                RemoveGate(name);
            }
            SetBluetoothOn(true);
            lock (sync)
            {
                unlocks.Clear();
            }
        }

        internal static IReadOnlyList<Gate> GatesNearby()
        {
            lock (sync) { return nearby.Values.ToArray(); }
        }

        internal static bool IsNearby(Gate gate)
        {
            lock (sync) { return nearby.TryGetValue(gate.Name, out var g) && g == gate; }
        }

        internal static void Record(GateUnlock unlock)
        {
            lock (sync)
            {
                unlocks.Add(unlock);
            }
            UnlockReceived?.Invoke(null, unlock);
        }

        static string Join(string mac)
        {
            return string.Join(string.Empty, (mac ?? string.Empty).Split(':', '.'));
        }
    }
}
