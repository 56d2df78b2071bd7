/*
 * Adapts an Outlook mail item to the DEM text detection interface, reading attachments and bodies
 * through a Redemption SafeMailItem that wraps it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.Office.Outlook.Internal;
using Redemption;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
	internal sealed class WrapperDetectionMessageInfo : IDEMTextDetectionMessageInfo
	{
		private readonly SafeMailItem _item;

		public WrapperDetectionMessageInfo(MailItem item)
		{
			_item = RedemptionLoader.new_SafeMailItem();
			_item.Item = item;
		}

		public IEnumerable<string> GetAttachmentFilenames()
		{
			// Attachment names are gathered into a list at once rather than read lazily.
			return ((IEnumerable)_item.Attachments).ComLinq<Redemption.Attachment>().Select(x => x.FileName).ToList();
		}

		public string GetSubject()
		{
			// The subject comes from the wrapped Outlook item; anything other than a MailItem
			// gives an empty string.
			if (_item.Item is MailItem mailItem)
			{
				return mailItem.Subject;
			}

			return string.Empty;
		}

		/// <summary>
		/// Null bodies become empty strings, so detection never gets null text.
		/// </summary>
		public string GetPlainText()
		{
			return _item.Body ?? string.Empty;
		}

		public string GetHtml()
		{
			return _item.HTMLBody ?? string.Empty;
		}
	}
}
