namespace Obrabex.Libraries.MachineEnvironments
{
    /// <summary>
    /// Display state of the EA folder; stored as int and cast to Policies' EarDisplayMode (None=0, Folder=1).
    /// </summary>
    public enum EaDisplayMode
    {
        Off = 0,
        On = 1
    }
}
