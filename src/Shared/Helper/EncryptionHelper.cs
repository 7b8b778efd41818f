using System.Security.Cryptography;
using System.Text;
using Shared.Constant;

namespace Shared.Helper
{
    /// <summary>
    /// AES-GCM with the key in GlobalConstant: the text comes out as base64 of nonce, tag and
    /// cipher text, and Decrypt throws when any of it was altered.
    /// </summary>
    public static class EncryptionHelper
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;

        public static string Encrypt(string plainText)
        {
            var plain = Encoding.UTF8.GetBytes(plainText);
            var data = new byte[NonceSize + TagSize + plain.Length];
            var nonce = data.AsSpan(0, NonceSize);
            RandomNumberGenerator.Fill(nonce);
            using var aes = new AesGcm(Encoding.UTF8.GetBytes(GlobalConstant.EncryptionKey), TagSize);
            aes.Encrypt(nonce, plain, data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize));
            return Convert.ToBase64String(data);
        }

        public static string Decrypt(string cipherText)
        {
            var data = Convert.FromBase64String(cipherText);
            var plain = new byte[data.Length - NonceSize - TagSize];
            using var aes = new AesGcm(Encoding.UTF8.GetBytes(GlobalConstant.EncryptionKey), TagSize);
            aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
