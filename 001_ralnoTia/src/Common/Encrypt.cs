using System;
using System.Security.Cryptography;
using System.Text;

namespace ralnoTia.Common
{
    /// <summary>
    /// The cipher of the encrypted settings (the mysql connection string, "store", terminal MIDs):
    /// AES-256-CBC with the key below, a random IV in front of the ciphertext, all in base64.
    /// </summary>
    public static class Encrypt
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("pos-settings-cipher-key-32-bytes");

        public static string StringEncrypt(this string text)
        {
            using Aes aes = Aes.Create();
            aes.Key = Key;
            byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            byte[] all = new byte[aes.IV.Length + data.Length];
            aes.IV.CopyTo(all, 0);
            data.CopyTo(all, aes.IV.Length);
            return Convert.ToBase64String(all);
        }

        public static string StringDecrypt(this string cipher)
        {
            byte[] all = Convert.FromBase64String(cipher.Trim());
            using Aes aes = Aes.Create();
            aes.Key = Key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(all.AsSpan(16), all.AsSpan(0, 16)));
        }
    }
}
