/*
 * Two wrapper event handler shapes, one acting on the event and one also returning an
 * IWrapperEventResponse, both contravariant in the event type.
 */
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.EventHandlers
{
    internal interface IWrapperEventsHandler<in TEvent> where TEvent : IWrapperEvent
    {
        void HandleEvent(TEvent eventData);
    }

    internal interface IWrapperEventsHandler<in TEvent, out TResponse> where TEvent : IWrapperEvent where TResponse : IWrapperEventResponse
    {
        TResponse HandleEvent(TEvent eventData);
    }
}
