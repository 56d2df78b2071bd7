namespace Obrabex.Sdx.PackageProcessor {
	public interface INodeHandler {

		// Extracts file to a specific filename
		void ExtractNode( uint nodeId, string fileName, IExtractProgress progress);

		// Open a file
		void Open( uint nodeId );

		/// <summary>
		/// Tells the caller whether to extract the node before opening it.
		/// </summary>
		bool ShouldExtract {
			get;
		}
	}
}
