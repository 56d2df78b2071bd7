/*
 * Keeps the emails the add-in tracks in a dictionary keyed by each Email's Id. Emails can be
 * looked up by id or by the Outlook item their wrapper holds. Removing an email disposes its
 * wrapper before dropping the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement
{
    internal class EmailStore : IEmailStore
    {
        public Email CreateNewEmail()
        {
            Email email = new Email();
            _emails.Add(email.Id, email);
            return email;
        }

        public void RemoveEmail(Guid emailId)
        {
            try
            {
                // Any failure, including an unknown id, is swallowed. If Dispose throws, the entry
                // stays in the store with its wrapper still set.
                _emails[emailId].Wrapper?.Dispose();
                _emails[emailId].Wrapper = null;
                _emails.Remove(emailId);
            }
            catch (Exception)
            {
            }
        }

        public Email GetEmailById(Guid emailId)
        {
           // Throws KeyNotFoundException for an unknown id, unlike RemoveEmail.
           return _emails[emailId];
        }

        public void Clear()
        {
            // Counting down by index avoids enumerating the dictionary while RemoveEmail changes
            // it.
            for (var index = _emails.Keys.Count - 1; index >= 0; index--)
                RemoveEmail(_emails.Keys.ElementAt(index));
        }

        public Email GetEmailForItem(object item)
        {
            // Returns null when no wrapper's item matches, because the default pair has a null
            // Value.
            return _emails.FirstOrDefault(x => x.Value.Wrapper?.Item?.Equals(item) == true).Value;
        }

        public IEnumerable<Email> GetInlineResponsesForItem(object item)
        {
            // The query is deferred, so it sees the store as it is when enumerated. It matches the
            // item with ==, whereas GetEmailForItem uses Equals.
            return from itemWrapper in _emails
                where itemWrapper.Value.Wrapper != null &&
                      itemWrapper.Value.Wrapper is ISdxItemWrapper wrapper &&
                      wrapper.IsInlineRepsonse && wrapper.Item == item
                select itemWrapper.Value;
        }

        public void RemoveAll(Predicate<Email> match)
        {
            // ToArray collects the matches first, so removal does not change the dictionary during
            // enumeration.
            foreach (var emailToRemove in _emails.Values.Where(x => match(x)).ToArray())
                RemoveEmail(emailToRemove.Id);
        }

        private readonly IDictionary<Guid, Email> _emails = new Dictionary<Guid, Email>();
    }
}
