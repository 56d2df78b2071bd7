/*
 * Runs after a send pipeline succeeds. It removes the container's temporary folder unless
 * large-file mode is active, then either hard-deletes the mail item or drops its entry from the
 * opinion id store.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Pipeline.Mediator.Messages;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Stores;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Mediator.Listeners
{
    internal class SendPipelineSuccessfulReceiver : INotificationHandler<SendPipelineSuccessfulMessage>
    {
        private readonly IOpinionIdStore _opinionIdStore;

        public SendPipelineSuccessfulReceiver(IOpinionIdStore opinionIdStore)
        {
            _opinionIdStore = opinionIdStore;
        }

        public Task Handle(SendPipelineSuccessfulMessage notification, CancellationToken cancellationToken)
        {
            // In large-file mode the temporary folder is kept; otherwise deletion runs whether or
            // not the folder exists.
            if (!notification.SdxItemWrapperAbstraction.AttachmentsViewModel.LargeFileActive)
            {
                //Delete a local folder that may or may not exist
                Utilities.DeleteDirectory(Utilities.GetTemporaryFolder(notification.ContainerId));
            }

            // Any operation with completion code 300 causes a hard delete and leaves the store
            // alone; otherwise the store entry is removed only when the identifier is non-empty.
            if (notification.Result.OperationResults.Any(x => x.CompletionState.Code == 300))
            {
                notification.SdxItemWrapperAbstraction.HardDelete();
            }
            else if (!string.IsNullOrEmpty(notification.EmailIdentifier))
            {
                _opinionIdStore.Delete(notification.EmailIdentifier);
            }

            return Task.CompletedTask;
        }
    }
}
