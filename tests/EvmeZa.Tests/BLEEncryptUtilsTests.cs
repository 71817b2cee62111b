/*
 * Checks the gate unlock command by undoing it: Decrypt reads the two big-endian words back out of
 * bytes 1 to 8, seeds a BLECrypto with MAC bytes and decrypts them. A command yields the expected
 * pair only when decrypted with the MAC it was built for.
 */
using System;
using System.Runtime.InteropServices;
using EvmeZa.Utils;
using TimeTecBLECrypto;
using Xunit;

namespace EvmeZa.Tests
{
    // The gate unlock command: header 0xA1, then the two words encrypted for the gate's MAC, big-endian.
    public class BLEEncryptUtilsTests
    {
        static (uint, uint) Decrypt(byte[] command, byte[] mac)
        {
            // Bytes 1 to 4 form dat0 high byte first, so 0x12 0x34 0x56 0x78 gives 0x12345678;
            // bytes 5 to 8 form dat1 the same way.
            uint dat0 = (uint)(command[1] << 24 | command[2] << 16 | command[3] << 8 | command[4]);
            uint dat1 = (uint)(command[5] << 24 | command[6] << 16 | command[7] << 8 | command[8]);
            var reader = new BLECrypto();
            // The MAC array is pinned so its address stays fixed while GenerateSeed reads through
            // the pointer, and it is freed only after seeding.
            var pinned = GCHandle.Alloc(mac, GCHandleType.Pinned);
            IntPtr pointer = pinned.AddrOfPinnedObject();
            reader.vCRYPTO_ACT_GenerateSeed(ref pointer);
            pinned.Free();
            reader.vCRYPTO_ACT_Decryption(ref dat0, ref dat1);
            return (dat0, dat1);
        }

        [Fact]
        public void UnlockCommandOpensOnlyForTheGateItWasMadeFor()
        {
            byte[] command = BLEEncryptUtils.getBLE2Data("a4:c1:38:0f:9e:2b");

            Assert.Equal(9, command.Length);
            Assert.Equal(0xA1, command[0]);
            Assert.Equal((1611673701u, 1667563806u), Decrypt(command, new byte[] { 0xA4, 0xC1, 0x38, 0x0F, 0x9E, 0x2B }));
            Assert.NotEqual((1611673701u, 1667563806u), Decrypt(command, new byte[] { 0xA4, 0xC1, 0x38, 0x0F, 0x9E, 0x2C }));
        }

        [Fact]
        public void MacWithoutSeparatorsGivesTheSameCommand()
        {
            Assert.Equal(BLEEncryptUtils.getBLE2Data("A4:C1:38:0F:9E:2B"), BLEEncryptUtils.getBLE2Data("a4c1380f9e2b"));
        }
    }
}
