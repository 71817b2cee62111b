/*
 * The cipher of the texts the app shares with the gates and the server: the gate QR payload
 * ("PRK_company_building_lot_serialNo_mac"), the encrypted payment content and the keys of the
 * parking web pages. AES-128 in CBC mode with zero padding: the text is base64 of a random 16-byte
 * IV followed by the cipher blocks, and a decrypted text keeps its trailing zero bytes (callers
 * strip "\0"). The two decrypt methods read the same cipher; the exit page calls it by its
 * second name.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace EvmeZa.General
{
    public class TTEncryption
    {
        public static TTEncryption Instance { get; } = new TTEncryption();

        const string SharedSecret = "EvmeZa.ParkingQR.v1";

        readonly byte[] key;

        TTEncryption()
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(SharedSecret));
                key = new byte[16];
                Array.Copy(hash, key, 16);
            }
        }

        public string WelbeRixEncrypt(string plainText)
        {
            using (Aes aes = CreateAes())
            {
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText ?? "");
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    Array.Copy(aes.IV, result, aes.IV.Length);
                    Array.Copy(cipher, 0, result, aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>
        /// Throws FormatException or CryptographicException for a text this cipher did not make.
        /// </summary>
        public string WelbeRixDecrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText.Trim());
            if (data.Length < 32 || data.Length % 16 != 0)
                throw new CryptographicException("Not an encrypted text");

            using (Aes aes = CreateAes())
            {
                byte[] iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        public string TimeTecDecrypt(string cipherText)
        {
            return WelbeRixDecrypt(cipherText);
        }

        Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.Zeros;
            aes.Key = key;
            return aes;
        }
    }
}
