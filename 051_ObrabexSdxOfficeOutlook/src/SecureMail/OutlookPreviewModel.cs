/*
 * Builds the state the preview pane needs for one Outlook mail item. Create takes one of two
 * paths: a cloud link in an HTML body that is DEM text only, or a single .switch attachment saved
 * to the view model's temporary folder. Both paths first copy the item's stored message state. Any
 * other case, and any exception, gives null. Each instance owns a cancellation source, and Cancel
 * fires it before releasing what OpenPackageResult holds.
 */
using Obrabex.ControlLibraries.PreviewPane.Models;
using System;
using System.IO;
using System.Threading;
using System.Web;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.SecureMail.ViewModels;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.libraries.OutlookDeveloperFramework;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Obrabex.Sdx.ClientServer.CommonData;
using Microsoft.Office.Interop.Outlook;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.Mapi;
using Obrabex.Sdx.PackageProcessor;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using Outlook = Microsoft.Office.Interop.Outlook;
using CommonServiceLocator;
using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
	internal sealed class OutlookPreviewModel
	{
		private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

		#region Properties

		/// <summary>
		/// True once any non-empty link is set; Create sets one only on its cloud-link path.
		/// </summary>
		public bool IsLftMessage => !LftContainerLink.IsNullOrEmpty();

		public string LftContainerLink { get; set; }

		public string EntryId { get; set; }

		public bool IsImap { get; set; }

		public string ContainerFile { get; set; }
		public MessageState MessageState { get; set; }
		public DateTime? MessageStateExecutionTime { get; set; }

		public bool IsRetry { get; set; }

		public OpenPackageResult OpenPackageResult { get; set; }

		public CancellationToken Token => _cancellationTokenSource.Token;

		#endregion

		#region Methods

		#region Public

		/// <summary>
		/// Returns null when neither path applies, when DEM text checking rejects the attachment,
		/// or on any traced exception; viewModel.EntryId is written first, so it is set even then.
		/// </summary>
		internal static OutlookPreviewModel Create(MailItem item, ref SdxPreviewViewModel viewModel)
		{
			try
			{
				viewModel.EntryId = item.EntryID;
				var outlookMessageModel = new OutlookPreviewModel
				{
					EntryId = item.EntryID,
					IsImap = MapiUtilities.IsImapMessage(item)
				};
				
				var cloudLink = FindCloudLink(item);
				// The link path needs all three: no switch attachment, a link found, and a body
				// that is DEM text only. A message that has a switch attachment falls through to
				// the attachment path.
				if (item.HasSwitchAttachment() == false && cloudLink != null &&
				    DEMTextDetection.IsDemTextOnly(new WrapperDetectionMessageInfo(item)))
				{
					UpdateMessageState(item, ref outlookMessageModel);
					// The link comes from HTML, so entities such as &amp; are decoded before the
					// URI is stored.
					outlookMessageModel.LftContainerLink = HttpUtility.HtmlDecode(cloudLink.AbsoluteUri).Trim();
					return outlookMessageModel;
				}

				if (item.HasOneSwitchAttachment())
				{
					//this will short circuit if disabled in config
					if (IsNotDemTextOnly(item, ref viewModel))
					{
						return null;
					}

					UpdateMessageState(item, ref outlookMessageModel);

					Attachment switchAttachment = null;
					var attachments = item.Attachments;

					// Outlook collections are 1-based. The last attachment ending in .switch is
					// kept, and every other one is released straight away.
					for (var i = 1; i <= attachments.Count; i++)
					{
						var ith = attachments[i];
						if (item.Attachments[i].FileName.EndsWith(".switch", StringComparison.OrdinalIgnoreCase))
						{
							switchAttachment = item.Attachments[i];
						}
						else
						{
							ith.ReleaseComObject();
						}
					}

					var fileName = !switchAttachment.FileName.IsNullOrEmpty()
						? switchAttachment.FileName
						: switchAttachment.DisplayName;

					// GetFileName drops any directory part, so "dir\a.switch" becomes "a.switch";
					// an empty result falls back to a fixed name.
					fileName = Path.GetFileName(fileName);

					if (fileName.IsNullOrEmpty())
					{
						fileName = "temp.switch";
					}

					var outputFileName = Path.Combine(viewModel.TemporaryPath, fileName);
					Directory.CreateDirectory(viewModel.TemporaryPath);
					// An existing file of that name is reused rather than overwritten, so
					// previewing the same attachment again saves nothing new.
					if (!File.Exists(outputFileName))
					{
						switchAttachment.SaveAsFile(outputFileName);
					}

					switchAttachment.ReleaseComObject();

					attachments.ReleaseComObject();

					outlookMessageModel.ContainerFile = outputFileName;

					return outlookMessageModel;
				}
			}
			catch (System.Exception ex)
			{
				Globals.SwitchAddin.Trace(AddinEventIds.OutlookPreviewModelCreationFailed1, ex);
			}

			return null;
		}

		/// <summary>
		/// True only when the DEM text setting is on and the message is not DEM text only, which
		/// makes Create return null; with the setting off it is always false.
		/// </summary>
		internal static bool IsNotDemTextOnly(MailItem item, ref SdxPreviewViewModel viewModel)
		{
			if (ServiceLocator.Current.GetInstance<IEmailReadSettings>().DemTextDetection &&
			    DEMTextDetection.IsDemTextOnly(new WrapperDetectionMessageInfo(item)) == false)
			{
				Globals.SwitchAddin.Trace(AddinEventIds.DemTextDetectionAltered);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Leaves the model untouched when reading the state fails with a COMException or the state
		/// is zero. Otherwise it sets MessageState, and sets the execution time when that value
		/// parses and is not MinValue.
		/// </summary>
		internal static void UpdateMessageState(MailItem item, ref OutlookPreviewModel model)
		{
			using (var propertyAccessor = item.PropertyAccessor.WithComCleanup())
			{
				var codeData = propertyAccessor.Resource;
				const string PR_MESSAGE_STATE_PROP = @"http://schemas.microsoft.com/mapi/proptag/0x10810003";
				const string PR_MESSAGE_STATE_EXECUTION_PROP = @"http://schemas.microsoft.com/mapi/proptag/0x10820040";
				object pscode;
				try { pscode = codeData.GetProperty(PR_MESSAGE_STATE_PROP); }
				catch (System.Runtime.InteropServices.COMException) { return; } // Outlook throws for a property never set
				if (pscode != null && (int)pscode != 0)
				{
					if (DateTime.TryParse(codeData.GetProperty(PR_MESSAGE_STATE_EXECUTION_PROP).ToString(), out var execTime))
					{
						if (execTime != DateTime.MinValue)
						{
							model.MessageStateExecutionTime = execTime;
						}
					}

					// Example: state 104 gives Faulty and keeps the time read above; state 7 gives
					// Unknown and clears that time.
					switch ((int)pscode)
					{
						case 102:
						case 103:
							model.MessageState = MessageState.Processing;
							return;

						case 104:
							model.MessageState = MessageState.Faulty;
							return;

						default:
							model.MessageState = MessageState.Unknown;
							model.MessageStateExecutionTime = null;
							break;
					}
				}
			}
		}
		
		internal static Uri FindCloudLink(MailItem item)
		{
			// Returns null unless link detection is enabled and the body is HTML, so plain-text or
			// rich-text mail never takes the cloud-link path.
			if (!ServiceLocator.Current.GetInstance<IEmailReadSettings>().LftLinkDetection)
			{
				return null;
			}

			if (item.BodyFormat != OlBodyFormat.olFormatHTML)
			{
				return null;
			}

			// The HTML is read through a Redemption SafeMailItem that wraps the same item.
			var safeMailItem = RedemptionLoader.new_SafeMailItem();
			safeMailItem.Item = item;
			return WebAccessLinkHelper.FindCloudLink(safeMailItem.HTMLBody, true);
		}

		/// <summary>
		/// Cancels the token first, so work checking ThrowOnCancel stops. It then disposes the open
		/// context, closes the stream and drops both references. The null checks let it run before
		/// any package was opened.
		/// </summary>
		public void Cancel()
		{
			_cancellationTokenSource.Cancel();
			OpenPackageResult?.OpenContext?.Dispose();
			OpenPackageResult?.ContainerStream?.Close();
			OpenPackageResult?.ContainerStream?.Dispose();
			OpenPackageResult?.Close();
		}

		/// <summary>
		/// Throws OperationCanceledException once Cancel has run.
		/// </summary>
		public void ThrowOnCancel()
		{
			_cancellationTokenSource.Token.ThrowIfCancellationRequested();
		}

		#endregion

		#endregion
	}
}
