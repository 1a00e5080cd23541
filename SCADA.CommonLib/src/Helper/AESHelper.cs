using System;
using System.Security.Cryptography;
using System.Text;

namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// AES加解密,密钥为UTF8字节(16/24/32位),ECB模式,PKCS7填充,密文为Base64
    /// </summary>
    public static class AESHelper
    {
        private static Aes Create(string key)
        {
            var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }

        public static string Encrypt(string plainText, string key)
        {
            using (var aes = Create(key))
            using (var encryptor = aes.CreateEncryptor())
            {
                var data = Encoding.UTF8.GetBytes(plainText ?? "");
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string cipherText, string key)
        {
            using (var aes = Create(key))
            using (var decryptor = aes.CreateDecryptor())
            {
                var data = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
