using Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes
{
    /// <summary>
    /// Follows the explorer's selection as ExplorerHandler does: the selected mail item becomes
    /// _previousItem, with its reply, reply-all and forward events hooked.
    /// </summary>
    internal abstract partial class SdxBaseOperationalMode
    {
        private void OnExplorerSelectionChanged(object item) =>
            ExplorerHandler.Follow(ref _previousItem, item, OnExplorerReply, OnExplorerReplyAll, OnExplorerForward);
    }
}
