using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes
{
    /// <summary>
    /// Follows the explorer's selection: the selected mail item becomes _previousItem, and its
    /// reply, reply-all and forward events are hooked (and the last item's unhooked).
    /// </summary>
    internal abstract partial class SdxBaseOperationalMode
    {
        private void OnExplorerSelectionChanged(object item)
        {
            if (ReferenceEquals(item, _previousItem))
            {
                return;
            }

            if (_previousItem is ItemEvents_10_Event previous)
            {
                previous.Reply -= OnExplorerReply;
                previous.ReplyAll -= OnExplorerReplyAll;
                previous.Forward -= OnExplorerForward;
            }

            _previousItem = item as MailItem;
            if (_previousItem is ItemEvents_10_Event current)
            {
                current.Reply += OnExplorerReply;
                current.ReplyAll += OnExplorerReplyAll;
                current.Forward += OnExplorerForward;
            }
        }
    }
}
