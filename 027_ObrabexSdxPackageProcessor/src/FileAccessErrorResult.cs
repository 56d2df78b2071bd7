namespace Obrabex.Sdx.PackageProcessor
{
    ////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Values that may be returned from QueryFileExistsEventHandler.
    /// </summary>
    public enum FileAccessErrorResult
    {
        /// <summary>
        ///  Abort extraction.
        /// </summary>
        Cancel,

        /// <summary>
        /// Retry file open.
        /// </summary>
        Retry
    }
}
