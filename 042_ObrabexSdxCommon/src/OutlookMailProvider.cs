using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.DirectoryServices;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Common
{
	public partial class OutlookMailProvider
	{
		/// <summary>
		/// Cached result of IsOutlookInstalled. It stays null until IsInstalled is first read, so
		/// the registry is checked at most once per instance.
		/// </summary>
		bool? _installed;

		/// <summary>
		/// Package id of the last message built by CreateMessage. OutlookItemSent raises
		/// MessageSent only for an item tagged with this id, so an earlier draft stops matching
		/// once another message is created.
		/// </summary>
		MediaId _mediaId;

		Application _application;

		/// <summary>
		/// Get information about application installation and version number
		/// </summary>
		public bool IsInstalled
		{
			get
			{
				if (!_installed.HasValue)
					_installed = IsOutlookInstalled();

				return _installed.Value;
			}
		}

		/// <summary>
		/// Picks the registry view matching Outlook's bitness, so that later lookups read the view
		/// Outlook was registered in.
		/// </summary>
		private static RegistryWow64Option GetRegistryType()
		{
			if (!IsOutlook64())
			{
				return RegistryWow64Option.KEY_WOW64_32KEY;
			}
			return RegistryWow64Option.KEY_WOW64_64KEY;
		}

		/// <summary>
		/// Opens the base key in Obrabex rootfolder
		/// </summary>
		/// <param name="wowOption"></param>
		/// <returns></returns>
		static SdxRegistryKey OpenObrabexKey(RegistryWow64Option wowOption)
		{
			return SdxRegistryKey.OpenBaseKey(Key.HKEY_LOCAL_MACHINE, wowOption).OpenSubKey(@"Software\Obrabex");
		}

		/// <summary>
		/// Opens the base key in Switch
		/// </summary>
		/// <param name="wowOption"></param>
		/// <returns></returns>
		static SdxRegistryKey OpenSwitchKey(RegistryWow64Option wowOption)
		{
			return SdxRegistryKey.OpenBaseKey(Key.HKEY_LOCAL_MACHINE, wowOption).OpenSubKey(@"Software\Obrabex\Switch");
		}

		/// <summary>
		/// Find if outlook is 64-bit version
		/// </summary>
		private static bool IsOutlook64()
		{
			// The Switch key is always read from the 32-bit view here. A missing key or a missing
			// Bitness value counts as 32-bit.
			using (SdxRegistryKey key = OpenSwitchKey(RegistryWow64Option.KEY_WOW64_32KEY))
			{
				if (key == null)
					return false;

				object bitness = key.GetValue("Bitness", "x86");
				// Only the exact text "x64" selects the 64-bit view.
				return bitness.Equals("x64");
			}
		}

		/// <summary>
		/// Get path to outlook exe
		/// </summary>
		private static string GetOutlookPath()
		{
			string outlookGUID = @"CLSID\{0006F03A-0000-0000-C000-000000000046}\LocalServer32";
			// The default value of LocalServer32 holds the executable path. Null is returned when
			// the class id is not registered.
			using (SdxRegistryKey key = SdxRegistryKey.OpenBaseKey(Key.HKEY_CLASSES_ROOT, GetRegistryType()).OpenSubKey(outlookGUID))
			{
				if (key == null)
				{
					return null;
				}
				return key.GetValue(null).ToString();
			}
		}

		/// <summary>
		/// Determines if a process with the name "OUTLOOK" is running.
		/// </summary>
		/// <returns>True if outlook is running; else false</returns>
		private static bool IsOutlookProcessRunning()
		{
			// Reading MainModule throws for processes that cannot be inspected, such as access
			// denied, a bitness mismatch or an exited process. The empty catch skips those, so
			// only readable processes are matched.
			foreach (var process in Process.GetProcesses())
			{
				try
				{
					if (process.MainModule.ModuleName.Equals("outlook.exe", StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
				catch { }
			}
			return false;
		}

		private static bool StartOutlookProcess()
		{
			var path = Path.GetFullPath(GetOutlookPath());
			
			// Make sure outlook is automatically started when a "Send secure" is clicked
			if (!IsOutlookProcessRunning())
			{
				Trace.WriteLine("Starting outlook process: "+path);

				// When Outlook has no idle message loop within five seconds the result is false,
				// and CreateBlankMessage then opens nothing.
				var process = Process.Start(path);

				// 5 second timeout
				return process.WaitForInputIdle(5000);
			}

			// An already running Outlook is not waited for.
			return true;
		}

		public static bool IsAddinEnabled()
		{
			using (SdxRegistryKey key = OpenSwitchKey(GetRegistryType()))
			{
				if (key != null)
				{
					return key.GetValueAsBool("OutlookAddIn", false);
				}
			}

			return false;
		}

		public static bool IsOutlookInstalled()
		{
			// We only support Outlook 2003+ and Outlook 2007+ so we only require one general registry item to exist

			try
			{
				using (SdxRegistryKey key = SdxRegistryKey.OpenBaseKey(Key.HKEY_CLASSES_ROOT).OpenSubKey("Outlook.Application\\CurVer"))
				{
					if (key != null)
					{
						object value = key.GetValue(null);
						// Only the last dot-separated part is parsed. For example,
						// "Outlook.Application.16" gives 16, which passes. A non-numeric last part
						// falls through to false.
						if (!String.IsNullOrEmpty(value.ToString()))
						{
							string[] values = value.ToString().Split('.');
							int verValue;
							//CurVer is in the form Outlook.Application.11 for Outlook 2003, .12 for Outlook 2007 etc
							if (Int32.TryParse(values[values.Length - 1], out verValue))
							{
								return verValue >= 11;   // Lets only support Office 2003+ as *most* of the newer interop calls will fail to load if < 11	
							}
						}
					}

					return false;
				}
			}
			catch (Exception e)
			{
				// Any registry or parsing exception is logged and reported as not installed,
				// including a null default value failing on ToString.
				Trace.WriteLine(e.ToString());
				return false;
			}
		}

		/// <summary>
		/// Raised when the message has been sent by outlook
		/// </summary>
		public event EventHandler<DEMMailSentEventArgs> MessageSent;

		/// <summary>
		/// Create an outlook item for blank email
		/// </summary>
		public void CreateBlankMessage()
		{
			if (StartOutlookProcess())
			{
				var path = Path.GetFullPath(GetOutlookPath());
				//As ipm.note is the base message class in outlook we can use it for a blank email instead of using an interop call to mapi
				Process.Start(path, "/c ipm.note");
			}
		}

		public void CreateMessage(MediaId mid, RecipientInfo[] recipients, string bcc, string subject, string htmlBody, string plainbody, string containerPath)
		{
			_mediaId = mid;
			var oOutlook = Application;
			var message = (MailItem)oOutlook.CreateItem(OlItemType.olMailItem);
			message.BodyFormat = OlBodyFormat.olFormatHTML;
			message.HTMLBody = htmlBody;
			//Caution - Only set plain text version after setting HTML as it has a habbit of removing the body if we set it first
			message.Body = plainbody;
			message.Subject = subject;

			// Each Filter is passed to Recipients.Add as text. An empty array adds no recipients.
			foreach (var contact in recipients)
			{
				message.Recipients.Add(contact.Filter);
			}
			// BCC is one string, kept apart from the Recipients collection above.
			message.BCC = bcc;

			//Add the container to the message
			message.Attachments.Add(containerPath, OlAttachmentType.olByValue, 1, "");

			//await OutlookItemSent until the message has been sent, currently this uses GUID to check a match
			message.UserProperties.Add(PackageTask.PackageIdPropertyName, OlUserPropertyType.olText, false, null);
			// The guid is stored as text so that OutlookItemSent can compare it with _mediaId
			// without regard to case.
			message.UserProperties[PackageTask.PackageIdPropertyName].Value = mid.MediaGuid.ToString();

			message.UserProperties.Add(PackageTask.PackageFileNamePropertyName, OlUserPropertyType.olText, false, null);
			// Only the file name is recorded, not the full path.
			message.UserProperties[PackageTask.PackageFileNamePropertyName].Value = System.IO.Path.GetFileName(containerPath);

			// Display curious outlook user
			message.Display(false);
		}

		/// <summary>
		/// "OutlookItemSent" is called when sending an item from outlook
		/// </summary>
		private void OutlookItemSent(object Item, ref bool Cancel)
		{
			// Items that are not mail items are ignored.
			var mailItem = Item as MailItem;
			if (mailItem == null)
				return;

			var prop = mailItem.UserProperties[PackageTask.PackageIdPropertyName];

			if (null != prop)
			{
				if (string.Equals(prop.Value.ToString(), _mediaId.MediaGuid.ToString(), StringComparison.OrdinalIgnoreCase))
				{
					// String conversion happens here due to outlook pooling the COM object/interface and not releasing it to cause a crash on exit.
					// Parsing the recipients at this point massively beats getting the whole object otherwise "memory" of the com object remains.
					var ar = new AddressResolver(mailItem);
					// Sent is always true here. Recipients leaves out Exchange entries that have
					// no directory match.
					var eventArgs = new DEMMailSentEventArgs(true, ar.Recipients, mailItem.Subject);
					OnMessageSent(eventArgs);
				}
			}
		}

		private void OnMessageSent(DEMMailSentEventArgs args)
		{
			if (MessageSent != null)
				MessageSent(this, args);
		}
	}

	public class DEMMailSentEventArgs : EventArgs
	{
		public bool Sent { get; private set; }
		public RecipientInfo[] Recipients { get; private set; }
		public string Subject { get; private set; }

		public DEMMailSentEventArgs(bool sent, RecipientInfo[] recipients, string subject)
		{
			Sent = sent;
			Recipients = recipients;
			Subject = subject;
		}

		public override string ToString()
		{
			var builder = new System.Text.StringBuilder();
			builder.AppendFormat("Sent={0} Subject={1} To=", Sent, Subject);
			foreach (var recip in Recipients)
				builder.AppendFormat("{0};", recip.Filter);
			return builder.ToString();
		}
	}

	/// <summary>
	/// Turns a mail item's recipients into RecipientInfo values, looking Exchange entries up in the
	/// directory. The searcher is created on first use and released by Dispose.
	/// </summary>
	class AddressResolver : IDisposable
	{
		readonly MailItem _olMailItem;
		DirectorySearcher _adSearcher;
		bool _disposed;

		public AddressResolver(MailItem olMailItem)
		{
			_olMailItem = olMailItem;
		}

		public RecipientInfo[] Recipients
		{
			get
			{
				var list = new System.Collections.Generic.List<RecipientInfo>();

				// Null entries come from Exchange recipients the directory search did not find,
				// and they are dropped.
				foreach (var nr in GetRecipientList())
					if (nr != null)
						list.Add(nr);

				return list.ToArray();
			}
		}

		/// <summary>
		/// This is a lazy iterator. Earlier recipients are yielded before the exception for a type
		/// other than EX or SMTP is thrown, and the exception surfaces only during enumeration.
		/// </summary>
		public IEnumerable<RecipientInfo> GetRecipientList()
		{
			foreach (Recipient recipient in _olMailItem.Recipients)
			{
				if (string.Equals(recipient.AddressEntry.Type, "EX", StringComparison.Ordinal))
				{
					// Resolved outlook user
					yield return SearchGlobalAddressList(recipient);
				}
				else if (string.Equals(recipient.AddressEntry.Type, "SMTP", StringComparison.Ordinal))
				{
					// Bod for "Remind me later"
					var info = new RecipientInfo() { Filter = recipient.Address };

					yield return info;
				}
				else
				{
					throw new InvalidOperationException("Unsupported outlook address type");
				}
			}
		}

		RecipientInfo SearchGlobalAddressList(Recipient recipient)
		{
			// One searcher is reused for every recipient of this mail item.
			if (_adSearcher == null)
				_adSearcher = new DirectorySearcher();

			// We're going to assume same domain 
			var domainPath = _adSearcher.SearchRoot.Path;
			var domainEntry = new DirectoryEntry(domainPath);

			// The address is escaped so that filter characters match literally. For example, "a(b"
			// becomes "a\28b".
			_adSearcher.Filter = string.Format("(& (legacyExchangeDN={0})(objectClass=user))", EscapeLdapFilterValue(recipient.Address));
			_adSearcher.PropertyNamesOnly = true;

			var result = _adSearcher.FindOne();
			if (result != null)
			{
				DirectoryEntry userEntry = result.GetDirectoryEntry();
				var info = new RecipientInfo
				{
					Filter = userEntry.Properties["mail"].Value.ToString(),
					DisplayName = userEntry.Properties["name"].Value.ToString()
				};

				return info;
			}
			return null;
		}

		/// <summary>
		/// Replaces backslash, '*', '(', ')' and NUL with a backslash and two hex digits. All other
		/// characters pass through, and null returns null.
		/// </summary>
		static string EscapeLdapFilterValue(string value)
		{
			if (value == null)
				return null;

			var builder = new System.Text.StringBuilder();
			foreach (char ch in value)
			{
				switch (ch)
				{
					case '\\': builder.Append(@"\5c"); break;
					case '*': builder.Append(@"\2a"); break;
					case '(': builder.Append(@"\28"); break;
					case ')': builder.Append(@"\29"); break;
					case '\0': builder.Append(@"\00"); break;
					default: builder.Append(ch); break;
				}
			}
			return builder.ToString();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		void Dispose(bool disposing)
		{
			// A second Dispose does nothing.
			if (!_disposed)
			{
				if (disposing && _adSearcher != null)
					_adSearcher.Dispose();

				_disposed = true;
			}
		}
	}
}
