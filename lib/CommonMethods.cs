using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace FT.iNetNet
{
    public class CommonMethods
    {
        // AES-256-CBC with the SHA-256 of the ENCRYPTION_KEY setting as key; the stored text is Base64 of the IV followed by the cipher text.
        public static string Decrypting(string strEncrypted)
        {
            byte[] data = Convert.FromBase64String(strEncrypted);
            byte[] iv = new byte[16];
            Array.Copy(data, iv, iv.Length);
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                byte[] key = sha.ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["ENCRYPTION_KEY"]));
                return Encoding.UTF8.GetString(aes.CreateDecryptor(key, iv).TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
            }
        }
    }
}
