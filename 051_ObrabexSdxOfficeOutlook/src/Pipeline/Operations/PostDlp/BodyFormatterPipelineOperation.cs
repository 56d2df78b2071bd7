/*
 * Switches the item's body format to HTML only when it is unspecified.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
// ReSharper disable InconsistentNaming

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal class BodyFormatterPipelineOperation : PipelineOperation
    {
        /// <summary>
        /// These match the Outlook body format values, where 0 is unspecified and 2 is HTML.
        /// </summary>
        private const int FormatUnspecified = 0;
        private const int FormatHtml = 2;

        public override void Process(IPipelineContext pipelineContext)
        {
            var formattableItem = pipelineContext.WrapperFromContext(Name);

            // Items already set to plain text, HTML or rich text keep their current format.
            if (formattableItem.BodyFormat == FormatUnspecified)
            {
                formattableItem.SetBodyFormat(FormatHtml);
            }
        }

        public override string Name => "BodyFormatterPipelineOperation";
    }
}
