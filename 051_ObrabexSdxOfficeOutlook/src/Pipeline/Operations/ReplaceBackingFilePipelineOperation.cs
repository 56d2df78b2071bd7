using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations
{
    /// <summary>
    /// Gateway/plain-send replacement of backing files by their original files: the same steps as
    /// the local one, gated by the attachment-size validator instead (see the registrations).
    /// </summary>
    internal sealed class ReplaceBackingFilePipelineOperation : ReplaceLocalBackingFilePipelineOperation
    {
        public override string Name => "ReplaceBackingFilePipelineOperation";
    }
}
