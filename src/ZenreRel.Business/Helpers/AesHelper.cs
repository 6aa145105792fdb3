using System;
using System.Security.Cryptography;
using System.Text;

namespace ZenreRel.Business.Helpers
{
    /// <summary>
    /// AES-CBC with the key it is given. The encrypted text is Base64 of the 16-byte IV followed
    /// by the cipher text, so it fits in a JSON string and carries what DecryptToString needs.
    /// </summary>
    public class AesHelper
    {
        private readonly byte[] _key;

        public AesHelper(byte[] key)
        {
            _key = key;
        }

        /// <summary>
        /// With randomIv a fresh IV is drawn, so the same text encrypts differently each time;
        /// without it the IV is all zeros and the same text always gives the same result.
        /// </summary>
        public string EncryptToString(string plainText, bool randomIv)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                aes.IV = new byte[16];
                if (randomIv)
                    aes.GenerateIV();

                using (var encryptor = aes.CreateEncryptor())
                {
                    var plainBytes = Encoding.UTF8.GetBytes(plainText);
                    var cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

                    var result = new byte[aes.IV.Length + cipherBytes.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipherBytes, 0, result, aes.IV.Length, cipherBytes.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>
        /// Throws when the text is not Base64 or was not encrypted with this key.
        /// </summary>
        public string DecryptToString(string cipherText)
        {
            var data = Convert.FromBase64String(cipherText);
            if (data.Length < 32)
                throw new CryptographicException("The text is too short to be encrypted data.");

            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                var iv = new byte[16];
                Buffer.BlockCopy(data, 0, iv, 0, 16);
                aes.IV = iv;

                using (var decryptor = aes.CreateDecryptor())
                {
                    var plainBytes = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }
    }
}
