using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace WcfFrimsLibrary.cryption
{
    /// <summary>
    /// Decrypts what a web page encrypted with the service's RSA public key (PKCS#1 v1.5, base64).
    /// The private key is an RSA XML string; an empty one means the service's own pair, kept in the ini folder as
    /// rsa_private.xml and rsa_public.xml and made there on first use.
    /// </summary>
    public class JsEncryptHelper
    {
        public const string PRIVATE_KEY_FILE = "rsa_private.xml";
        public const string PUBLIC_KEY_FILE = "rsa_public.xml";

        private string privateKey;

        public JsEncryptHelper(string privateKey, string publicKey)
        {
            this.privateKey = privateKey;
            if (string.IsNullOrEmpty(privateKey))
                LoadKeys();
        }

        public string Decrypt(string text)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(privateKey);
                byte[] data = rsa.Decrypt(Convert.FromBase64String(text), false);
                return Encoding.UTF8.GetString(data);
            }
        }

        private void LoadKeys()
        {
            string iniPath = Utilities.GetIniPath();
            Directory.CreateDirectory(iniPath);
            string privateFile = Path.Combine(iniPath, PRIVATE_KEY_FILE);
            string publicFile = Path.Combine(iniPath, PUBLIC_KEY_FILE);
            if (!File.Exists(privateFile))
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
                {
                    File.WriteAllText(publicFile, rsa.ToXmlString(false));
                    File.WriteAllText(privateFile, rsa.ToXmlString(true));
                }
            }
            privateKey = File.ReadAllText(privateFile);
        }
    }
}
