/*
 * Writes the subject from the context's DemTextParameters into the item, then adds each address in
 * its Bcc string as a resolved BCC recipient. An exception from any step is wrapped and reported
 * to the finisher, and steps that ran before it stay applied.
 */
using System;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.PackageProcessor;
using Obrabex.Sdx.Server.Utilities;
using OlMailRecipientType = Microsoft.Office.Interop.Outlook.OlMailRecipientType;
// ReSharper disable InconsistentNaming

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal class ApplyDemTextParametersPipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            var sdxItemWrapper = pipelineContext.WrapperFromContext(Name);
            var demTextParameters = pipelineContext.Resolve<DemTextParameters>();

            try
            {
                sdxItemWrapper.Subject = demTextParameters.Subject;

                // When Bcc is null the null-conditional skips this step. Semicolons and commas
                // both split, and empty pieces are dropped, so "a@x;;b@x," yields two recipients;
                // whitespace is not trimmed, so "a@x; b@x" yields " b@x".
                demTextParameters.Bcc?
                    .Split(new[] {';', ','}, StringSplitOptions.RemoveEmptyEntries)
                    .ForEach(bcc =>
                    {
                        var recipient = sdxItemWrapper.Recipients.Add(bcc);
                        // Each added entry gets the BCC type, converted to int, before Resolve is
                        // called on it.
                        recipient.Type = (int) OlMailRecipientType.olBCC;
                        recipient.Resolve();
                    });
            }
            catch (Exception e)
            {
                pipelineContext.Finisher.Exception(Name, new PipelineOperationException(Name, "Unable to apply dem text parameters", e))
                    .OperationComplete();
            }
        }

        public override string Name => "ApplyDemTextParametersPipelineOperation";
    }
}
