namespace Obrabex.Sdx.PackageProcessor
{
    ////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// This interface is used for progress reporting and cancelling a packaging operation.
    /// </summary>
    public interface IPackagerProgress
    {
        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Called by packager to update progress.
        /// </summary>
        /// <param name="total">Total size in bytes of source files.</param>
        /// <param name="done">Numbers of files done so far.</param>
        /// <returns>True if the operation should be canceled.</returns>
        bool UpdateProgress(PackageState state, long? total, long? done);
    }
}
