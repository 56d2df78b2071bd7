namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.ContextPart
{
    /// <summary>
    /// Gateway processed info
    /// </summary>
    internal sealed class GatewayProcessedInfo
    {
        /// <summary>
        /// Processed flag
        /// </summary>
        public int Processed { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="processed">Processed</param>
        public GatewayProcessedInfo(bool processed)
        {
            // The flag is stored as an integer. For example, true gives 1 and false gives 0.
            Processed = processed ? 1 : 0;
        }
    }
}
