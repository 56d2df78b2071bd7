/*
 * Writes the DEM text resolved from the pipeline context into the item body. The item's body
 * format decides between the HTML and the plain variant. A failure is passed to the finisher,
 * which completes the operation.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.PackageProcessor;
using Exception = System.Exception;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations
{
    /// <summary>
    /// Replaces the sent body by the DEM text (CreateDemTextPipelineOperation): HTML for an HTML
    /// item, plain text otherwise.
    /// </summary>
    internal sealed class EmailBodyPipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            // The wrapper lookup is outside the try, so its exception does not reach the finisher.
            var wrapper = pipelineContext.WrapperFromContext(Name);
            try
            {
                var demText = pipelineContext.Resolve<DemTextParameters>();
                // Only the HTML format takes the HTML text; plain-text and rich-text items both
                // get the plain variant.
                if (wrapper.BodyFormat == (int)OlBodyFormat.olFormatHTML)
                {
                    wrapper.HtmlBody = demText.HtmlMessage;
                }
                else
                {
                    wrapper.Body = demText.PlainTextMessage;
                }
            }
            catch (Exception e)
            {
                pipelineContext.Finisher.Exception(Name,
                    new PipelineOperationException(Name, "Unable to set the email body", e)).OperationComplete();
            }
        }

        public override string Name => "EmailBodyPipelineOperation";
    }
}
