using Obrabex.Sdx.Container;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.PackageProcessor {
	/// <summary>
	/// Read access to an opened package; nodes are addressed by their numeric id.
	/// </summary>
	public interface IContainerReader {

		IDirectoryNode RootNode { get; }
		string PackageLabel { get; }

		CreatorInfo CreatorInfo { get; }

		string Subject { get; }
        
		/// <summary>
		/// FileCount and TotalSize are nullable and may be null when not known.
		/// </summary>
		int? FileCount { get; }
		long? TotalSize { get; }

		bool IntegrityVerified { get; }

		INode Find( uint nodeId );

		MediaAccessInfo GetAccessInfo();
		
		/// <summary>
		/// Deterimines whether a specific restriction is applied on this package
		/// </summary>
		/// <param name="restrictionId">Restriction to check for</param>
		/// <returns>true if restriction applies, false otherwise</returns>
		bool HasRestriction( string restrictionId );

		bool IsMessage();
		bool IsComplexStructure();

		void WriteNodeTo( uint nodeId, System.IO.Stream stream );
        
		long? GetNodeDefaultStreamLengthUncompressed( uint nodeId );

		System.IO.Stream OpenNodeStream( uint nodeId, string nodeName );

		string GetEncodedKey();
	}
}
