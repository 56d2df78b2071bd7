namespace Obrabex.Applications.SdxViewer.Common
{
    /// <summary>
    /// Attachments for the session live under TemporaryPath until CleanUp removes them.
    /// </summary>
    internal interface IEnviromentConfiguration
    {
        /// <summary>
        /// Gets the folder path that attachments for this session are stored in.
        /// </summary>
        /// <value>
        /// The temporary path.
        /// </value>
        string TemporaryPath { get; }

        /// <summary>
        /// Cleans up any files and directory left on disk.
        /// </summary>
        void CleanUp();
    }
}
