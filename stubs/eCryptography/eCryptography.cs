// Stand-in for Eramake's eCryptography: written from this project's callers. It encrypts and
// decrypts for real (AES, key and IV derived here from fixed phrases, base64 text), but its
// ciphertext is its own: text encrypted by the original library does not decrypt here.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Eramake
{
    public class eCryptography
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("BrivoVia eCryptography stand-in key"));
        private static readonly byte[] IV = MD5.HashData(Encoding.UTF8.GetBytes("BrivoVia eCryptography stand-in iv"));

        /// <summary>The text's UTF-8 bytes, AES-encrypted, as base64.</summary>
        public static string Encrypt(string text)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text ?? string.Empty), IV));
            }
        }

        /// <summary>The text that Encrypt turned into the given base64.</summary>
        public static string Decrypt(string cipherText)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(cipherText ?? string.Empty), IV));
            }
        }
    }
}
