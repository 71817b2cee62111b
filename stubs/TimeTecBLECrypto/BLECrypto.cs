// Stand-in for the vendor BLE crypto binding (not served here). The app seeds it with a reader's MAC
// bytes and encrypts the two 32-bit words of an unlock command in place; a reader seeds it with its
// own MAC and decrypts. The cipher is XTEA (64-bit block = the two words, 128-bit key derived from
// the MAC), so only the reader whose MAC seeded the key gets the original words back.
using System;
using System.Runtime.InteropServices;

namespace TimeTecBLECrypto
{
    public class BLECrypto
    {
        /// <summary>Number of bytes read from the seed pointer: one MAC address.</summary>
        public const int SeedLength = 6;

        const uint Delta = 0x9E3779B9;
        const int Rounds = 32;

        public static BLECrypto Instance { get; } = new BLECrypto();

        readonly uint[] key = new uint[4];
        bool seeded;

        /// <summary>
        /// Derives the key from the MAC bytes the pointer addresses (a pinned array of SeedLength
        /// bytes).
        /// </summary>
        public void vCRYPTO_ACT_GenerateSeed(ref IntPtr seed)
        {
            if (seed == IntPtr.Zero)
            {
                throw new ArgumentNullException(nameof(seed));
            }
            var mac = new byte[SeedLength];
            Marshal.Copy(seed, mac, 0, SeedLength);
            lock (key)
            {
                for (int i = 0; i < key.Length; i++)
                {
                    // FNV-1a over the MAC, salted with the word index.
                    uint h = 2166136261u ^ (uint)(i * 0x01000193);
                    foreach (byte b in mac)
                    {
                        h = (h ^ b) * 16777619u;
                    }
                    key[i] = h;
                }
                seeded = true;
            }
        }

        public void vCRYPTO_ACT_Encryption(ref uint dat0, ref uint dat1)
        {
            lock (key)
            {
                CheckSeeded();
                uint v0 = dat0, v1 = dat1, sum = 0;
                for (int i = 0; i < Rounds; i++)
                {
                    v0 += (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + key[sum & 3]);
                    sum += Delta;
                    v1 += (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + key[(sum >> 11) & 3]);
                }
                dat0 = v0;
                dat1 = v1;
            }
        }

        public void vCRYPTO_ACT_Decryption(ref uint dat0, ref uint dat1)
        {
            lock (key)
            {
                CheckSeeded();
                uint v0 = dat0, v1 = dat1, sum = unchecked(Delta * Rounds);
                for (int i = 0; i < Rounds; i++)
                {
                    v1 -= (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + key[(sum >> 11) & 3]);
                    sum -= Delta;
                    v0 -= (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + key[sum & 3]);
                }
                dat0 = v0;
                dat1 = v1;
            }
        }

        void CheckSeeded()
        {
            if (!seeded)
            {
                throw new InvalidOperationException("vCRYPTO_ACT_GenerateSeed must be called first.");
            }
        }
    }
}
