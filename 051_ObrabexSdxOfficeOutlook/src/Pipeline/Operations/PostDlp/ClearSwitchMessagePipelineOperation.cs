/*
 * Clears the draft and decrypted switch message references on the item wrapper taken from the
 * context.
 */
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
// ReSharper disable InconsistentNaming

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal sealed class ClearSwitchMessagePipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            var wrapper = pipelineContext.WrapperFromContext(Name);
            // Both properties are set unconditionally and there is no try block, so an exception
            // from either setter propagates out of Process rather than reaching the finisher.
            wrapper.DraftSwitchMessage = null;
            wrapper.DecryptedSwitchMessage = null;
        }

        public override string Name => "ClearSwitchMessagePipelineOperation";
    }
}
