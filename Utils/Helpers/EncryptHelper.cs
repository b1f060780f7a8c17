using System;
using System.Security.Cryptography;
using System.Text;

namespace Valrivan.ZenlaLia.Utils.Helpers
{
    public static class EncryptHelper
    {
        /// <summary>
        /// Decrypts downloaded data. Scheme (the producer of the data must match it):
        /// AES-256-CBC with PKCS7 padding; the key is the UTF-8 bytes of <paramref name="key"/>,
        /// zero-padded or truncated to 32 bytes; the IV is the first 16 bytes of that key.
        /// The data is the bare ciphertext (no IV or header).
        /// </summary>
        public static byte[] AesDecrypt(byte[] data, string key)
        {
            var keyBytes = new byte[32];
            var given = Encoding.UTF8.GetBytes(key ?? string.Empty);
            Array.Copy(given, keyBytes, Math.Min(given.Length, keyBytes.Length));
            var iv = new byte[16];
            Array.Copy(keyBytes, iv, iv.Length);

            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = keyBytes;
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
