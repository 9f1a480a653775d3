using System;
using System.Security.Cryptography;
using System.Text;

namespace Bribevan
{
    /// <summary>
    /// 用字符串Key做AES加密，结果为Base64(随机IV + 密文)
    /// </summary>
    public static class Aes
    {
        private static byte[] Key(string key)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
        }

        public static string Encrypt(string value, string key)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = Key(key);
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var data = Encoding.UTF8.GetBytes(value);
                    var cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    var result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <returns>空的或无法解密的文本返回Default</returns>
        public static string Decrypt(string text, string key, string Default)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Default;
            }
            try
            {
                var data = Convert.FromBase64String(text);
                using (var aes = System.Security.Cryptography.Aes.Create())
                {
                    aes.Key = Key(key);
                    var iv = new byte[aes.BlockSize / 8];
                    Array.Copy(data, iv, iv.Length);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                    }
                }
            }
            catch
            {
                return Default;
            }
        }
    }
}
