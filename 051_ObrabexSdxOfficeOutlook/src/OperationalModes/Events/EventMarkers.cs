namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Events
{
    /// <summary>Marks the data of an explorer event (reply, reply all, forward, inline response).</summary>
    internal interface IExplorerEvent
    {
    }

    internal interface IExplorerEventResponse
    {
    }

    internal interface IWrapperEventResponse
    {
    }
}
