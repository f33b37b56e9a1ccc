// Stand-in for Encryption.Keys, the maker's own cipher library between phone and service, which no
// registry serves: AES-CBC with an HMAC-SHA256 tag, in base64, with one key for each bit count.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Encryption.Keys
{
    public class Key
    {
        private const int IV_LEN = 16;
        private const int TAG_LEN = 32;

        public string Encryption(int bits, string text)
        {
            byte[] encKey, macKey;
            GetKeys(bits, out encKey, out macKey);
            using (Aes aes = Aes.Create())
            {
                aes.Key = encKey;
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher;
                using (ICryptoTransform enc = aes.CreateEncryptor())
                    cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
                byte[] body = aes.IV.Concat(cipher).ToArray();
                using (HMACSHA256 mac = new HMACSHA256(macKey))
                    return Convert.ToBase64String(body.Concat(mac.ComputeHash(body)).ToArray());
            }
        }

        /// <summary>
        /// Throws on text that Encryption did not make with the same bit count.
        /// </summary>
        public string Decryption(int bits, string text)
        {
            byte[] encKey, macKey;
            GetKeys(bits, out encKey, out macKey);
            byte[] data = Convert.FromBase64String(text);
            if (data.Length < IV_LEN + TAG_LEN + 16)
                throw new CryptographicException("The text is not an encrypted value.");
            byte[] body = data.Take(data.Length - TAG_LEN).ToArray();
            using (HMACSHA256 mac = new HMACSHA256(macKey))
            {
                if (!mac.ComputeHash(body).SequenceEqual(data.Skip(body.Length)))
                    throw new CryptographicException("The text was not encrypted with this key.");
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = encKey;
                aes.IV = body.Take(IV_LEN).ToArray();
                using (ICryptoTransform dec = aes.CreateDecryptor())
                {
                    byte[] plain = dec.TransformFinalBlock(body, IV_LEN, body.Length - IV_LEN);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static void GetKeys(int bits, out byte[] encKey, out byte[] macKey)
        {
            using (SHA256 sha = SHA256.Create())
            {
                encKey = sha.ComputeHash(Encoding.UTF8.GetBytes("Encryption.Keys/enc/" + bits));
                macKey = sha.ComputeHash(Encoding.UTF8.GetBytes("Encryption.Keys/mac/" + bits));
            }
        }
    }
}
