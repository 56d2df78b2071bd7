namespace Obrabex.Sdx.PackageProcessor
{
    ////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// This interface is used to hand an extracted attachment back to the client.
    /// </summary>
    public interface INodeHandler
    {
        /// <summary>
        /// Gets a value indicating whether attachment extraction to temp directory should be invoked.
        /// </summary>
        bool ShouldExtract { get; }

        /// <summary>
        /// Hands the client an extracted attachment.
        /// </summary>
        /// <param name="nodeId">Node id being extracted.</param>
        /// <param name="fileName">Target file name.</param>
        /// <param name="progress">Progress interface.</param>
        void ExtractNode(uint nodeId, string fileName, IExtractProgress progress);

        /// <summary>
        /// This signals to the node handler to open the node for downloading.
        /// For network shares, this might cause opening A SecuredByOutlook or
        /// using a graph API and getting a download stream so it can be read.
        /// </summary>
        /// <param name="nodeId">The id of the node.</param>
        void Open(uint nodeId);
    }
}
