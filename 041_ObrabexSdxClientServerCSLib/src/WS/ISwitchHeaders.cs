namespace Obrabex.Sdx.ClientServer.CSLib.WS
{
    /// <summary>
    /// Abstraction of the soap header switch provided in WCF channels allowing .NET 3.0 and .NET 4.0 difference
    /// to be accomodated.
    /// </summary>
    public interface ISwitchHeaders
    {
        #region Public Properties

        /// <summary>
        /// Each header can be read and replaced on its own through these properties.
        /// </summary>
        ClientVersionHeader ClientVersionHeader { get; set; }

        ServerInfoHeader ServerInfoHeader { get; set; }

        SecurityHeader SecurityHeader { get; set; }

        #endregion
    }
}
