#region Using directives

using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Text.RegularExpressions;
using Obrabex.Sdx.Server.Utilities.Config;

#endregion

namespace Obrabex.Sdx.Server.Utilities
{
	/// <summary>
	/// Sends emails about errors, as configured by the error mailer configuration section.
	/// </summary>
	public class ErrorMailer : TemplateExpanderEx
	{
	#region Construction and Destruction.

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ErrorMailer()
			: base(StringComparer.OrdinalIgnoreCase)
		{
		} // ErrorMailer.ErrorMailer

	#endregion // Construction and Destruction.

	#region Public Methods.

		/// <summary>
		/// Gets whether error emails are configured with a recipient.
		/// </summary>
		public static bool IsEnabled
		{
			get { return !string.IsNullOrEmpty(ErrorMailerSection.DefaultSectionOrNull?.To); }
		} // ErrorMailer.IsEnabled

		/// <summary>
		/// Sends an email about the specified exception.
		/// </summary>
		/// <param name="e">The exception.</param>
		public void Send(Exception e)
		{
			// Every failure, including a bad address or SMTP error, is caught and only traced, so
			// reporting an error can never throw back into the caller.
			try
			{
				var section = ErrorMailerSection.DefaultSectionOrNull;

				// Returning before any key is set keeps a call with no recipient from touching the
				// template values.
				if (!IsEnabled)
				{
					return;
				}

				// Key lookup ignores case, per the comparer passed to the base constructor.
				this["COMPUTERNAME"] = Environment.MachineName;
				this["MACHINENAME"] = Environment.MachineName;
				this["UTCTIME"] = this["TIMEUTC"] = DateTime.UtcNow.ToString("r");
				this["TIME"] = DateTime.Now.ToString("r");
				if (e == null)
				{
					this["ERROR"] = this["ERRORMESSAGE"] = this["ERRORDETAILED"] = "<not specified>";
				}
				else
				{
					// IsDetailed picks which text fills ERROR; ERRORDETAILED and ERRORMESSAGE
					// always carry both forms regardless.
					this["ERROR"] = section.IsDetailed ? e.ToString() : e.Message;
					this["ERRORDETAILED"] = e.ToString();
					this["ERRORMESSAGE"] = e.Message;
				} // if

				var message = new MailMessage();

				message.To.Add(section.To);
				message.From = new MailAddress(section.From);
				message.Subject = Expand(section.Subject);
				message.IsBodyHtml = true;
				// Both ExpandHtml and Replace run before the pattern checks, so Pattern and
				// NotPattern are tested against the finished, expanded body, not the raw template
				// or the exception text.
				message.Body = ExpandHtml(section.Body).Replace("\r", "").Replace("\n", "\r\n");
				// If there is a pattern specified and it doesn't match with the message then don't send (this allows you
				// to filter out events if they wish).
				if (!string.IsNullOrEmpty(section.Pattern) && !Regex.IsMatch(message.Body, section.Pattern))
				{
					return;
				} // if

				// If there is a 'not' pattern specified and it matches with the message then don't send (this allows you
				// to filter out events if they wish).
				if (!string.IsNullOrEmpty(section.NotPattern) && Regex.IsMatch(message.Body, section.NotPattern))
				{
					return;
				} // if

				using (var client = new SmtpClient())
				{
					// With no PickupDirectory the client keeps its default delivery settings;
					// otherwise mail is written to that folder instead of sent.
					if (!string.IsNullOrEmpty(section.PickupDirectory))
					{
						client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
						client.PickupDirectoryLocation = section.PickupDirectory;
					} // if
					client.Send(message);
				} // using
			}
			catch (Exception ex)
			{
				Trace.TraceError("Failed to send exception email: " + ex.GetFullMessage());
			} // try		
		} // ErrorMailer.Send

	#endregion // Public Methods.
	} // ErrorMailer
} // Obrabex.Sdx.Server.Utilities
