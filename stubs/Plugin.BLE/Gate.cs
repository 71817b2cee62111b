// Stand-in for the Plugin.BLE package (not served here): a simulated unlock reader (gate) as the phone
// sees it over Bluetooth LE. It advertises its MAC (without separators) as its name and exposes one
// service with a write characteristic for the unlock command and a notify characteristic for its
// answer.
//
// Unlock command (9 bytes): 0xA1, then two big-endian 32-bit words encrypted with the key seeded from
// the gate's MAC. The gate decrypts them with its own MAC; they must give the command word
// 1611673701 and an open-time word 1667563786 + 10 * (seconds - 1) for 1..10 seconds. Otherwise the
// command was made for another gate (or is malformed) and is refused. The write returns GATT status 0
// when the gate opens and 3 (write not permitted) when it refuses; the notify characteristic then
// holds { 0xA1, 0, 0, 0, seconds opened (0 = refused) }.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Extensions;
using TimeTecBLECrypto;

namespace Plugin.BLE
{
    class Gate : IDevice
    {
        internal static readonly Guid ServiceId = new Guid("ad11cf40-063f-11e5-be3e-0002a5d5c51b");
        internal static readonly Guid WriteCharacteristicId = new Guid("bf3fbd80-063f-11e5-9e69-0002a5d5c503");
        internal static readonly Guid NotifyCharacteristicId = new Guid("bf3fbd80-063f-11e5-9e69-0002a5d5c501");

        const byte CommandHeader = 0xA1;
        const uint CommandWord = 1611673701u;
        const uint FirstOpenTimeWord = 1667563786u;
        const uint OpenTimeStep = 10u;
        const int MaxOpenSeconds = 10;
        const int GattSuccess = 0;
        const int GattWriteNotPermitted = 3;

        readonly byte[] mac;
        readonly GateService service;

        public Gate(string name, byte[] mac)
        {
            Name = name;
            this.mac = mac;
            service = new GateService(this);
        }

        public string Name { get; }
        public DeviceState State { get; internal set; } = DeviceState.Disconnected;

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            CheckConnected();
            return Task.FromResult<IService>(id == ServiceId ? service : null);
        }

        internal void CheckConnected()
        {
            if (State != DeviceState.Connected)
            {
                throw new InvalidOperationException($"Device {Name} is not connected.");
            }
        }

        /// <summary>Handles an unlock command written to the gate; returns the GATT status.</summary>
        internal int Receive(byte[] data)
        {
            int seconds = Decode(data);
            SimulatedRadio.Record(new GateUnlock(Name, seconds > 0, seconds, data.ToHexString()));
            service.Notify.Update(new byte[] { CommandHeader, 0, 0, 0, (byte)seconds });
            return seconds > 0 ? GattSuccess : GattWriteNotPermitted;
        }

        /// <summary>The seconds the command opens the gate for, or 0 when it is not valid for this gate.</summary>
        int Decode(byte[] data)
        {
            if (data == null || data.Length != 9 || data[0] != CommandHeader)
            {
                return 0;
            }
            uint dat0 = ReadBigEndian(data, 1);
            uint dat1 = ReadBigEndian(data, 5);

            var crypto = new BLECrypto();
            var pinned = GCHandle.Alloc(mac, GCHandleType.Pinned);
            try
            {
                IntPtr seed = pinned.AddrOfPinnedObject();
                crypto.vCRYPTO_ACT_GenerateSeed(ref seed);
            }
            finally
            {
                pinned.Free();
            }
            crypto.vCRYPTO_ACT_Decryption(ref dat0, ref dat1);

            if (dat0 != CommandWord || dat1 < FirstOpenTimeWord || (dat1 - FirstOpenTimeWord) % OpenTimeStep != 0)
            {
                return 0;
            }
            uint seconds = (dat1 - FirstOpenTimeWord) / OpenTimeStep + 1;
            return seconds <= MaxOpenSeconds ? (int)seconds : 0;
        }

        static uint ReadBigEndian(byte[] data, int offset)
        {
            return (uint)data[offset] << 24 | (uint)data[offset + 1] << 16 | (uint)data[offset + 2] << 8 | data[offset + 3];
        }
    }

    class GateService : IService
    {
        readonly Gate gate;

        public GateService(Gate gate)
        {
            this.gate = gate;
            Write = new GateCharacteristic(gate, writable: true);
            Notify = new GateCharacteristic(gate, writable: false);
        }

        public GateCharacteristic Write { get; }
        public GateCharacteristic Notify { get; }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            gate.CheckConnected();
            ICharacteristic found = id == Gate.WriteCharacteristicId ? Write : id == Gate.NotifyCharacteristicId ? Notify : null;
            return Task.FromResult(found);
        }
    }

    class GateCharacteristic : ICharacteristic
    {
        readonly Gate gate;
        readonly bool writable;
        bool notifying;

        public GateCharacteristic(Gate gate, bool writable)
        {
            this.gate = gate;
            this.writable = writable;
        }

        public byte[] Value { get; private set; } = new byte[0];
        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Task StartUpdatesAsync()
        {
            gate.CheckConnected();
            notifying = true;
            return Task.CompletedTask;
        }

        public Task<int> WriteAsync(byte[] data)
        {
            gate.CheckConnected();
            if (!writable)
            {
                throw new InvalidOperationException("Characteristic does not support write.");
            }
            Value = data?.ToArray();
            return Task.FromResult(gate.Receive(data));
        }

        internal void Update(byte[] value)
        {
            Value = value;
            if (notifying && gate.State == DeviceState.Connected)
            {
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }
    }
}
