using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    /// <summary>
    /// Encrypts the stored password with AES (Rijndael with 128-bit blocks). The key is derived
    /// from the username and the device id, so the password decrypts only for the same user on
    /// the same device. The cipher text is the random IV followed by the encrypted bytes, in
    /// base 64.
    /// </summary>
    public static class RijndaelManagedEncryption
    {
        private const int KeyDerivationIterations = 10000;
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("ObservationApi.Client.Password");

        public static string Encrypt(string plainText, string username, string deviceId)
        {
            using (var aes = CreateAes(username, deviceId))
            using (var output = new MemoryStream())
            {
                aes.GenerateIV();
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var cryptoStream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(plainText);
                    cryptoStream.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string cipherText, string username, string deviceId)
        {
            var bytes = Convert.FromBase64String(cipherText);
            using (var aes = CreateAes(username, deviceId))
            {
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(bytes, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(bytes, iv.Length, bytes.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes(string username, string deviceId)
        {
            var aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(username + "|" + deviceId), Salt, KeyDerivationIterations, HashAlgorithmName.SHA256, 32);
            return aes;
        }
    }
}
