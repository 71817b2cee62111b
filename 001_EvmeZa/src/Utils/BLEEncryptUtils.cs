/*
 * Builds a 9-byte payload for a BLE device from its MAC address and two 32-bit values. The MAC is
 * parsed into signed bytes and handed to a native crypto library as a pinned buffer to seed it.
 * The two values are then encrypted in place, turned into big-endian bytes and placed after a
 * fixed header byte. getBLE2Data supplies both values from fixed constants.
 */
namespace EvmeZa.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using TimeTecBLECrypto;

    public static class BLEEncryptUtils
    {
        public static byte[] getBLE2Data(string mMacAddress)
        {
            uint dat0 = getData1();
            uint dat1 = getData2(3);
            return GetEncryptedByteWithMac(mMacAddress, dat0, dat1);
        }

        /// <summary>
        /// Arguments 1 through 10 each pick a constant, and any other value falls back to the one
        /// for 1; getBLE2Data always passes 3.
        /// </summary>
        static uint getData2(int seconds)
        {
            switch(seconds)
            {
                case 1: return 1667563786u;
                case 2: return 1667563796u;
                case 3: return 1667563806u;
                case 4: return 1667563816u;
                case 5: return 1667563826u;
                case 6: return 1667563836u;
                case 7: return 1667563846u;
                case 8: return 1667563856u;
                case 9: return 1667563866u;
                case 10: return 1667563876u;
                default: return 1667563786u;
            }
        }

        static uint getData1()
        {
            return 1611673701u;
        }

        /// <summary>
        /// Forces big-endian order, so 0x01020304 becomes bytes 01 02 03 04 on any host.
        /// </summary>
        static byte[] FormatUintToByteArray(ref uint dat0)
        {
            uint converted = Convert.ToUInt32(dat0);
            Byte[] dat0Bytes = BitConverter.GetBytes(converted);
            if (BitConverter.IsLittleEndian)
            {
                dat0Bytes = dat0Bytes.Reverse().ToArray();
            }
            return dat0Bytes;
        }
        public static byte[] GetEncryptedByteWithMac(string mMacAddress, uint dat0, uint dat1)
        {
            string mac = mMacAddress.ToUpper();

            decimal k = 0;
            // Only colons are stripped, so the input is expected to be hex digits, with or without
            // colon separators.
            if (mac.Contains(':'))
            {
                var mac2 = mac.Split(':');
                mac = string.Join("", mac2);
            }
       
            // k counts characters, so floor(k/2) gives each pair the same key: "AABBCC" groups
            // into "AA", "BB", "CC".
            var parsedArray = mac.ToLookup(c => Math.Floor((k++) / 2)).Select(e => new String(e.ToArray())).ToArray();
            var valueCount = parsedArray.Count();
            sbyte[] bytearray = new sbyte[valueCount];
            for (int i = 0; i < bytearray.Length; i++)
            {
                // Base-16 parsing into a signed byte uses two's complement, so "7F" gives 127 and
                // "FF" gives -1.
                bytearray[i] = Convert.ToSByte(parsedArray[i], 16);
            }

            // Pinning stops the garbage collector from moving the array while its raw address is
            // in native hands; it is freed only after encryption.
            GCHandle pinnedArray = GCHandle.Alloc(bytearray, GCHandleType.Pinned);
            IntPtr pointer = pinnedArray.AddrOfPinnedObject();
            BLECrypto.Instance.vCRYPTO_ACT_GenerateSeed(ref pointer);
            // Both values are passed by ref, so the encrypted results replace dat0 and dat1.
            BLECrypto.Instance.vCRYPTO_ACT_Encryption(ref dat0, ref dat1);
            var temp0 = FormatUintToByteArray(ref dat0);
            var temp1 = FormatUintToByteArray(ref dat1);
            pinnedArray.Free();

            // Layout: byte 0 is the header, bytes 1–4 hold dat0 and bytes 5–8 hold dat1, 9 bytes
            // in total.
            byte[] bytes = new byte[1 + temp0.Length + temp1.Length];
            var headerByte = new byte();
            headerByte = 0xA1;
            bytes[0] = (headerByte);
            temp0.CopyTo(bytes, 1);
            temp1.CopyTo(bytes, 1 + temp0.Length);
            return bytes;
        }
    }
}
