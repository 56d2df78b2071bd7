namespace Obrabex.ControlLibraries.Theme
{
    /// <summary>
    /// The states a ProgressIcon shows: nothing, a spinner, a tick or a cross.
    /// </summary>
    public enum ProgressState
    {
        None,
        InProgress,
        Success,
        Fail
    }
}
