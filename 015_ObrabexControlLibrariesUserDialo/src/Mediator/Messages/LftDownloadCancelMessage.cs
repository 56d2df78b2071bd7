/*
 * A notification with the shared dialog fields and nothing else; only this assembly can create it.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class LftDownloadCancelMessage : DialogMessage, INotification
    {
        internal LftDownloadCancelMessage() { }
    }
}
