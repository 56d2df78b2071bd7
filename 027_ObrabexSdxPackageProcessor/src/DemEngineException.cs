namespace Obrabex.Sdx.PackageProcessor
{
    using System;

    /// <summary>
    /// An exception thrown when the DEM Engine fails.
    /// </summary>
    public class DemEngineException : Exception
    {
        /// <inheritdoc />
        public DemEngineException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
