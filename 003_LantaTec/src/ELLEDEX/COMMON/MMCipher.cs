/*
 * Encrypts and decrypts stored passwords with AES-256 in CBC mode and PKCS7 padding. CreateAes
 * derives both key and IV from the key text and salt, so Encrypt and Decrypt must get the same
 * pair to round-trip. GetSalt derives that salt from the key alone.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Stored passwords: AES-256 with key and IV drawn by PBKDF2 from the user name and its salt,
    /// as base64. The same password and user always give the same text, as the login compares
    /// cipher texts.
    /// </summary>
    public static class MMCipher
    {
        /// <summary>
        /// Changing this count changes every derived key, so texts already stored would no longer
        /// decrypt.
        /// </summary>
        const int ITERATIONS = 10000;

        public static string GetSalt(string key)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // The salt depends only on the key, so it can be recomputed from the user name at
                // login rather than stored.
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes("MMCipher:" + (key ?? ""))));
            }
        }

        public static string Encrypt(string plain, string key, string salt)
        {
            using (Aes aes = CreateAes(key, salt))
            using (ICryptoTransform enc = aes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(plain ?? "");
                return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string cipher, string key, string salt)
        {
            using (Aes aes = CreateAes(key, salt))
            using (ICryptoTransform dec = aes.CreateDecryptor())
            {
                // Bad base64 throws FormatException; a wrong key or salt usually fails the padding
                // check with CryptographicException.
                byte[] data = Convert.FromBase64String(cipher ?? "");
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
            }
        }

        static Aes CreateAes(string key, string salt)
        {
#pragma warning disable SYSLIB0060 // the static Pbkdf2 is not in net48
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(key ?? "", Encoding.UTF8.GetBytes(salt ?? ""), ITERATIONS, HashAlgorithmName.SHA256))
            {
                Aes aes = Aes.Create();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // Key and IV are consecutive bytes of one PBKDF2 stream: bytes 0–31 form the key
                // and 32–47 the IV, so these two reads must stay in this order.
                aes.Key = kdf.GetBytes(32);
                aes.IV = kdf.GetBytes(16);
                return aes;
            }
        }
    }
}
