namespace Obrabex.Applications.SdxViewer.Common
{
    /// <summary>
    /// Provides interface for <see cref="System.IO.File"/>
    /// </summary>
    /// <remarks>
    /// We use our own file access interface so we can create an easy implementation for unit tests.
    /// </remarks>
    public interface IFileAccess
    {
        /// <summary>
        /// Determines whether the specified file exists.
        /// </summary>
        /// <param name="filename">The filename</param>
        bool FileExists(string filename);

        /// <summary>
        /// Delete the specified file
        /// </summary>
        /// <param name="filename">The filename.</param>
        void Delete(string filename);
    }
}
