namespace Obrabex.Libraries.ServiceConnections.Rbp
{
    /// <summary>
    ///     Creates RBP clients capable of communicating with the RBP server.
    /// </summary>
    public interface IRbpClientFactory
    {
        /// <summary>
        ///     Instantiates a new instance of <see cref="IRbpServiceClient" />
        /// </summary>
        /// <returns>A new instance of <see cref="IRbpServiceClient" /></returns>
        IRbpServiceClient Create();
    }
}
