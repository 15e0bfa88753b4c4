using System;
using System.Security.Cryptography;
using System.Text;

namespace Project.Common
{
    /// <summary>Decrypts the API keys the login hands out encrypted: AES in CBC mode with PKCS7 padding, the cipher text in base64.</summary>
    public static class AES
    {
        /// <summary>The plain text of the base64 cipher text under the key and IV; "" for an empty cipher text.</summary>
        public static string MyDecrypt(string cipherText, byte[] key, byte[] iv)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return "";
            }
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key;
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] cipher = Convert.FromBase64String(cipherText);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
        }
    }
}
