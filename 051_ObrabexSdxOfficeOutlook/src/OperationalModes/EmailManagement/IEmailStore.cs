/*
 * Keeps the Email records in use: creating them, finding one by id or Outlook item, listing inline
 * responses for an item, and removing one, matching ones or all.
 */
using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement
{
    internal interface IEmailStore
    {
        Email CreateNewEmail();
        void RemoveEmail(Guid emailId);
        Email GetEmailById(Guid emailId);
        void Clear();
        Email GetEmailForItem(object item);
        IEnumerable<Email> GetInlineResponsesForItem(object item);
        void RemoveAll(Predicate<Email> match);
    }
}
