/*
 * Result handler for the message restrictions dialog. OK stores the edited restriction on the
 * wrapped item before closing, and Cancel closes and leaves the item as it was. The host is called
 * through a null-conditional, so a null host skips the close instead of throwing.
 */
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.ViewHost.Services;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using MessageRestrictionsModel = Obrabex.ControlLibraries.DialogViews.Models.MessageRestriction;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
	/// <summary>
	/// Handler class for use in a message restrictions dialog.
	/// </summary>
    internal class MessageRestrictionsHandler : IDialogResults<MessageRestrictionsModel>
    {
        private readonly ISdxItemWrapper _wrapper;
        private readonly IShowAsDialog _dialogHost;

        #region Constructor

        public MessageRestrictionsHandler(ISdxItemWrapper wrapper, IShowAsDialog dialogHost)
        {
            _wrapper = wrapper;
            _dialogHost = dialogHost;
        }

        #endregion

        #region Methods

        public void CancelClick(MessageRestrictionsModel result)
        {
            _dialogHost?.CloseDialog();
        }

        public void OkClick(MessageRestrictionsModel result)
        {
            // Saved before the close, so the item already holds the new restriction when the
            // dialog goes away.
            _wrapper.UpdateMessageRestriction(result);
            _dialogHost?.CloseDialog();
        }

        #endregion
    }
}
