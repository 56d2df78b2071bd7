/*
 * Builds sector transformers from a Secret whose byte 0 holds a SectorEncryptionAlgorithm value
 * and whose remaining bytes hold one or two raw keys. GenerateKey creates such a Secret from
 * random bytes. IsKeyValid and CreateTransform each unprotect a copy, look up the key count and
 * key size through GetKeyInfo, and check the length before reading any key bytes. CreateTransform
 * then splits the bytes into a data key and a tweak key, sets up the AES instance from
 * CreateAlgorithm with no padding, and hands everything to a CBC or XTS transformer. It zeroizes
 * its scratch key arrays on every exit.
 */
using System;
using System.Security.Cryptography;

namespace Obrabex.Common.Crypto
{
    [Obsolete("Use EncryptionKeyHelper instead")]
    public class SectorEncryptionProvider
    {
        /// <summary>
        /// Set by Dispose(bool); the provider holds no other state, so disposing only flips this
        /// flag.
        /// </summary>
        bool _disposed;

        public SectorEncryptionProvider()
        {
        }

        /// <summary>
        /// Default is replaced by Aes256_1key_CBC, and any algorithm GetKeyInfo does not know
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public Secret GenerateKey(SectorEncryptionAlgorithm algorithm)
        {
            return generateSecret(algorithm);
        }

        public ISectorTransformer CreateDecryptor(Secret key)
        {
            return CreateTransform(false, key);
        }

        public ISectorTransformer CreateEncryptor(Secret key)
        {
            return CreateTransform(true, key);
        }

        public bool IsKeyValid(Secret key)
        {
            if (key == null)
            {
                return false;
            }

            // Unprotecting happens on a copy so the caller's Secret keeps its protection, and the
            // copy is disposed when the check ends.
            using (var k = key.Copy())
            {
                k.Unprotect();
                int keys, keysize;
                // A key is valid when byte 0 names a known algorithm and the Secret holds at least
                // the id byte plus keys*keysize bytes, e.g. Aes128_1key_CBC needs 1 + 1*16 = 17
                // bytes; extra trailing bytes are accepted.
                if (!GetKeyInfo((SectorEncryptionAlgorithm)k[0], out keys, out keysize) || keys == 0 || key.Length < keysize * keys + 1)
                {
                    return false;
                }
            }

            return true;
        }

        private ISectorTransformer CreateTransform(bool bEncrypt, Secret secret)
        {
            int keys, keysize;
            ICryptoTransform cApp = null;
            ICryptoTransform cXor = null;

            using (Secret defenseSecret = secret.Copy())
            {
                defenseSecret.Unprotect();

                var algorithm = (SectorEncryptionAlgorithm)defenseSecret[0];

                // Same rule as IsKeyValid, but an invalid key throws instead of returning false.
                if (!GetKeyInfo(algorithm, out keys, out keysize) || keys == 0 || defenseSecret.Length < (keysize * keys + 1))
                {
                    throw new ArgumentOutOfRangeException("secret", "Invalid key specified");
                }

                byte[] keyArray = null;
                byte[] xorKeyArray = null;

                try
                {
                    keyArray = new byte[keysize];
                    xorKeyArray = new byte[keysize];

                    // The data key is bytes 1..keysize. With one key the tweak key repeats those
                    // same bytes; otherwise it is the next keysize bytes. For a single 32-byte
                    // key, bytes 1-32 fill both arrays.
                    for (int i = 0; i < keysize; ++i)
                    {
                        keyArray[i] = defenseSecret[i + 1];
                        if (keys == 1)
                        {
                            xorKeyArray[i] = keyArray[i];
                        }
                        else
                        {
                            xorKeyArray[i] = defenseSecret[i + keysize + 1];
                        }
                    }

                    var prov = CreateAlgorithm(algorithm);

                    if (algorithm == SectorEncryptionAlgorithm.Aes256_1key_CBC || algorithm == SectorEncryptionAlgorithm.Aes128_1key_CBC)
                    {
                        prov.Padding = PaddingMode.None;
                        prov.Mode = CipherMode.CBC;

                        // The raw key is wrapped in an unprotected Secret for the CBC transformer,
                        // and this local wrapper is disposed once the constructor returns.
                        using (var secretKey = Secret.FromByteArray(keyArray, SecretProtection.none))
                        {
                            return new CbcSectorTransformer(prov, secretKey, xorKeyArray, bEncrypt);
                        }
                    }
                    else
                    {
                        prov.Padding = PaddingMode.None;
                        prov.Mode = CipherMode.ECB;


                        // The data transform follows bEncrypt, while the tweak transform is always
                        // an encryptor, because the sector tweak is encrypted in both directions.
                        if (bEncrypt)
                        {
                            cApp = prov.CreateEncryptor(keyArray, null);
                        }
                        else
                        {
                            cApp = prov.CreateDecryptor(keyArray, null);
                        }

                        cXor = prov.CreateEncryptor(xorKeyArray, null);

                        var t = bEncrypt ? (ISectorTransformer)new XtsSectorEncryptor(prov, cApp, cXor) : new XtsSectorDecryptor(prov, cApp, cXor);
                        // Clearing the locals hands ownership of both transforms to the
                        // transformer, so the finally block leaves them alone; if construction
                        // throws, they are still set and get disposed.
                        cApp = null;
                        cXor = null;

                        return t;
                    }

                }
                finally
                {
                    if (cApp != null)
                    {
                        cApp.Dispose();
                    }
                    if (cXor != null)
                    {
                        cXor.Dispose();
                    }
                    // Runs on every exit, including exceptions, so raw key bytes do not linger in
                    // these arrays.
                    Secret.Zeroize(keyArray);
                    Secret.Zeroize(xorKeyArray);
                }

            }
        }

        /// <summary>
        /// Create the correct algorithm given the enum value
        /// </summary>
        /// <returns>created Algorithm</returns>
        [Obsolete]
        protected virtual SymmetricAlgorithm CreateAlgorithm(SectorEncryptionAlgorithm alg)
        {
            // Ignores alg and returns AES for every value; derived classes can override this.
            return CryptoFactory.CreateAES();
        }


        #region Static Methods

        [Obsolete]
        private static bool GetKeyInfo(SectorEncryptionAlgorithm alg, out int keys, out int keysize)
        {
            switch (alg)
            {
                case SectorEncryptionAlgorithm.Aes256_1key_CBC:
                    keys = 1;
                    keysize = 32;
                    return true;
                case SectorEncryptionAlgorithm.Aes128_1key_CBC:
                    keys = 1;
                    keysize = 16;
                    return true;
                default:
                    keys = 0;
                    keysize = 0;
                    return false;
            }
        }

        /// <summary>
        /// Generate a key appropriate for a given algorithm
        /// </summary>
        /// <param name="algorithm">The algorithm the key is for (not the Default option)</param>
        /// <returns>The new key as a secret</returns>
        [Obsolete]
        internal static Secret generateSecret(SectorEncryptionAlgorithm algorithm)
        {
            if (algorithm == SectorEncryptionAlgorithm.Default)
            {
                // Best algorithm choice currently
                algorithm = SectorEncryptionAlgorithm.Aes256_1key_CBC;
            }

            int keys, keysize;
            if (!GetKeyInfo(algorithm, out keys, out keysize))
            {
                throw new ArgumentOutOfRangeException("algorithm", "Key for this algorithm cannot be generated");
            }

            // The layout is one id byte followed by keys*keysize random bytes, e.g. 1 + 1*32 = 33
            // bytes for Aes256_1key_CBC. The random first byte is then overwritten with the
            // algorithm id.
            Secret key = Secret.FromRandomBytes(keys * keysize + 1);
            // The id is written between Unprotect and Protect so the returned Secret is protected
            // again.
            key.Unprotect();
            key[0] = (byte)algorithm;
            key.Protect();
            return key;
        }
        #endregion

        #region IDisposable Members

        ~SectorEncryptionProvider()
        {
            Dispose(false);
        }



        public void Dispose()
        {
            Dispose(true);
            // Cleanup already ran, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        private void throwIfDisposed()
        {
            if (_disposed)
            {
                throw new System.ObjectDisposedException(this.GetType().ToString());
            }
        }

        /// <summary>
        /// Repeated calls return early; with nothing to release, both the finalizer and Dispose
        /// only mark the instance disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
        }
        #endregion

    }

}
