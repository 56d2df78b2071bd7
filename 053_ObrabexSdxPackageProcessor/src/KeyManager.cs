/*
 * Holds one secret key for a container and hands out copies of it for both data and header
 * encryption, whatever operation or algorithm is requested. The key is either generated for an
 * algorithm or supplied as a packed secret.
 */
using System;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.PackageProcessor
{
    public class KeyManager : IKeyRetrieval, IDisposable
    {
        Secret _key;

        private static Secret getKey(EncryptionAlgorithm algorithm)
        {
            return EncryptionKeyHelper.GeneratePackedKey(algorithm);
        }

        public EncryptionAlgorithm EncryptionAlgorithm { get; private set; }

        public KeyManager(EncryptionAlgorithm algorithm) : this(getKey(algorithm)) { }

        public KeyManager(Secret key)
        {
            if (key == null) throw new ArgumentNullException("key");
            SetKey(key);
        }

        public Secret GetDataKey(
            IContainer container,
            KeyOperation operation,
            EncryptionAlgorithmId encrAlgorithm,
            IStreamInfo streamInfo)
        {
            // Each call returns a fresh copy, which the caller owns and disposes.
            return _key.Copy();
        }

        public Secret GetHeaderKey(
            IContainer container,
            KeyOperation operation,
            EncryptionAlgorithmId encrAlgorithm,
            TransactionHeader transactionHeader)
        {
            return _key.Copy();
        }

        private void SetKey(Secret key)
        {
            using (Secret localKey = key.Copy())
            {
                // Packed keys put the algorithm id in the first byte and the key after it, so 33
                // bytes give the algorithm plus a 32-byte key. The plain array is zeroized once
                // the protected key is stored.
                byte[] secretKey = localKey.Unprotect().ToArray();
                EncryptionAlgorithm = (EncryptionAlgorithm)secretKey[0];
                _key = Secret.FromByteArray(secretKey, 1, secretKey.Length - 1, SecretProtection.none).Protect();
                Secret.Zeroize(secretKey);
            }
        }

        #region IDisposable Members

        public void Dispose() {
            // A second call finds the key null and does nothing.
            if (_key != null) _key.Dispose();
            _key = null;
        }

        #endregion
    }
}
