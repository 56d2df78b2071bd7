/*
 * Produces the MIME header stream for a message. It writes the wrapped MAPI item out as MIME, runs
 * that through OutlookMimePatcher with the recipient list, and swaps the patched result into the
 * caller's stream variable.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.Libraries.SwitchPackager.Preparation;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal.Mapi;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using IEmailTypeHeaderPreparer = Obrabex.Libraries.SwitchPackager.Preparation.IEmailTypeHeaderPreparer;

namespace Obrabex.Sdx.Office.Outlook.Package.Preparers
{
	internal class EmailTypeHeaderPreparer : IEmailTypeHeaderPreparer
	{
		private readonly ISdxItemWrapperAbstraction _wrapper;
		private readonly EmailBody_DEMConfiguration _demConfig;
		private readonly IEnumerable<DataContracts.Recipient> _recipients;

		public EmailTypeHeaderPreparer(ISdxItemWrapperAbstraction wrapper, EmailBody_DEMConfiguration demConfig, IEnumerable<DataContracts.Recipient> recipients)
		{
			_wrapper = wrapper;
			_demConfig = demConfig;
			_recipients = recipients;
		}

		public void PrepareEmailBodyHeader(ref MemoryStream headerStream)
		{
			// A false return means no MIME could be written, and this is reported as a
			// HeaderPreparationException with a localized message.
			if (!MapiToMimeStm.Write(_wrapper.UnderlyingWrapper, headerStream))
			{
				throw new HeaderPreparationException(FileReaderCache.ObrabexFileReader["MessageBodyProblem"]);
			}
			Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, "Message body extracted");

			var patcher = new OutlookMimePatcher();

			using var tempStream = new MemoryStream();
			// Rewinds the stream so the patcher reads the written MIME from its start.
			headerStream.Seek(0, SeekOrigin.Begin);

			// Recipient headers are included when there is no DEM configuration or when the
			// configuration asks for them.
			patcher.Prepare(headerStream, tempStream, _recipients.ToArray(), _demConfig == null || _demConfig.IncludeRecipientHeaders);
			// The caller's reference is replaced with a new stream, and after CopyTo its position
			// is at the end, so readers must rewind it.
			headerStream = new MemoryStream();
			tempStream.Position = 0;
			tempStream.CopyTo(headerStream);
		}
	}
}
