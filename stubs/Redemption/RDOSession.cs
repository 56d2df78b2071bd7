// Stand-in for Redemption's RDOSession (not served here): a session over in-memory messages. Sessions given the
// same MAPIOBJECT share one store (null MAPIOBJECT: a default store); the host puts messages in with AddMessage.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Redemption
{
    public class RDOSession
    {
        private static readonly List<RDOMail> DefaultStore = new List<RDOMail>();
        private static readonly ConditionalWeakTable<object, List<RDOMail>> Stores = new ConditionalWeakTable<object, List<RDOMail>>();

        /// <summary>The MAPI session handed over by Outlook; it names the store this session reads.</summary>
        public object MAPIOBJECT { get; set; }

        private List<RDOMail> Store => MAPIOBJECT == null ? DefaultStore : Stores.GetValue(MAPIOBJECT, _ => new List<RDOMail>());

        /// <summary>Host: puts a message into this session's store (replacing one with the same EntryID).</summary>
        public void AddMessage(RDOMail mail)
        {
            lock (Store)
            {
                Store.RemoveAll(m => m.EntryID == mail.EntryID);
                Store.Add(mail);
            }
        }

        public RDOMail GetMessageFromID(string EntryIDMessage, object EntryIDStore = null, object Flags = null)
        {
            lock (Store)
            {
                return Store.Find(m => string.Equals(m.EntryID, EntryIDMessage, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ArgumentException("No message with entry id " + EntryIDMessage, nameof(EntryIDMessage));
            }
        }

        /// <summary>The RDO object for an Outlook attachment (data read from it); RDO objects come back as they are.</summary>
        public object GetRDOObjectFromOutlookObject(object OutlookObject)
        {
            if (OutlookObject is RDOMail || OutlookObject is RDOAttachment)
            {
                return OutlookObject;
            }

            if (OutlookObject != null && ComProps.Has(OutlookObject, "FileName") && ComProps.Has(OutlookObject, "PropertyAccessor"))
            {
                return RDOAttachment.FromOutlook(OutlookObject);
            }

            throw new NotSupportedException("The stand-in maps only Outlook attachments to RDO objects.");
        }

        public void Logoff()
        {
            MAPIOBJECT = null;
        }
    }
}
