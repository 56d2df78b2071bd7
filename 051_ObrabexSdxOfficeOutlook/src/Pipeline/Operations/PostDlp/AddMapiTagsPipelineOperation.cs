/*
 * Applies the MAPI tags from the active DemInfo to the item wrapper taken from the context. Any
 * failure is traced and then reported to the pipeline finisher as a wrapped operation exception
 * instead of escaping Process.
 */
using System;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
// ReSharper disable InconsistentNaming

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal sealed class AddMapiTagsPipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            var wrapper = pipelineContext.WrapperFromContext(Name);
            var demInfo = pipelineContext.Resolve<DemInfo>();

            try
            {
                wrapper.AddMapiTags(demInfo.ActiveDemInfo.Tags);
            }
            catch (Exception e)
            {
                // Every exception, whatever its cause, is traced under the invalid MAPI tag format
                // code before the finisher records the wrapped error and marks the operation
                // complete.
                pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.InvalidMapiTagFormat, e);
                pipelineContext.Finisher.Exception(Name, new PipelineOperationException(Name, "Unable to add mapi tags", e))
                    .OperationComplete();
            }
        }

        public override string Name => "AddMapiTagsPipelineOperation";
    }
}
