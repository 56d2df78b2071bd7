/*
 * Base for ingestable mails: a message id and a send time, set only by subclasses.
 */
using System;

namespace Obrabex.Libraries.IngestionLibrary.Models
{
    public abstract class IngestableMail
    {
        public DateTime SentUtc { get; protected set; }

        public string MessageId { get; protected set; }
    }
}
