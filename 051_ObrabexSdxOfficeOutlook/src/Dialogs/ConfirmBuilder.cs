/*
 * A fluent builder that collects a subject, attachment names and recipients and turns them into an
 * array of Confirm rows. Create starts a builder, each With method stores its value and returns
 * the same instance, and assigning the builder to a Confirm[] runs Build through the implicit
 * conversion.
 */
using System.Collections.Generic;
using System.Linq;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    internal class ConfirmBuilder
    {
        private string _subject;

        private IEnumerable<string> _attachments;

        private IEnumerable<string> _recipients;

        private ConfirmBuilder()
        {
        }

        public static ConfirmBuilder Create()
        {
            return new ConfirmBuilder();
        }

        public ConfirmBuilder WithSubject(string subject)
        {
            _subject = subject;
            return this;
        }

        public ConfirmBuilder WithAttachments(IEnumerable<string> attachments)
        {
            _attachments = attachments;
            return this;
        }

        public ConfirmBuilder WithRecipients(IEnumerable<string> recipients)
        {
            _recipients = recipients;
            return this;
        }

        /// <summary>
        /// Rows come out in a fixed order: recipients, then attachments, then the subject. Each row
        /// sets only one property. Null or empty inputs add no rows, so an unset builder yields an
        /// empty array. Example: two recipients, one attachment and a subject give four rows.
        /// </summary>
        private Confirm[] Build()
        {
            var confirms = new List<Confirm>();

            if (_recipients != null && _recipients.Any())
            {
                var recipients = _recipients.Select(x => new Confirm { Recipients = x }).ToList();
                confirms.AddRange(recipients);
            }

            if (_attachments != null && _attachments.Any())
            {
                var attachments = _attachments.Select(x => new Confirm { Attachments = x });
                confirms.AddRange(attachments);
            }

            if (!string.IsNullOrEmpty(_subject))
            {
                confirms.Add(new Confirm { Subject = _subject });
            }

            return confirms.ToArray();
        }

        /// <summary>
        /// This conversion is the only way to reach Build, which is private.
        /// </summary>
        public static implicit operator Confirm[] ( ConfirmBuilder builder )
        {
            return builder.Build();
        }
    }
}
