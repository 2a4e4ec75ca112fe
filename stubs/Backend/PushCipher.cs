// Stand-in for the Elvilia backend and the PubNub SDK, which cannot be had here: the cipher of push
// messages, shared by both stand-ins (the PubNub project compiles this same file).
// AES-256-CBC with PKCS7 padding; key = the first 32 characters of the lowercase hex SHA-256 of the
// cipher key (as ASCII bytes); IV = the 16 ASCII bytes "0123456789012345"; text is UTF-8, output base64.
using System;
using System.Security.Cryptography;
using System.Text;

namespace PubNubMessaging.Core
{
    internal static class PushCipher
    {
        private static readonly byte[] Iv = Encoding.ASCII.GetBytes("0123456789012345");

        private static byte[] Key(string cipherKey)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.ASCII.GetBytes(cipherKey));
                var hex = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                return Encoding.ASCII.GetBytes(hex.Substring(0, 32));
            }
        }

        private static byte[] Run(string cipherKey, byte[] input, bool encrypt)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = Key(cipherKey);
                aes.IV = Iv;
                using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                    return transform.TransformFinalBlock(input, 0, input.Length);
            }
        }

        public static string Encrypt(string cipherKey, string plainText)
        {
            return Convert.ToBase64String(Run(cipherKey, Encoding.UTF8.GetBytes(plainText), true));
        }

        public static string Decrypt(string cipherKey, string base64)
        {
            return Encoding.UTF8.GetString(Run(cipherKey, Convert.FromBase64String(base64), false));
        }

        /// <summary>False (and null) when the text is not base64 or does not decrypt with this key.</summary>
        public static bool TryDecrypt(string cipherKey, string base64, out string plainText)
        {
            try
            {
                plainText = Decrypt(cipherKey, base64);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException || e is ArgumentException)
            {
                plainText = null;
                return false;
            }
        }
    }
}
