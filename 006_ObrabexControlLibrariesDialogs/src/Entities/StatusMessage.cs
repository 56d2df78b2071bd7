namespace Obrabex.ControlLibraries.Dialogs.Entities
{
    /// <summary>A status message; HasValueConverter counts them.</summary>
    public class StatusMessage
    {
    }
}
