using System;
using System.IO;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.PackageProcessor
{
    ////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// This interface is used to extract resources from an SDX container.
    /// </summary>
    public interface IContainerReader
    {
        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the root node of the tree provided by the reader.
        /// </summary>
        IDirectoryNode RootNode { get; }

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets package name.
        /// </summary>
        String PackageLabel { get; }

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets creator information.
        /// </summary>
        CreatorInfo CreatorInfo { get; }

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the Subject text, if this is a Message.
        /// </summary>
        string Subject { get; }

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets total number of files in container. May be null.
        /// </summary>
        int? FileCount { get; }

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets total size of uncompressed files in container. May be null.
        /// </summary>
        long? TotalSize { get; }

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets a value indicating whether container contents directory has been validated.
        /// </summary>
        bool IntegrityVerified { get; }

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Attempts to find a node using the node ID. Can return null.
        /// </summary>
        INode Find(uint nodeId);
        
        /// <summary>
        /// This extracts the access information from the container if it exists.
        /// </summary>
        /// <returns>Access info from the container or null if it doesn't contain it.</returns>
        MediaAccessInfo GetAccessInfo();

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Returns true if the requested DEM restriction string is in the policy
        /// </summary>
        bool HasRestriction(string restrictionId);

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Returns if the package is a message.
        /// </summary>
        bool IsMessage();
        
        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Returns true if the package is an external complex folder structure.
        /// </summary>
        bool IsComplexStructure();

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Writes a container node (file) to a stream.
        /// </summary>
        /// <param name="nodeId">Node Id.</param>
        /// <param name="stream">Stream to write node to.</param>
        void WriteNodeTo(uint nodeId, Stream stream); 
        
        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the Uncompressed stream length of the default stream for the node.
        /// </summary>
        /// <param name="nodeId">Node Id.</param>
        /// <returns>Null if it is not a file (stream) node.</returns>
        long? GetNodeDefaultStreamLengthUncompressed(uint nodeId);
        
        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Opens a stream for reading (can seek) for the content of the node
        /// in the container and returns a stream over that content.
        /// </summary>
        /// <param name="nodeId">Node Id.</param>
        /// <param name="nodeName">Node name as set in the node as set in ExtractNode.  This may sometimes be null so do not rely on it.</param>
        /// <returns>A stream</returns>
        Stream OpenNodeStream(uint nodeId, string nodeName);

        /// <summary>Opens the node's default stream.</summary>
        Stream OpenNodeStream(uint nodeId);
        
        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the encoded container secret.
        /// </summary>
        /// <returns>Encoded container secret.</returns>
        string GetEncodedKey();
    }
}
