/*
 * Supplies container header and data keys from one Secret: each request derives a key from the
 * container's SDX MediaId, sized for the requested algorithm, so both keys match when the
 * algorithms match.
 */
using Obrabex.Sdx.Container;
using Obrabex.Common.Crypto;

namespace Obrabex.Sdx.PackageProcessor.Internal {
	class ContentsKeyManager : IKeyRetrieval {

		readonly Secret _key;
		
		public ContentsKeyManager( Secret key ) {
			_key = key;
		}

		#region IKeyRetrieval Members

		public Secret GetDataKey( IContainer container, KeyOperation operation, EncryptionAlgorithmId encrAlgorithm, IStreamInfo streamInfo ) {

			// Without a key no derivation is attempted and null is returned.
			if (_key == null) {
				return null;
			}

			return _key.DeriveKey( container.SDXParameters.MediaId, AlgorithmId.GetKeySize( encrAlgorithm ) );
		}

		public Secret GetHeaderKey( IContainer container, KeyOperation operation, EncryptionAlgorithmId encrAlgorithm, TransactionHeader transactionHeader ) {

			if(_key == null) {
				return null;
			}

			return _key.DeriveKey( container.SDXParameters.MediaId, AlgorithmId.GetKeySize( encrAlgorithm ) );
		}

		#endregion
	}
}
