/*
 * Copies the container's media label into the package contents. It then builds an upload template
 * expander from the package media id, that label, the user principal name and the user id. The
 * download URL it produces for the configured upload location is stored in the package properties.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.Pipeline.Builders;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;
using Obrabex.Sdx.PackageProcessor;

// ReSharper disable InconsistentNaming

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal class SetDownloadUrlOperation : PipelineOperation
    {
        private readonly IRequireUserAccountInfo _userAccountInfo;

        public SetDownloadUrlOperation(IRequireUserAccountInfo userAccountInfo)
        {
            _userAccountInfo = userAccountInfo;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            var packageInfo = pipelineContext.Resolve<PackageInfo>();
            var uploadContext = pipelineContext.Resolve<ServerUploadContext>();
            // The label has to be set before the expander is built, because the builder reads it
            // from the package contents.
            packageInfo.Contents.MediaLabel = pipelineContext.MailCompositionContainer.Container.MediaLabel;

            // The cast of the account info to UserRegistrationInfo throws InvalidCastException for
            // any other type, and nothing here catches it.
            var templateExpander = (UploadTemplateExpander)UploadTemplateExpanderBuilder.Create()
                .WithMediaId(packageInfo.MediaId.MediaGuid)
                .WithMediaLabel(packageInfo.Contents.MediaLabel)
                .WithSwitchId(((UserRegistrationInfo)_userAccountInfo.UserAccountInfo).UserPrincipalName)
                .WithUserId(_userAccountInfo.UserAccountInfo.UserId);

            packageInfo.Properties.DownloadUrl = templateExpander.GetDownloadUrl(uploadContext.Configuration.UploadLocation);
        }

        public override string Name => "SetDownloadUrlOperation";
    }
}
