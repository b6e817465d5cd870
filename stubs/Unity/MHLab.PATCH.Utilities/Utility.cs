// Stand-in for the MHLab PATCH asset's Utility and Rijndael helpers: size formatting and decrypting text.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace MHLab.PATCH.Utilities
{
    public static class Utility
    {
        static readonly string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>
        /// Size in powers of 1024 with the given decimals, e.g. 1536 with 2 gives "1.50 KB".
        /// </summary>
        public static string FormatSizeBinary(long size, int decimals)
        {
            double value = size;
            int unit = 0;
            while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("F" + Math.Max(0, decimals), CultureInfo.InvariantCulture) + " " + units[unit];
        }
    }

    /// <summary>
    /// AES (Rijndael, 128-bit blocks) in CBC mode with PKCS7 padding. The key is SHA-256 of the key
    /// text and the IV is MD5 of it (both UTF-8); the ciphertext is Base64 text.
    /// </summary>
    public static class Rijndael
    {
        public static string Decrypt(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            using (MD5 md5 = MD5.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.IV = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
        }
    }
}
