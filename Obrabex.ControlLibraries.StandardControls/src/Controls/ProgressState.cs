namespace Obrabex.ControlLibraries.StandardControls.Controls
{
    /// <summary>
    /// The state a progress display shows: 013's progress window (InProgress, Success, Fail) and 011's
    /// download state (Default, Downloading, Downloaded, Error).
    /// </summary>
    public enum ProgressState
    {
        Default,
        InProgress,
        Success,
        Fail,
        Downloading,
        Downloaded,
        Error
    }
}
