using System;
using System.Security.Cryptography;
using System.Text;

namespace Valrivan.ZenlaLia.Utils.Helpers
{
    public static class EncryptHelper
    {
        /// <summary>
        /// Decrypts downloaded data. Scheme (the producer of the data must match it):
        /// AES-CBC with PKCS7 padding; the key is the UTF-8 bytes of <paramref name="key"/>
        /// (16, 24 or 32 bytes: AES-128, -192 or -256); the IV is the first 16 bytes of that key.
        /// The data is the bare ciphertext (no IV or header).
        /// </summary>
        public static byte[] AesDecrypt(byte[] data, string key)
        {
            var keyBytes = Encoding.UTF8.GetBytes(key);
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
