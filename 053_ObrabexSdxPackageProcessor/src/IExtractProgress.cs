/*
 * Callback polled during extraction with the amount done so far.
 */
namespace Obrabex.Sdx.PackageProcessor {
	public interface IExtractProgress {
		bool ShouldCancel( long done );
	}
}
