using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Brameno.MelbeBex.TMTPaymentApiEncrypterAndDecrypter
{
    /// <summary>
    /// AES-CBC with PKCS7 padding: the key is the UTF-8 bytes of the key string (32 characters for
    /// AES-256), the IV is 16 zero bytes and the ciphertext is Base64.
    /// </summary>
    public static class AesOperation
    {
        public static string DecryptString(string key, string cipherText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = new byte[16];

                using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cipherText)))
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                using (StreamReader streamReader = new StreamReader(cryptoStream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }
    }
}
