/*
 * Computes an MD5 hash of a principal GUID followed by a password and returns it as lowercase hex,
 * 32 characters for the 16-byte hash.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Daltetec.Pelriro.Sys.Login.Common
{
    public static class LoginHelper
    {
        private static MD5 _MD5 = MD5.Create();
        
        private static string GetMd5Hash(byte[] input)
        {
            // Get the hash code
            byte[] hash;
            // One MD5 instance is shared by all callers, so the lock serialises ComputeHash.
            lock (_MD5)
                hash = _MD5.ComputeHash(input);
            
            // Build the string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
                sb.Append(hash[i].ToString("x2"));
            
            return sb.ToString();
        }

        public static string EncryptMD5Password(Guid pricipalId, string plainTextPassword)
        {
            byte[] userIdBinary = pricipalId.ToByteArray();
            // The password is encoded as UTF-16 little-endian, two bytes per character, and
            // appended after the 16 GUID bytes.
            byte[] passwordBinary = Encoding.Unicode.GetBytes(plainTextPassword);
            byte[] buf = new byte[userIdBinary.Length + passwordBinary.Length];
            Buffer.BlockCopy(userIdBinary, 0, buf, 0, userIdBinary.Length);
            Buffer.BlockCopy(passwordBinary, 0, buf, userIdBinary.Length, passwordBinary.Length);
            return GetMd5Hash(buf);
        }
    }
}
