/*
 * Gives each file path its own machine-wide named mutex: Global\ plus the Base64 SHA-1 of the
 * path's UTF-16 bytes. Paths differing only in case get different locks.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Obrabex.Sdx.Common
{
    public class SdxFileLock : MutexLock
    {
        public SdxFileLock(string filePath)
            : base(string.Format("{0}{1}", @"Global\", GetMutexName(filePath)))
        {
        }

        private static string GetMutexName(string filePath)
        {
            byte[] fileBytes = Encoding.Unicode.GetBytes(filePath);

            SHA1 sha1 = SHA1.Create();

            return Convert.ToBase64String(sha1.ComputeHash(fileBytes));
        }
    }
}
