/*
 * Builds the encrypted-message header from the item's classification, the current UTC time, the
 * package's media id and the signed-in user's UPN. It sets the header on the item wrapper in one
 * assignment. A failure while building is passed to the pipeline finisher, which records it and
 * completes the operation.
 */
using System;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.SecureMail.Headers;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations
{
    /// <summary>
    /// Stores the encrypted-message header on the item: label, time, server, media id,
    /// organisation and author (validator: the package has a media id).
    /// </summary>
    internal sealed class ConfigureEncryptedSwitchMessagePipelineOperation : PipelineOperation
    {
        private readonly IRequireUserAccountInfo _userAccountInfo;

        public ConfigureEncryptedSwitchMessagePipelineOperation(IRequireUserAccountInfo userAccountInfo)
        {
            _userAccountInfo = userAccountInfo;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            // This is outside the try, so with no wrapper in the context the
            // InvalidOperationException leaves Process and never reaches the finisher.
            var wrapper = pipelineContext.WrapperFromContext(Name);
            try
            {
                var mediaId = pipelineContext.Resolve<IPackageInfo>().MediaId;
                // The Guids use the "N" format: 32 hex digits without hyphens.
                var message = new EncryptedSwitchMessage
                {
                    LabelId = wrapper.ClassificationId,
                    DateTime = DateTime.UtcNow,
                    Server = mediaId.ServerName,
                    MediaId = mediaId.MediaGuid.ToString("N"),
                    AuthorUpn = _userAccountInfo.UserAccountInfo.UserPrincipalName
                };
                // Without an organisation id, Organisation keeps its default value.
                if (mediaId.OrganizationId.HasValue)
                {
                    message.Organisation = mediaId.OrganizationId.Value.ToString("N");
                }

                // This is assigned last, so a failure above leaves the wrapper's existing header
                // as it was.
                wrapper.EncryptedSwitchMessage = message;
            }
            catch (Exception e)
            {
                pipelineContext.Finisher.Exception(Name,
                    new PipelineOperationException(Name, "Unable to configure the encrypted switch message", e)).OperationComplete();
            }
        }

        public override string Name => "ConfigureEncryptedSwitchMessagePipelineOperation";
    }
}
