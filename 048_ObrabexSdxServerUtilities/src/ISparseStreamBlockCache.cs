/*
 * Stores and looks up cached blocks as byte arrays, keyed by a sparse stream and a string id.
 */
namespace Obrabex.Sdx.Server.Utilities
{
	public interface ISparseStreamBlockCache
	{
		byte[] FindBlob(SparseStreamBase stream, string id);
		void SetBlob(SparseStreamBase stream, string id, byte[] data);
	}
}
