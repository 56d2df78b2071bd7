using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook
{
	/// <summary>
	/// Follows the explorer's selection: the selected mail item becomes _previousItem, and its
	/// reply, reply-all and forward events are hooked (and the last item's unhooked).
	/// </summary>
	internal partial class ExplorerHandler
	{
		private void OnExplorerSelectionChanged(object item) =>
			Follow(ref _previousItem, item, OnExplorerReply, OnExplorerReplyAll, OnExplorerForward);

		/// <summary>The selection follower that this handler and the legacy operational mode share.</summary>
		internal static void Follow(ref MailItem followed, object item, ItemEvents_10_ReplyEventHandler reply,
			ItemEvents_10_ReplyAllEventHandler replyAll, ItemEvents_10_ForwardEventHandler forward)
		{
			if (ReferenceEquals(item, followed))
			{
				return;
			}

			if (followed is ItemEvents_10_Event previous)
			{
				previous.Reply -= reply;
				previous.ReplyAll -= replyAll;
				previous.Forward -= forward;
			}

			followed = item as MailItem;
			if (followed is ItemEvents_10_Event current)
			{
				current.Reply += reply;
				current.ReplyAll += replyAll;
				current.Forward += forward;
			}
		}
	}
}
