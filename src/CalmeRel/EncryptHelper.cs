using System;
using System.Security.Cryptography;
using System.Text;

namespace CalmeRel
{
    /// <summary>
    /// DES (CBC, PKCS7) with Base64 text. The key is an 8-character string, its bytes are also the IV.
    /// </summary>
    public static class EncryptHelper
    {
        public static string DesEncrypt(string plain, string key)
        {
            using (DES des = CreateDes())
            {
                byte[] keyBytes = Encoding.ASCII.GetBytes(key);
                using (ICryptoTransform encryptor = des.CreateEncryptor(keyBytes, keyBytes))
                {
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plain);
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
                }
            }
        }

        // A wrong key or bad text throws (CryptographicException or FormatException).
        public static string DesDecrypt(string cipher, string key)
        {
            using (DES des = CreateDes())
            {
                byte[] keyBytes = Encoding.ASCII.GetBytes(key);
                using (ICryptoTransform decryptor = des.CreateDecryptor(keyBytes, keyBytes))
                {
                    byte[] cipherBytes = Convert.FromBase64String(cipher);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
                }
            }
        }

        // The first 8 hex digits (uppercase) of the MD5 of the user id.
        public static string GenerateDesKeyByString(string userID)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(userID));
                var key = new StringBuilder(8);
                for (int n = 0; n < 4; ++n)
                {
                    key.Append(hash[n].ToString("X2"));
                }
                return key.ToString();
            }
        }

        private static DES CreateDes()
        {
            DES des = DES.Create();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            return des;
        }
    }
}
