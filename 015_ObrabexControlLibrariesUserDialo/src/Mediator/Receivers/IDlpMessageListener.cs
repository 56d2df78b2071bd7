namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    /// <summary>
    /// Marks the listeners that answer the DLP dialog requests.
    /// </summary>
    public interface IDlpMessageListener
    {
    }
}
