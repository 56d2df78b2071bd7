/*
 * Protects an entropy secret with a key derived from a user name and password. Encrypt appends a
 * fixed 8-byte marker to the entropy, encrypts it with AES-CBC under a key and IV from
 * PasswordDeriveBytes over a random 16-byte salt, and returns salt plus ciphertext with a short
 * version tag. Decrypt rebuilds the same name-and-password bytes, decrypts, and accepts the result
 * only when the marker is found at the end. IsSameVersion recomputes the tag to test stored data
 * against given credentials and entropy, and temporary plaintext buffers are wiped with
 * Secret.Zeroize in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;


namespace Obrabex.Common.Crypto
{
    public static class UserEntropyCryptor
    {
        /// <summary>
        /// Iteration count for PasswordDeriveBytes, also folded into the version tag.
        /// </summary>
        private const int Iterations = 1000;
        /// <summary>
        /// Appended to the entropy as 8 bytes via BitConverter and compared after decryption to
        /// detect a wrong password.
        /// </summary>
        private const long Magic = 6060198455916248894L;
        private const string HashAlg = "SHA256";
        private const int BitLength = 256;
        /// <summary>
        /// 256 &gt;&gt; 4 = 16 bytes of random salt stored at the start of the encrypted output.
        /// </summary>
        private const int SaltSizeBytes = (BitLength >> 4);

        /// <summary>
        /// Three outputs. First is the plaintext, which includes entropy and Magic Number for Validation.
        /// Second is the key material made of user name and password.
        /// Third is version which is a mixture of the passed in variables.
        /// </summary>
        private static void concat(string obrabexUserName, Secret obrabexPassword, Secret entropy,
            out byte[] uDataToEncrypt, out byte[] uUsernamePassword, out byte[] version)
        {
            byte[] uPassword = null;
            try
            {
                byte[] mEntropy = null;
                try
                {
                    using (var mObrabexPassword = obrabexPassword.Copy())
                    using (var mEntropy0 = entropy.Copy())
                    {
                        // Layout: upper-cased user name in Encoding.Default, two zero bytes left
                        // unwritten, then the password bytes. Example: "bob" with a 5-byte
                        // password gives 3 + 2 + 5 = 10 bytes. Decrypt builds the same layout, and
                        // the two must stay byte-identical.
                        var eun = Encoding.Default.GetBytes(obrabexUserName.ToUpperInvariant());
                        uPassword = mObrabexPassword.Unprotect().ToArray();
                        uUsernamePassword = new byte[eun.Length + sizeof(UInt16) + uPassword.Length];

                        eun.CopyTo(uUsernamePassword, 0);
                        uPassword.CopyTo(uUsernamePassword, eun.Length + sizeof(UInt16));

                        mEntropy = mEntropy0.Unprotect().ToArray();
                        // Plaintext is the entropy followed by Magic, so 32 bytes of entropy
                        // become 40.
                        uDataToEncrypt = new byte[8 + mEntropy.Length];
                        mEntropy.CopyTo(uDataToEncrypt, 0);
                        BitConverter.GetBytes(Magic).CopyTo(uDataToEncrypt, mEntropy.Length);
                        // The tag is the hash of name-and-password followed by the plaintext,
                        // folded in half: a 20-byte hash gives 10 tag bytes, each XORed with the
                        // low byte of Iterations (0xE8) at even positions and of Iterations >> 8
                        // (0x03) at odd ones.
                        using (var h = CryptoFactory.CreateSHA1())
                        {
                            h.TransformBlock(uUsernamePassword, 0, uUsernamePassword.Length, null, 0);
                            h.TransformFinalBlock(uDataToEncrypt, 0, uDataToEncrypt.Length);
                            
                            var hash = h.Hash;
                            var half = hash.Length / 2;
                            version = new byte[half];
                            for (var i = 0; i < half; i++)
                                version[i] = (byte)(hash[i] ^ hash[i + half] ^ (Iterations >> (8 * (i % 2))));
                        }
                    }
                }
                finally
                {
                    // Only the local copies are wiped here; the caller owns the out buffers
                    // uDataToEncrypt and uUsernamePassword and has to wipe them.
                    if (mEntropy != null)
                        Secret.Zeroize(mEntropy);
                }
            }
            finally
            {
                if (uPassword != null)
                    Secret.Zeroize(uPassword);
            }
        }

        /// <summary>
        /// Returns true only when the recomputed tag equals version in length and every byte; a
        /// null version returns false. The plaintext and key buffers produced by concat are wiped
        /// afterwards.
        /// </summary>
        public static bool IsSameVersion(string obrabexUserName, Secret obrabexPassword, Secret entropy, byte[] version)
        {
            byte[] EE = null;
            byte[] uUsernamePassword = null;
            try
            {
                byte[] calc;
                concat(obrabexUserName, obrabexPassword, entropy, out EE, out uUsernamePassword, out calc);
                
                if (calc == null || version == null)
                    return false;

                if (version.Length != calc.Length)
                    return false;

                for (var i = 0; i < version.Length; i++)
                    if (calc[i] != version[i])
                        return false;

                return true;
            }
            finally
            {
                if (EE != null)
                    Secret.Zeroize(EE);

                if (uUsernamePassword != null)
                    Secret.Zeroize(uUsernamePassword);
            }
        }

        public static void Encrypt(string obrabexUserName, Secret obrabexPassword, Secret entropy, out byte[] version, out byte[] EE)
        {
            byte[] uDataToEncrypt0 = null;
            byte[] uUsernamePassword = null;
            try
            {
                using (var mObrabexPassword = obrabexPassword.Copy())
                using (var entropy0 = entropy.Copy())
                {
                    // Fresh random salt per call, so encrypting the same entropy twice gives
                    // different outputs.
                    var pad = new byte[SaltSizeBytes];

                    CryptoFactory.Random.GetBytes(pad);
                    concat(obrabexUserName, obrabexPassword, entropy, out uDataToEncrypt0, out uUsernamePassword, out version);
                    var pdb = new PasswordDeriveBytes(uUsernamePassword, pad, HashAlg, Iterations);

                    using (var aes = CryptoFactory.CreateAES())
                    {
                        aes.Mode = CipherMode.CBC;
                        aes.Padding = PaddingMode.PKCS7;
                        // Key and IV come from one PasswordDeriveBytes stream: the first 32 bytes
                        // form the key and the next BlockSize / 8 (16 for AES) the IV, and Decrypt
                        // requests them in the same order.
                        using (var encryptor = aes.CreateEncryptor(pdb.GetBytes(BitLength / 8), pdb.GetBytes(aes.BlockSize / 8)))
                        {
                            var encrypted = encryptor.TransformFinalBlock(uDataToEncrypt0, 0, uDataToEncrypt0.Length);
                            // Output is salt followed by ciphertext: 40 plaintext bytes pad to 48
                            // under PKCS7, giving 16 + 48 = 64 bytes.
                            EE = new byte[pad.Length + encrypted.Length];
                            pad.CopyTo(EE, 0);
                            encrypted.CopyTo(EE, pad.Length);
                            return;
                        }
                    }
                }
            }
            finally
            {
                if (uDataToEncrypt0 != null)
                    Secret.Zeroize(uDataToEncrypt0);

                if (uUsernamePassword != null)
                    Secret.Zeroize(uUsernamePassword);
            }
        }

        /// <summary>
        /// Decrypts an entropy set previously encrypted, returns null
        /// if the user name, password or data do not match.
        /// </summary>
        /// <param name="obrabexUserName">The user name used for encryption.</param>
        /// <param name="obrabexPassword">The password used for encryption.</param>
        /// <param name="encryptedEntropy">Salt followed by the encrypted entropy.</param>
        /// <returns>Decrypted entropy, or null if not succeeded.</returns>
        public static unsafe Secret Decrypt(string obrabexUserName, Secret obrabexPassword, byte[] encryptedEntropy)
        {
            byte[] uPassword = null;
            byte[] magicInput = null;
            byte[] uDataToDecrypt0 = null;
            byte[] uUsernamePassword = null;

            try
            {
                using (var aes = CryptoFactory.CreateAES())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    // Anything shorter than salt plus one cipher block, 16 + 16 = 32 bytes, cannot
                    // hold a valid ciphertext and returns null.
                    if (encryptedEntropy.Length < SaltSizeBytes + (aes.BlockSize / 8))
                        return null;

                    byte[] pad;
                    using (var mObrabexPassword = obrabexPassword.Copy())
                    {
                        pad = new byte[SaltSizeBytes];
                        // The salt is the first SaltSizeBytes of the input, as written by Encrypt.
                        Buffer.BlockCopy(encryptedEntropy, 0, pad, 0, SaltSizeBytes);

                        var eun = Encoding.Default.GetBytes(obrabexUserName.ToUpperInvariant());

                        uPassword = mObrabexPassword.Unprotect().ToArray();
                        uUsernamePassword = new byte[eun.Length + sizeof(UInt16) + uPassword.Length];

                        eun.CopyTo(uUsernamePassword, 0);
                        uPassword.CopyTo(uUsernamePassword, eun.Length + sizeof(UInt16));
                    }
                    var pdb = new PasswordDeriveBytes(uUsernamePassword, pad, HashAlg, Iterations);
                    aes.Mode = CipherMode.CBC;
                    using (var decryptor = aes.CreateDecryptor(pdb.GetBytes(BitLength / 8), pdb.GetBytes(aes.BlockSize / 8)))
                    {
                        // A wrong password usually fails PKCS7 unpadding and lands in the
                        // CryptographicException handler; if the padding happens to pass, the
                        // Magic check in the last 8 bytes catches it, and the Secret is built from
                        // the first Length - 8 bytes before the finally block wipes the buffer.
                        uDataToDecrypt0 = decryptor.TransformFinalBlock(encryptedEntropy, SaltSizeBytes, encryptedEntropy.Length - SaltSizeBytes);
                        if (BitConverter.ToInt64(uDataToDecrypt0, uDataToDecrypt0.Length - 8) != Magic)
                            return null; // wrong password / entropy
                        // entropy without the magic number
                        fixed (byte* p = uDataToDecrypt0)
                            return new Secret(p, uDataToDecrypt0.Length - 8, SecretProtection.none).Protect();
                    }
                }
            }
            catch (CryptographicException)
            {
                // Any CryptographicException, such as bad padding, becomes null, so callers see a
                // failed match instead of an exception.
                return null;
            }
            finally
            {
                // Intermediate plaintext and key material is wiped whichever way the method exits.
                if (uDataToDecrypt0 != null)
                    Secret.Zeroize(uDataToDecrypt0);

                if (magicInput != null)
                    Secret.Zeroize(magicInput);

                if (uUsernamePassword != null)
                    Secret.Zeroize(uUsernamePassword);

                if (uPassword != null)
                    Secret.Zeroize(uPassword);
            }
        }
    }
}
