using System;
using System.Security.Cryptography;
using System.Text;

using Sollemex.CLib;

namespace Sollemex.CLibBase
{
    /// <summary>
    /// Hashes and keyed encoding of texts.
    /// </summary>
    public static class CUtils
    {
        /// <summary>
        /// A hash of the text as 32 hex digits, so that it can make a Guid.
        /// </summary>
        public static string Ch(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
            }
        }

        /// <summary>
        /// A short hash of the text, 8 hex digits.
        /// </summary>
        public static string Ch(string text, HashType hashType)
        {
            return Ch(text).Substring(0, 8);
        }

        /// <summary>
        /// A key derived from a text.
        /// </summary>
        public static string Gbck(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
            }
        }

        /// <summary>
        /// The text encoded with the key, as printable text.
        /// </summary>
        public static string Ec(string text, string key)
        {
            byte[] data = Encoding.UTF8.GetBytes(text ?? "");
            byte[] keyBytes = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(key) ? " " : key);

            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= keyBytes[i % keyBytes.Length];
            }
            return Convert.ToBase64String(data);
        }

        private static string ToHex(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
