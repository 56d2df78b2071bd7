/*
 * Copies the recipients of a mail or appointment into data-contract recipients on a thread-pool
 * task. It reports whether the copy finished, ran past the timeout or threw. Expand picks the
 * Recipients collection, waits for Read, and maps each outcome to a filled or an empty result.
 */
using Microsoft.Office.Interop.Outlook;
using Obrabex.Libraries.DemProcessor.Factories;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Recipient = Obrabex.Sdx.Office.Outlook.DataContracts.Recipient;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>Recipients read from a wrapped item and how the reading ended.</summary>
    internal sealed class RecipientResult
    {
        public RecipientResult(Recipient[] recipients, RecipientExpansionState state)
        {
            Recipients = recipients;
            State = state;
        }

        public Recipient[] Recipients { get; }

        public RecipientExpansionState State { get; }
    }

    /// <summary>
    /// Reads the Outlook recipients of a mail or appointment into data contracts, within a timeout.
    /// </summary>
    internal sealed class RecipientExpander
    {
        public RecipientResult Expand(ISdxWrapper wrapper, TimeSpan? timeout = null, bool expandLists = true)
        {
            var outlookRecipients = wrapper?.Item switch
            {
                MailItem mail => mail.Recipients,
                AppointmentItem appointment => appointment.Recipients,
                _ => null
            };

            if (outlookRecipients == null)
            {
                // No item, or another item type, counts as complete with no recipients.
                return new RecipientResult(new Recipient[0], RecipientExpansionState.Complete);
            }

            var task = Task.Run(() => Read(outlookRecipients));
            try
            {
                // Without a timeout, task.Result waits as long as the read takes. With a timeout,
                // an unfinished read gives TimeOut and its result is discarded.
                if (timeout.HasValue && !task.Wait(timeout.Value))
                {
                    return new RecipientResult(new Recipient[0], RecipientExpansionState.TimeOut);
                }

                return new RecipientResult(task.Result, RecipientExpansionState.Complete);
            }
            catch (AggregateException)
            {
                // Wait and Result wrap an exception from Read in an AggregateException, so a
                // failed read lands here as Failed.
                return new RecipientResult(new Recipient[0], RecipientExpansionState.Failed);
            }
        }

        private static Recipient[] Read(Recipients outlookRecipients)
        {
            var recipients = new List<Recipient>();
            foreach (Microsoft.Office.Interop.Outlook.Recipient outlookRecipient in outlookRecipients)
            {
                // An Exchange entry whose user lookup gives null falls back to the recipient's own
                // address, as does every other entry type.
                var entry = outlookRecipient.AddressEntry;
                // Exchange entries ("EX") carry an X.500 address; the SMTP one comes from the Exchange user.
                var smtp = entry != null && entry.Type == "EX"
                    ? entry.GetExchangeUser()?.PrimarySmtpAddress ?? outlookRecipient.Address
                    : outlookRecipient.Address;

                // Type casts Outlook's integer, e.g. 2 for Cc. Members is always empty here.
                recipients.Add(new Recipient
                {
                    Address = outlookRecipient.Address,
                    DisplayName = outlookRecipient.Name,
                    Smtp = smtp,
                    Type = (OlMailRecipientType)outlookRecipient.Type,
                    Members = new Recipient[0]
                });
            }

            return recipients.ToArray();
        }
    }
}
