/*
 * Handles Outlook's send event in the mode where the add-in packages outgoing mail itself.
 * OnItemSending stops early for items already cancelled, already sent, or encrypted with no
 * decrypted copy. It cancels the send when the large-file backing-file check fails. Otherwise it
 * installs a Windows Forms synchronization context and checks the tray, sign-in and ID state. When
 * packaging goes ahead, the send is cancelled by default and the packager's Result decides whether
 * it proceeds.
 */
using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Obrabex.Libraries.SessionManagement;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes
{
    /// <summary>
    /// Represents the full operational mode, in which the add-in packages the email itself
    /// when it is sent.
    /// </summary>
    internal sealed class FullOperationalMode : SdxBaseOperationalMode
    {
        public FullOperationalMode(
            ISdxItemWrapperFactory itemWrapperFactory, 
            IMessenger messenger, 
            IPolicyProvider policyProvider,
            IEsiSession session) : base(itemWrapperFactory, messenger, session, policyProvider)
        {
            Globals.SwitchAddin.Trace(AddinEventIds.FullOperationalMode);
            Session = session;
        }

        public override void OnItemSending(ISdxItemWrapper wrapper, SendResult args)
        {
            // A cancellation already made by another handler is kept; nothing is traced or
            // changed.
            if (args.Cancel)
            {
                return;
            }

            Globals.SwitchAddin.Trace(AddinEventIds.SdxWrapperItemSendingFullOperationalMode);

            var id = Guid.NewGuid();

            // TNEF is turned off before the early exits below, so sent or undecrypted items also
            // leave with it disabled.
            wrapper.SetUseTnef(false);

            if (wrapper.IsSent || (wrapper.EncryptedSwitchMessage != null && wrapper.DecryptedSwitchMessage == null))
            {
                return;
            }
            
            if (!CheckLargeFileTransferBackingFiles(wrapper))
            {
                args.Cancel = true;
                return;
            }

            // The context is installed on the current thread before the checks and packager run,
            // so work they post through SynchronizationContext returns to this thread.
            var context = new WindowsFormsSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(context);

            var result = CheckTrayRunningSignedInAndSwitchIdMatch(wrapper);

            // A null result lets the send go ahead untouched, since Cancel is still false here.
            if (!result.HasValue)
            {
                return;
            }

            args.Cancel = true;

            // A false result blocks the send, unless Switch is disabled for this item, in which
            // case packaging still runs.
            if (!result.Value && !wrapper.SwitchDisabledForItem)
            {
                return;
            }

            var packager = new SwitchOutlookPackager(
                id,
                Session,
                ServiceLocator.GetInstance<IDialogLifetimeController>());

            using (packager)
            {
                packager.Create(wrapper, Dispatcher.FromThread(Thread.CurrentThread), this);
                // The send is only released when the packager reports Continue; any other result
                // keeps it cancelled.
                args.Cancel = packager.Result != OutlookPackagerResult.Continue;
            }

            Globals.SwitchAddin.Trace(AddinEventIds.SdxWrapperItemEncryptedSendingComplete, args.Cancel);
        }
    }
}
