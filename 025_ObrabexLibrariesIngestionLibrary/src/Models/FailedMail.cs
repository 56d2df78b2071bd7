/*
 * An IngestableMail subtype that carries its UTC send time and a reason string.
 */
using System;

namespace Obrabex.Libraries.IngestionLibrary.Models
{
    public sealed class FailedMail : IngestableMail
    {
        public string Reason { get; }

        public FailedMail(DateTime sentUtc, string reason)
        {
            Reason = reason;
            SentUtc = sentUtc;
        }
    }
}
