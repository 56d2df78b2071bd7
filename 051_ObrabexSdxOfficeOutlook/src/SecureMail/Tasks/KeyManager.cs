namespace Obrabex.Sdx.Office.Outlook.SecureMail.Tasks
{
    using Obrabex.Common.Crypto;
    using Obrabex.Sdx.Container;

    /// <summary>
    /// Provides services for the provision of crypto keys.
    /// </summary>
    internal class KeyManager : IKeyRetrieval
    {
        /// <summary>
        /// The key.
        /// </summary>
        private readonly Secret _key;

        /// <summary>
        /// Initialises a new instance of the KeyManager class.
        /// </summary>
        /// <param name="key">The key.</param>
        public KeyManager(Secret key)
        {
            // Works on a copy, so the caller's secret is not changed or disposed.
            using (var copy = key.Copy())
            {
                var oldKey = copy.Unprotect().ToArray();
                // Drops the first byte of the supplied secret and keeps the rest as the key; for
                // example, 33 bytes give a 32-byte key.
                _key = Secret.FromByteArray(oldKey, 1, oldKey.Length - 1, SecretProtection.Unprotected).Protect();
                // The unprotected plain copy is wiped as soon as the protected key exists.
                Secret.Zeroize(oldKey);
            }
        }

        /// <summary>
        /// Get the data key for the container.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="operation">The operation to be performed, i.e. protection/verification.</param>
        /// <param name="encrAlgorithm">The encryption algorithm to be used.</param>
        /// <param name="streamInfo">The stream information.</param>
        /// <returns>The data key.</returns>
        public Secret GetDataKey(IContainer container, KeyOperation operation, EncryptionAlgorithmId encrAlgorithm, IStreamInfo streamInfo)
        {
            // The same key serves every stream and the header, whatever the container, operation
            // or algorithm; a copy is returned so the caller may dispose it.
            return _key.Copy();
        }

        /// <summary>
        /// Get the header key for the container.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="operation">The operation to be performed, i.e. protection/verification.</param>
        /// <param name="encrAlgorithm">The encryption algorithm to be used.</param>
        /// <param name="transactionHeader">The transaction header.</param>
        /// <returns>The header key.</returns>
        public Secret GetHeaderKey(IContainer container, KeyOperation operation, EncryptionAlgorithmId encrAlgorithm, TransactionHeader transactionHeader)
        {
            return _key.Copy();
        }
    }
}
