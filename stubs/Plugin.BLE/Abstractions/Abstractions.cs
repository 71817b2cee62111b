// Stand-in for the Plugin.BLE package (not served here): scan options, device state, event arguments,
// exceptions and helpers in the namespaces the app imports.
using System;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions
{
    public class ScanFilterOptions
    {
        /// <summary>Only devices advertising one of these names are reported; null or empty reports all.</summary>
        public string[] DeviceNames { get; set; }
    }

    public enum DeviceState
    {
        Disconnected,
        Connected
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothStateChangedArgs(BluetoothState newState)
        {
            NewState = newState;
        }

        public BluetoothState NewState { get; }
    }

    public class DeviceEventArgs : System.EventArgs
    {
        public DeviceEventArgs(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; }
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic)
        {
            Characteristic = characteristic;
        }

        public ICharacteristic Characteristic { get; }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    /// <summary>Thrown when a connection cannot be made (radio off, device out of range).</summary>
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string deviceName, string message)
            : base(message)
        {
            DeviceName = deviceName;
        }

        public string DeviceName { get; }
    }
}

namespace Plugin.BLE.Abstractions.Extensions
{
    public static class ByteArrayExtensions
    {
        /// <summary>Upper-case hex of the bytes, e.g. "A1FF00".</summary>
        public static string ToHexString(this byte[] bytes)
        {
            return bytes == null ? string.Empty : BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }
}
