/*
 * A notification with shared dialog fields plus FilePath, which stays null until assigned.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class LftDownloadCompletedMessage: DialogMessage, INotification
    {
        internal LftDownloadCompletedMessage() { }

        public string FilePath { get; set; }
    }
}
