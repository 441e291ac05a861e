/*
 * Helpers for the client credential: a random alphanumeric nonce and a Base64 MD5 signature of a
 * nonce and a key.
 */
using Pridabex.Util;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Pridabex.LIMS
{
    public static class Md5Helper
    {
        private const string CHR = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        public static string GetRandom(int length)
        {
            string code = string.Empty;
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < length; i++)
                {
                    random.GetBytes(buffer);
                    // Each character takes four random bytes as an unsigned int modulo 62 to index
                    // CHR; length 16 gives 16 characters, and length 0 gives an empty string.
                    code += CHR[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)CHR.Length)];
                }
            }

            return code;
        }

        public static string ComputeMd5(string key, string data)
        {
            MD5 md5 = MD5.Create();
            // The hashed text is data, a colon, then key; a nonce "abc" with key "CLIENT" hashes
            // "abc:CLIENT".
            var bytes = Encoding.ASCII.GetBytes($"{data}:{key}");

            return md5.ComputeHash(bytes).ToBase64();
        }
    }
}
