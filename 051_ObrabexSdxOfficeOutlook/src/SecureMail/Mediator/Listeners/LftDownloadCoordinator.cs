/*
 * Runs a batch of file downloads by publishing a start message on an STA thread and blocking until
 * the download container's event is set. It then returns the results stored under the caller's
 * correlation id and removes that entry. The id is supplied by the caller, so it must match the
 * key the handlers store results under.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Obrabex.ControlLibraries.SecureMail;
using MediatR;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Lft;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners
{
    internal sealed class LftDownloadCoordinator : ILftDownloadCoordinator
    {
        private readonly IMediator _mediator;
        private readonly ILftDownloadContainer _downloadContainer;

        public LftDownloadCoordinator(IMediator mediator, ILftDownloadContainer downloadContainer)
        {
            _mediator = mediator;
            _downloadContainer = downloadContainer;
        }

        public IEnumerable<AttachmentStateEventArgs> DownloadFiles(IEnumerable<LftDownloadInfo> files, Guid correlationId)
        {
            _downloadContainer.WaitingForMessages = new ManualResetEventSlim(false);

            var dlpStartMessage = new LftStartMessage(correlationId, files);

            // Publish rather than Send: the start message is a notification that reaches every
            // registered handler.
            Thread thread = new(() => _mediator.Publish(dlpStartMessage)) { Name = "LftDownloadCoordinatorThread" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // No timeout and no dispatcher pumping: the caller blocks until the event is set.
            _downloadContainer.WaitingForMessages.Wait();

            // The results are taken before the entry is removed, so the reference returned stays
            // with the caller.
            var result = _downloadContainer.Container[correlationId].Results;
            _downloadContainer.Container.Remove(correlationId);
            return result;
        }
    }
}
