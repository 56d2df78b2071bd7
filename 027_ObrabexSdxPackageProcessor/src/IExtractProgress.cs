namespace Obrabex.Sdx.PackageProcessor
{
    ////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// This interface is used to receive progress callbacks.
    /// </summary>
    public interface IExtractProgress
    {
        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Progress callback.
        /// </summary>
        /// <param name="done">Amount of bytes done so far.</param>
        /// <returns>True to stop extraction, false to continue.</returns>
        bool ShouldCancel(long done);
    }
}
