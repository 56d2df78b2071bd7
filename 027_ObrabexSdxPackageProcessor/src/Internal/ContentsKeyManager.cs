using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.PackageProcessor.Internal
{
    ////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Manages container keys for the container encryption engine.
    /// </summary>
    internal class ContentsKeyManager : IKeyRetrieval
    {
        private readonly Secret _key;

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Initializes a new instance of the ContentsKeyManager class.
        /// </summary>
        /// <param name="key">Text of key.</param>
        public ContentsKeyManager(Secret key)
        {
            _key = key;
        }

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Retrieves the key to use for the directory and contents.
        /// </summary>
        /// <returns>Byte array of key (or null).</returns>
        public Secret GetDataKey(IContainer container, KeyOperation operation, EncryptionAlgorithmId encrAlgorithm, IStreamInfo streamInfo)
        {
            // A separate key is derived for each media id at the size the algorithm needs; with no
            // secret, null is returned.
            return _key == null ? null : _key.DeriveKey(container.SDXParameters.MediaId, AlgorithmId.GetKeySize(encrAlgorithm));
        }

        ////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the header encryption key.
        /// </summary>
        /// <param name="container">Container making the request.</param>
        /// <param name="operation">Operation the key is required for.</param>
        /// <param name="encrAlgorithm">Encryption algorithm the key is required for.</param>
        /// <param name="transactionHeader">Transaction header requiring the key.</param>
        /// <returns>Returns the header key. Otherwise, null.</returns>
        public Secret GetHeaderKey(IContainer container, KeyOperation operation, EncryptionAlgorithmId encrAlgorithm, TransactionHeader transactionHeader)
        {
            // Uses the same derivation as the data key, so header and contents share one derived
            // key for a given media id and algorithm.
            return _key == null ? null : _key.DeriveKey(container.SDXParameters.MediaId, AlgorithmId.GetKeySize(encrAlgorithm));
        }
    }
}
