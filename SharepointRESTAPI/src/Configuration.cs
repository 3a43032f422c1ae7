using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SharepointRESTAPI
{
    /// <summary>
    /// Encryption of a saved connection (SharepointBase.Save/Load): TripleDES, CBC with PKCS7
    /// padding, under the library's key (SHA-256 of this class's full name, first 24 bytes). The
    /// text is base64 of a fresh 8-byte IV followed by the cipher text.
    /// </summary>
    public static class Configuration
    {
        private static byte[] Key()
        {
            using (var tSha = SHA256.Create())
                return tSha.ComputeHash(Encoding.UTF8.GetBytes(typeof(Configuration).FullName)).Take(24).ToArray();
        }

        public static string EncryptTDES(byte[] inData)
        {
            using (var tDes = TripleDES.Create())
            {
                tDes.Key = Key();
                tDes.GenerateIV();
                using (var tEncryptor = tDes.CreateEncryptor())
                    return Convert.ToBase64String(tDes.IV.Concat(tEncryptor.TransformFinalBlock(inData, 0, inData.Length)).ToArray());
            }
        }

        public static byte[] DecryptTDES(string inData)
        {
            var tRaw = Convert.FromBase64String(inData);
            using (var tDes = TripleDES.Create())
            {
                tDes.Key = Key();
                tDes.IV = tRaw.Take(8).ToArray();
                using (var tDecryptor = tDes.CreateDecryptor())
                    return tDecryptor.TransformFinalBlock(tRaw, 8, tRaw.Length - 8);
            }
        }
    }
}
