/*
 * Reads sent mail from Outlook one day at a time and hands it to ingestion processors. ResetDates
 * loads pending days from the state processor into a stack. SearchesExist reports whether a day
 * remains and whether Outlook and the user are ready. PerformSearch pops one day, walks the Sent
 * Mail folder and all its subfolders with a received-time filter, builds mail records, sends them
 * to every processor and marks the day done only if every send succeeded. The constructor logs on
 * to the MAPI namespace; LoggedIn must be set before SearchesExist is read.
 */
using Obrabex.Libraries.Ingestion.Contract;
using IHandleIngestionProcessEvent = Obrabex.Libraries.IngestionLibrary.Contract.IHandleIngestionProcessEvent;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.libraries.OutlookDeveloperFramework;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders;
using Obrabex.Libraries.Diagnostics;
using Obrabex.Libraries.IngestionLibrary.Contract;
using Obrabex.Libraries.IngestionLibrary.Models;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;
using Obrabex.Sdx.Server.Utilities;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
	using Outlook = Microsoft.Office.Interop.Outlook;
	internal sealed class SearchExecutor : ISearchExecutor
	{
		private readonly ITraceWrapper _tracer;
		private readonly Outlook.NameSpace _nameSpace;
		private readonly IStateProcessor _dateProcessor;
		
		/// <summary>
		/// Days still to search; the top of the stack is searched next.
		/// </summary>
		private readonly ConcurrentStack<DateTime> _dateSources = new ConcurrentStack<DateTime>();

		public SearchExecutor(Outlook.Application outlookInstance, IStateProcessor dateProcessor, ITraceWrapper tracer)
		{
			_dateProcessor = dateProcessor;
			_tracer = tracer;
			_nameSpace = outlookInstance.GetNamespace("MAPI");
			_nameSpace.Logon("", "", Missing.Value, true);
		}

		public Func<bool> LoggedIn { get; set; }

		public bool SearchesExist
		{
			get
			{
				_tracer.Trace(AddinEventIds.WhileIngesting, _nameSpace.ExchangeConnectionMode.ToString());
				// Searches run only when dates remain, Outlook is online or in full
				// cached-connected mode, and the caller's LoggedIn says the user is signed in now.
				return _dateSources.Any()
					&& (_nameSpace.ExchangeConnectionMode == Outlook.OlExchangeConnectionMode.olOnline
						|| _nameSpace.ExchangeConnectionMode == Outlook.OlExchangeConnectionMode.olCachedConnectedFull)
					&& LoggedIn();
			}
		}

		public void PerformSearch(IEnumerable<IHandleIngestionProcessEvent> processors, ManualResetEventSlim completion)
		{
			// An empty stack returns without setting completion.
			if (!_dateSources.TryPop(out var startDate))
			{
				return;
			}
			// The window runs from the popped time to the following midnight, capped at now. For
			// example, 10:15 today with now at 14:00 gives 10:15 to 14:00, while 10:15 on an
			// earlier day ends at midnight that night.
			var endDate = startDate.Date.AddDays(1);
			if (endDate > DateTime.Now)
			{
				endDate = DateTime.Now;
			}
			// The "g" format has no seconds, so the restriction matches to the minute, and
			// ProcessMailItem then filters to the exact start.
			var query = "[ReceivedTime]>'" + startDate.ToLocalTime().ToString("g") + "'" +
				" AND [ReceivedTime]<'" + endDate.ToLocalTime().ToString("g") + "'";
			var ingestMails = new List<IngestableMail>();
			_tracer.Trace(AddinEventIds.IngestingForMailOnDay, query);
			_tracer.Trace(AddinEventIds.PriorToIngestionRead);
			using (var sentMail = _nameSpace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail).WithComCleanup())
			{
				ProcessFolder(sentMail.Resource, ingestMails, query, startDate);
			}
			_tracer.Trace(AddinEventIds.AfterIngestionRead, ingestMails.Count);
			_tracer.Trace(AddinEventIds.PriorToIngestionSend);
			// Every processor receives the same list, including any FailedMail entries added
			// during the read. The day is marked done, and the mails sent recorded (today's next
			// search starts after the last), only when every send succeeded.
			var sent = true;
			foreach (var processor in processors)
			{
				// Because & does not short-circuit, every processor still receives the mails after
				// an earlier processor fails.
				sent &= SendToServer(processor, ingestMails);
			}
			_tracer.Trace(AddinEventIds.AfterIngestionSend, ingestMails.Count);
			if (sent)
			{
				// OfType drops FailedMail entries, so only real mails are recorded.
				_dateProcessor.MarkCompleted(startDate, ingestMails.OfType<IngestedMail>());
			}
			// Completion is set whether or not the sends succeeded.
			completion.Set();
		}

		public void ResetDates()
		{
			_tracer.Trace(AddinEventIds.IngestionResetDates);
			// Pushing in ascending order leaves the latest day on top; for example, Mon, Tue and
			// Wed are searched Wed first.
			var dates = _dateProcessor.ProcessingTimes().OrderBy(d => d.Date).ToArray();
			// With no dates, any previous stack is left as it was.
			if (dates.Length > 0)
			{
				_tracer.Trace(AddinEventIds.IngestionDatesFound, dates.Length);
				_dateSources.Clear();
				_dateSources.PushRange(dates);
			}
			else
			{
				_tracer.Trace(AddinEventIds.NoIngestionDates);
			}
		}

		private bool SendToServer(IHandleIngestionProcessEvent processor, List<IngestableMail> ingestMails)
		{
			var sent = true;
			try
			{
				// Task.WaitAll wraps a task's failure in an AggregateException, which the bare
				// catch takes.
				Task.WaitAll(new[] { processor.LoadProcessed(ingestMails) });
			}
			catch
			{
				// If we get a failure to process then send the emails one at a time, this will allow us
				// to find which email is causing the failure
				_tracer.Trace(AddinEventIds.FailedOnSend, ingestMails.Count);
				// Each mail is retried on its own, so one failing message does not stop the others
				// being sent; an individual failure is traced and leaves the day not done.
				ingestMails.ForEach(mail =>
				{
					try
					{
						Task.WaitAll(new[] { processor.LoadProcessed(new List<IngestableMail>() { mail }) });
					}
					catch (Exception ex)
					{
						_tracer.Trace(AddinEventIds.FailedOnSendIndividual, mail.MessageId, ex.Message);
						sent = false;
					}
				});
			}
			// If the batch fails but every single-mail send succeeds, the result is still true.
			return sent;
		}

		/// <summary>
		/// Depth-first: a folder's own items are read before those of its subfolders, to any depth.
		/// </summary>
		private void ProcessFolder(Outlook.MAPIFolder root, List<IngestableMail> ingestMails, string query, DateTime startDate)
		{
			ProcessMailItem(root, ingestMails, query, startDate);
			foreach (var folder in root.Folders.ComLinq<Outlook.MAPIFolder>())
			{
				ProcessFolder(folder, ingestMails, query, startDate);
			}
		}

		private void ProcessMailItem(Outlook.MAPIFolder folder, List<IngestableMail> ingestMails, string query, DateTime startDate)
		{
			using (var items = folder.Items.WithComCleanup())
			{
				var startTime = startDate.ToLocalTime();
				// Drops the sub-second part, so 10:15:30.750 becomes 10:15:30.000 and a mail
				// received at 10:15:30.400 passes the > test.
				var startFilter = startTime.AddTicks(-(startDate.ToLocalTime().Ticks % TimeSpan.TicksPerSecond));
				items.Resource.Restrict(query)
					.ComLinq<Outlook.MailItem>()
					.Where(x => x.ReceivedTime > startFilter)
					.ForEach(result =>
					{
						try
						{
							// Mails without a sender address are skipped with no record; a mail
							// also needs a conversation index or a message ID.
							if (!string.IsNullOrEmpty(result.Sender?.Address))
							{
								var mailProperties = result.FromOutlook();
								// Prefers the SMTP address from the mail properties and falls back
								// to the sender entry's address.
								var sender = string.IsNullOrEmpty(mailProperties.SenderSmtpAddress) ?
								result.Sender.Address : mailProperties.SenderSmtpAddress;
								if (!string.IsNullOrEmpty(result.ConversationIndex) || !string.IsNullOrEmpty(mailProperties.MessageId))
								{
									// A missing identifier gets a new 32-digit GUID, so each read
									// of that mail produces a different identifier.
									ingestMails.Add(new IngestedMail(result.ConversationIndex,
										mailProperties.MessageId,
										mailProperties.EmailIdentifier ?? Guid.NewGuid().ToString("N"),
										result.SentOn.ToUniversalTime(),
										new IngestedRecipient(result.Sender.Name, sender),
										IngestionUtilities.MailToRecipients(result),
										result.Subject,
										IsSwitch(result),
										GetOpinionIds(result.PropertyAccessor),
										GetOpinionContextId(result.PropertyAccessor),
										GetCapturedMatches(result.PropertyAccessor),
										GetInReplyTo(result.PropertyAccessor),
										GetReferences(result.PropertyAccessor)
									));
								}
							}
						}
						catch (Exception ex)
						{
							// The failing mail is replaced by a FailedMail holding the UTC time
							// and the error message, and the loop continues.
							_tracer.Trace(AddinEventIds.MailProcessError, result.ReceivedTime);
							ingestMails.Add(new FailedMail(DateTime.UtcNow, ex.Message));
						}
					});
			}
		}

		/// <summary>
		/// A missing or unreadable property gives null, and a non-string value also gives null
		/// through the as cast.
		/// </summary>
		private string GetCapturedMatches(Outlook.PropertyAccessor properties)
		{
			try
			{
				return (properties.GetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/matches") as string) ?? null;
			}
			catch
			{
				// ignored
			}

			return null;
		}

		private List<string> GetOpinionIds(Outlook.PropertyAccessor properties)
		{
			try
			{
				// A null value gives an empty list; a read or cast that throws gives null.
				var ids = (string[]) properties.GetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/opinions") ?? new string[0];
				var list = new List<string>();
				list.AddRange(ids);
				return list;
			}
			catch
			{
				// ignored
			}

			return null;
		}

		private string GetInReplyTo(Outlook.PropertyAccessor properties)
		{
			// A mail that replies to none lacks the property: null, as V2 reads it.
			return properties.GetInReplyTo();
		}

		private string[] GetReferences(Outlook.PropertyAccessor properties)
		{
			// The value is space-separated; null is returned for a missing or empty value rather
			// than an empty array.
			return properties.GetInternetReferences()?.ToArray();
		}

		private string GetOpinionContextId(Outlook.PropertyAccessor properties)
		{
			try
			{
				// A null value makes ToString throw, which is caught, so the result is null.
				return properties.GetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/opinioncontextid").ToString();
			}
			catch
			{
				// ignored
			}

			return null;
		}

		/// <summary>
		/// True when any attached file, excluding other attachment types, has a name ending in
		/// .switch in any letter case, such as Report.SWITCH.
		/// </summary>
		private bool IsSwitch(Outlook.MailItem result)
		{
			return result.Attachments.ComLinq<Outlook.Attachment>()
				.Where(x => x.Type == Outlook.OlAttachmentType.olByValue).Any(x =>
				x.FileName.EndsWith(".switch", StringComparison.OrdinalIgnoreCase));
		}
	}
}
