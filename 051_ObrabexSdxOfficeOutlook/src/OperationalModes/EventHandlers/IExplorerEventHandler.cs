/*
 * Two explorer event handler shapes: one only acts on the event, the other also returns a
 * response; in and out variance lets a handler for a base event stand in.
 */
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events.Responses;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.EventHandlers
{
    internal interface IExplorerEventHandler<in TEvent> where TEvent : IExplorerEvent
    {
        void HandleEvent(TEvent eventData);
    }

    internal interface IExplorerEventHandler<in TEvent, out TResponse> where TEvent : IExplorerEvent where TResponse : IExplorerEventResponse
    {
        TResponse HandleEvent(TEvent eventData);
    }
}
