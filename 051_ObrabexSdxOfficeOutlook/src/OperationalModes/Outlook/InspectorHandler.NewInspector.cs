using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Analytic.Context;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.Hooks;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook
{
	/// <summary>
	/// Wraps the new inspector and its item: sign-in and reply/forward state for a new item, RBP,
	/// and large-file drag and drop (what SdxBaseOperationalMode.OnNewInspector does for the legacy modes).
	/// </summary>
	internal partial class InspectorHandler
	{
		private void OnNewInspector()
		{
			Globals.SwitchAddin.Trace(AddinEventIds.OnNewInspector);
			var item = _inspector.CurrentItem;
			// Submitted mail with an entry id sits in the Outbox: released at once and never wrapped.
			if (item is MailItem mail && !mail.EntryID.IsNullOrEmpty() && mail.Submitted)
			{
				Globals.SwitchAddin.Trace(AddinEventIds.ItemInOutbox);
				Marshal.ReleaseComObject(item);
				return;
			}

			InspectorWrapper = SdxInspectorWrapper.GetWrapperFor(_inspector).ValueOrDefault(() => null);
			if (InspectorWrapper != null)
			{
				InspectorWrapper.Closed += InspectorWrapperClosed;
			}

			// An existing wrapper means the item came from an explorer (e.g. a popped-out inline response).
			var itemWrapper = _emailEvents.GetWrapperForItem(item).As<ISdxItemWrapper>();
			if (itemWrapper == null)
			{
				itemWrapper = _emailEvents.AddItemWrapper(item, false, _email).As<ISdxItemWrapper>();
				AnalyticsContext.Create().CreateMailSession(item, _emailJourney);
				AnalyticsContext.SessionEntry(item).NewMailInspector();
				if (item is MailItem m && !m.Sent)
					AnalyticsContext.SessionEntry(item).ComposeNewEmail();
				if (itemWrapper != null)
				{
					EmailUtilities.CheckSignedIntoSwitch(itemWrapper, _session, _emailEvents, _emailSendSettings, _ssoFactory);
					EmailUtilities.ConfigureEmailState(itemWrapper, null);
				}
			}
			else if (itemWrapper is SdxMailItemWrapper mailItemWrapper)
			{
				mailItemWrapper.IsInlineRepsonse = false;
			}

			var rbpProvider = itemWrapper.As<IRiskBasedProtection>();
			if (rbpProvider != null && rbpProvider.ShouldEnable() && !string.IsNullOrEmpty(_session.Perform().GetRiskBasedProtectionServer()))
			{
				rbpProvider.AddRiskBasedProtection().AddNotifier();
			}

			Marshal.ReleaseComObject(item);
			if (_session.Query().IsSignedIn &&
			    _session.Policies().GetDemPolicy().Mechanisms.Any(x => x.Configuration is ServerUpload_DEMConfiguration) &&
			    !_lftSettings.IsLftModeOff() && _gatewaySettings.SupportsLargeFileTransfer() && Registry.LargeFileDragDrop &&
			    itemWrapper != null && !itemWrapper.IsSent && !itemWrapper.SwitchDisabledForItem)
			{
				DragAndDropHook.RegisterInspector(_inspector, files =>
				{
					// A cancelled attach stops the rest of the dropped batch.
					try
					{
						foreach (var file in files)
							itemWrapper.AttachmentsViewModel.AddLftAttachment(file);
					}
					catch (System.OperationCanceledException)
					{
					}
				});
			}
		}
	}
}
