/*
 * Chooses the cipher and hash implementations for the rest of the code. A static FIPS-only flag,
 * read from Windows policy, switches AES, SHA-1 and SHA-256 to the CryptoServiceProvider classes.
 * MD5 and both HMACs ignore the flag.
 */
using System;
using System.Security.Cryptography;

namespace Obrabex.Common.Crypto
{
    /// <summary>Creates the algorithms the product uses; FIPS-validated providers where Windows demands them.</summary>
    public static class CryptoFactory
    {
        /// <summary>
        /// Defaults to false, so until InitializeFromRegistry runs, every factory method uses the
        /// default providers.
        /// </summary>
        private static bool s_fipsOnly;

        public static bool IsWindows { get; } = Environment.OSVersion.Platform == PlatformID.Win32NT;
        public static bool IsMono { get; } = Type.GetType("Mono.Runtime") != null;
        public static RandomNumberGenerator Random { get; } = RandomNumberGenerator.Create();

        /// <summary>Reads the Windows FIPS policy (HKLM\System\CurrentControlSet\Control\Lsa); no-op elsewhere.</summary>
        public static void InitializeFromRegistry()
        {
            if (IsWindows)
                s_fipsOnly = CryptoConfig.AllowOnlyFipsAlgorithms;
        }

        public static SymmetricAlgorithm CreateAES()
        {
            // AES comes back in CBC/PKCS7 mode; callers needing raw blocks, such as
            // ProcessSingleBlock and AesKeyWrap, switch the mode themselves.
            var aes = s_fipsOnly ? new AesCryptoServiceProvider() : Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }

        public static HashAlgorithm CreateSHA1() => s_fipsOnly ? new SHA1CryptoServiceProvider() : SHA1.Create();
        public static HashAlgorithm CreateSHA256() => s_fipsOnly ? new SHA256CryptoServiceProvider() : SHA256.Create();
        public static HashAlgorithm CreateMD5() => MD5.Create();
        public static HMAC CreateHMACSHA256() => new HMACSHA256();
        public static HMAC CreateHMACSHA1() => new HMACSHA1();
    }
}
