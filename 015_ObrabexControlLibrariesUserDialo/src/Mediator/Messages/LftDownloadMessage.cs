/*
 * A notification with the shared dialog fields plus FilePath, an Update flag and a linked cancel
 * message. None of these has an initialiser, so FilePath and CancelMessage start null.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class LftDownloadMessage: DialogMessage, INotification
    {
        internal LftDownloadMessage() { }

        public string FilePath { get; set; }
        public bool Update { get; set; }
        public LftDownloadCancelMessage CancelMessage { get; set; }
    }
}
