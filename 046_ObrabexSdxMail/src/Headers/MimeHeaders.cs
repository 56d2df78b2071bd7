/*
 * Keeps an email's MIME header fields in order in one list and gives both plain list access and
 * typed access to well-known fields. Name lookups ignore case and return the first match, while
 * Replace and Remove act on every field of that name. The typed properties read through the string
 * indexer and write through Replace or Remove, so setting one rewrites that field in place or adds
 * it at the end. Write streams the fields through an optional predicate, Read builds a collection
 * from a stream, and Clone rebuilds each field by parsing its text again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Obrabex.Sdx.Mail.Headers
{
    public class MimeHeaders : IList<MimeHeader>, IReadOnlyCollection<MimeHeader>
    {
        /// <summary>
        /// Backing list for every operation; the second constructor swaps it for its own copy.
        /// </summary>
        private readonly List<MimeHeader> _headers = new List<MimeHeader>();

        public MimeHeaders()
        {            
        }

        /// <summary>
        /// A null sequence leaves the empty list in place. Otherwise the fields are copied into a
        /// new list, so later changes to the source sequence do not reach this collection.
        /// </summary>
        public MimeHeaders(IEnumerable<MimeHeader> headers)
        {
            if (headers != null)
                _headers = new List<MimeHeader>(headers);
        }

        public List<UnstructuredHeader> FindAllAsUnstructured(string name)
        {
            return FindAllAsUnstructured(o => o.HeaderName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Fields that are already UnstructuredHeader are returned as they are; any other match
        /// gets a new UnstructuredHeader built from its name and body. Those new objects are not
        /// stored in the collection.
        /// </summary>
        public List<UnstructuredHeader> FindAllAsUnstructured(Predicate<MimeHeader> filter)
        {
            var headers = new List<UnstructuredHeader>();
            foreach (var header in _headers.FindAll(filter))
            {
                var typed = header as UnstructuredHeader;
                if (typed != null)
                    headers.Add(typed);
                else
                {
                    headers.Add(new UnstructuredHeader(header.HeaderName, header.Body));
                }
            }
            return headers;
        }

        public List<MimeHeader> FindAll(string name)
        {
            return _headers.FindAll(o => o.HeaderName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public List<MimeHeader> FindAll(Predicate<MimeHeader> filter)
        {
            return _headers.FindAll(filter);
        }

        public bool Contains(string name)
        {
            return _headers.Find(o => o.HeaderName.Equals(name, StringComparison.OrdinalIgnoreCase)) != null;
        }

        /// <summary>
        /// Gives the first field whose name matches without regard to case, or null when there is
        /// none; it never throws for a missing name.
        /// </summary>
        public MimeHeader this[string name]
        {
            get
            {
                return findOrCreateHeader(name, false);
            }
        }

        /// <summary>
        /// Every caller in this class passes false, so the lookup only searches and the list is not
        /// changed.
        /// </summary>
        private MimeHeader findOrCreateHeader(string name, bool create)
        {
            var header = _headers.Find(o => StringComparer.OrdinalIgnoreCase.Compare(o.HeaderName, name) == 0);
            if (header == null && create)
            {
                header = MimeHeaderFactory.TryCreate<MimeHeader>(name, null) ?? new UnstructuredHeader(name, (string)null);
                _headers.Insert(0, header);
            }
            return header;
        }

        public MimeHeader Find(string name)
        {
            return findOrCreateHeader(name, false);
        }

        /// <summary>
        /// Null when no field has the name; if the first match is not a T, the cast throws
        /// InvalidCastException.
        /// </summary>
        public T Find<T>(string name) where T : MimeHeader
        {
            return (T)findOrCreateHeader(name, false);
        }

        /// <summary>
        /// These filters return true for fields to keep, so they can be passed as the headerFilter
        /// of Write. This one drops X-Sender, X-Receiver and Envelope-To.
        /// </summary>
        public static bool FilterEnvelopeHeaders(MimeHeader hdr)
        {
            return !hdr.HeaderName.Equals("X-Sender", StringComparison.OrdinalIgnoreCase)
                && !hdr.HeaderName.Equals("X-Receiver", StringComparison.OrdinalIgnoreCase)
                && !hdr.HeaderName.Equals("Envelope-To", StringComparison.OrdinalIgnoreCase);
        }

        public static bool FilterBcc(MimeHeader hdr)
        {
            return !hdr.HeaderName.Equals("Bcc", StringComparison.OrdinalIgnoreCase);
        }

        public static bool FilterEnvelopeAndBcc(MimeHeader hdr)
        {
            return FilterEnvelopeHeaders(hdr) && FilterBcc(hdr);
        }

        /// <summary>
        /// A null filter writes every field. Fields go out in list order, and with writeNewline set
        /// StreamHelper.WriteAsciiLine is called once after them.
        /// </summary>
        public void Write(Stream stream, Predicate<MimeHeader> headerFilter, bool writeNewline)
        {
            foreach (var header in _headers)
                if (headerFilter == null || headerFilter(header))
                    header.Write(stream);

            if (writeNewline)
                StreamHelper.WriteAsciiLine(stream);
        }

        /// <summary>
        /// Always passes true, so only the three-argument form can leave out the closing line.
        /// </summary>
        public void Write(Stream stream, Predicate<MimeHeader> headerFilter)
        {
            Write(stream, headerFilter, true);
        }

        /// <summary>
        /// The using block disposes the reader once ReadHeader has returned.
        /// </summary>
        public static MimeHeaders Read(Stream stream)
        {
            using (var r = new MimeReader(stream, true))
                return r.ReadHeader();
        }

        public string MessageId
        {
            get
            {
                // A Message-ID field that is not an IdHeader also gives null.
                var header = this["Message-ID"] as IdHeader;
                return header == null ? null : header.Value;
            }
            set
            {
                // Null or empty removes every Message-ID field; any other value replaces the first
                // one and drops the rest.
                if (string.IsNullOrEmpty(value))
                    Remove("Message-ID");
                else Replace(MimeHeaderFactory.CreateIdHeader("Message-ID", value));
            }
        }

        public string ContentId
        {
            get
            {
                var header = this["Content-ID"] as IdHeader;
                return header == null ? null : header.Value;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    Remove("Content-ID");
                else Replace(MimeHeaderFactory.CreateIdHeader("Content-ID", value));
            }
        }

        public ContentTypeHeader ContentType
        {
            get { return this["Content-Type"] as ContentTypeHeader; }
            set
            {
                if (value == null)
                    Remove("Content-Type");
                else Replace(value);
            }
        }

        /// <summary>
        /// With no Content-Transfer-Encoding field, or one that is not a
        /// ContentTransferEncodingHeader, the getter reports SevenBit. The setter has no removing
        /// case: it always writes a field, even for SevenBit.
        /// </summary>
        public ContentTransferEncoding TransferEncoding
        {
            get
            {
                var header = this["Content-Transfer-Encoding"] as ContentTransferEncodingHeader;
                return header == null ? ContentTransferEncoding.SevenBit : header.Encoding;
            }
            set
            {
                Replace(new ContentTransferEncodingHeader(value));
            }
        }

        public ContentDispositionHeader ContentDisposition
        {
            get
            {
                return this["Content-Disposition"] as ContentDispositionHeader;
            }
            set
            {
                if (value == null)
                    Remove("Content-Disposition");
                else Replace(value);
            }
        }

        /// <summary>
        /// Takes the value from DateTimeOffset and converts it with MimeParseTools; null when there
        /// is no typed Date field.
        /// </summary>
        public DateTime? Date
        {
            get 
            {
                DateTimeOffset? date = this.DateTimeOffset;
                if (!date.HasValue)
                    return null;
                return MimeParseTools.ConvertFromDateTimeOffset(date.Value);
            }
        }

        public DateTimeOffset? DateTimeOffset
        {
            get
            {
                var header = this["Date"] as DateHeader;
                return header == null ? (DateTimeOffset?)null : header.Date;
            }
        }

        public string Subject
        {
            get
            {
                var subj = this["Subject"] as UnstructuredHeader;
                return subj == null ? null : subj.Value;
            }
            // Only null removes the field; an empty string is kept as an empty Subject, unlike
            // MessageId and ContentId.
            set
            {
                if (value == null)
                    Remove("Subject");
                else Replace(MimeHeaderFactory.CreateUnstructuredHeader("Subject", value));
            }
        }

        /// <summary>
        /// Three outcomes: the first address of an X-Sender list; NullAddress when no X-Sender list
        /// exists but an X-Receiver field does; otherwise null. An X-Sender list with no addresses
        /// falls through to null, as the NullAddress case needs h to be null.
        /// </summary>
        public MimeAddress XSender
        {
            get
            {
                var h = this["X-Sender"] as RecipientListHeader;
                if (h != null && h.Count >= 1)
                    return h[0];

                if (h == null && this["X-Receiver"] != null)
                    return MimeAddress.NullAddress;
                return null;
            }
        }

        public MimeAddress Sender
        {
            get 
            {
                return getSingleRecipient("Sender") ;
            }
            set
            {
                setSingleRecipient("Sender", value);
            }
        }

        public MimeAddress ReturnPath
        {
            get 
            { 
                return getSingleRecipient("Return-Path"); 
            }
            set 
            { 
                setSingleRecipient("Return-Path", value); 
            }
        }

        public MimeAddress From
        {
            get 
            {
                return getSingleRecipient("From"); 
            }
            set 
            { 
                setSingleRecipient("From", value); 
            }
        }

        /// <summary>
        /// Only the first address counts; a list that is empty or of another type gives null.
        /// </summary>
        private MimeAddress getSingleRecipient(string headerName)
        {
            var header = this[headerName] as RecipientListHeader;
            if (header == null || header.Count < 1)
                return null;
            return header[0];
        }

        /// <summary>
        /// The new field always holds exactly one address, so any extra addresses in an existing
        /// field of that name are lost.
        /// </summary>
        private void setSingleRecipient(string headerName, MimeAddress value)
        {
            if (value == null)
                Remove(headerName);
            else Replace(MimeHeaderFactory.CreateRecipientListHeader(headerName, new[] { value }));
        }

        /// <summary>
        /// Envelope fields win over message fields. With no X-Receiver addresses but two
        /// Envelope-To addresses, those two are returned and To, Cc and Bcc are not read.
        /// </summary>
        public ReadOnlyCollection<MimeAddress> GetRecipients()
        {
            var list = GetRecipients(RecipientTypes.XReceiver);
            if (list.Count != 0)
                return list;
            
            list = GetRecipients(RecipientTypes.EnvelopeTo);
            if (list.Count != 0)
                return list;

            return GetRecipients(RecipientTypes.All);
        }

        public ReadOnlyCollection<MimeAddress> GetRecipients(RecipientTypes types)
        {
            return new ReadOnlyCollection<MimeAddress>(EnumerateRecipients(types).ToList());
        }

        /// <summary>
        /// Runs lazily: each flag is tested in the fixed order To, Cc, Bcc, X-Receiver,
        /// Envelope-To, and FindAll runs only when enumeration reaches that block. Every field of a
        /// name adds its addresses, and duplicates are not removed. A field with a matching name
        /// that is not a RecipientListHeader makes the cast throw InvalidCastException during
        /// enumeration.
        /// </summary>
        public IEnumerable<MimeAddress> EnumerateRecipients(RecipientTypes types)
        {
            if ((types & RecipientTypes.To) != 0)
            {
                var toList = FindAll("To");
                foreach (var header in toList)
                    foreach (var address in (RecipientListHeader)header)
                        yield return address;
            }

            if ((types & RecipientTypes.Cc) != 0)
            {
                var ccList = FindAll("Cc");
                foreach (var header in ccList)
                    foreach (var address in (RecipientListHeader)header)
                        yield return address;
            }

            if ((types & RecipientTypes.Bcc) != 0)
            {
                var bccList = FindAll("Bcc");
                foreach (var header in bccList)
                    foreach (var address in (RecipientListHeader)header)
                        yield return address;
            }

            if ((types & RecipientTypes.XReceiver) != 0)
            {
                var receiverList = FindAll("X-Receiver");
                foreach (var header in receiverList)
                    foreach (var address in (RecipientListHeader)header)
                        yield return address;
            }

            if ((types & RecipientTypes.EnvelopeTo) != 0)
            {
                var toList = FindAll("Envelope-To");
                foreach (var header in toList)
                    foreach (var address in (RecipientListHeader)header)
                        yield return address;
            }
        }

        /// <summary>
        /// Each get builds a new snapshot list, so later changes to the fields do not show up in a
        /// collection already returned.
        /// </summary>
        public ReadOnlyCollection<MimeAddress> To
        {
            get { return new ReadOnlyCollection<MimeAddress>(new List<MimeAddress>(EnumerateRecipients(RecipientTypes.To))); }
        }
        public ReadOnlyCollection<MimeAddress> Cc
        {
            get { return new ReadOnlyCollection<MimeAddress>(new List<MimeAddress>(EnumerateRecipients(RecipientTypes.Cc))); }
        }
        public ReadOnlyCollection<MimeAddress> Bcc
        {
            get { return new ReadOnlyCollection<MimeAddress>(new List<MimeAddress>(EnumerateRecipients(RecipientTypes.Bcc))); }
        }

        /// <summary>
        /// No name check, so this can add a second field with an existing name; Replace is the form
        /// that keeps names unique.
        /// </summary>
        public void Add(MimeHeader header)
        {
            _headers.Add(header);
        }

        public void AddRange(IEnumerable<MimeHeader> headers)
        {
            _headers.AddRange(headers);
        }

        /// <summary>
        /// A null header is ignored. The first field with the same name is overwritten in place, so
        /// it keeps its position, and later duplicates are removed. For fields [A, B, a] and a new
        /// A, i=0 overwrites A, i=2 removes a, and the decrement keeps the loop from skipping the
        /// element that moves into the freed slot, leaving [A', B]. With no match the header is
        /// added at the end.
        /// </summary>
        public void Replace(MimeHeader header)
        {
            if (header == null)
                return;

            bool found = false;
            for (int i = 0; i < _headers.Count; i++)
                if (string.Equals(_headers[i].HeaderName, header.HeaderName, StringComparison.OrdinalIgnoreCase))
                {
                    if (found)
                        _headers.RemoveAt(i--);
                    else
                    {
                        _headers[i] = header;
                        found = true;
                    }
                }

            if (!found)
                _headers.Add(header);
        }

        /// <summary>
        /// Removes every field with the name, ignoring case; a missing name does nothing.
        /// </summary>
        public void Remove(string headerName)
        {
            _headers.RemoveAll(x => string.Equals(x.HeaderName, headerName, StringComparison.OrdinalIgnoreCase));
        }

        public int Count
        {
            get { return _headers.Count; }
        }

        /// <summary>
        /// Index of the first match ignoring case, or -1 when none matches.
        /// </summary>
        public int IndexOf(string headerName)
        {
            return _headers.FindIndex(x => x.HeaderName.Equals(headerName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Unlike the string overload, this finds the given instance through List.IndexOf rather
        /// than matching by name.
        /// </summary>
        public int IndexOf(MimeHeader item)
        {
            return _headers.IndexOf(item);
        }

        public void Insert(int index, MimeHeader item)
        {
            _headers.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _headers.RemoveAt(index);
        }

        public MimeHeader this[int index]
        {
            get { return _headers[index]; }
            set { _headers[index] = value; }
        }

        public void Clear()
        {
            _headers.Clear();
        }

        public bool Contains(MimeHeader item)
        {
            return _headers.Contains(item);
        }

        public void CopyTo(MimeHeader[] array, int arrayIndex)
        {
            _headers.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Always false: every list member changes the backing list directly.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(MimeHeader item)
        {
            return _headers.Remove(item);
        }

        public IEnumerator<MimeHeader> GetEnumerator()
        {
            return _headers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _headers.GetEnumerator();
        }

        /// <summary>
        /// Each field is rebuilt by parsing "Name: Body" through MimeHeaderFactory.Parse, so the
        /// clone holds new header objects in the same order and shares none with the source.
        /// </summary>
        public MimeHeaders Clone()
        {
            var hdrs = new MimeHeaders();
            foreach (var p in _headers)
            {
                try
                {
                    hdrs.Add(MimeHeaderFactory.Parse(String.Format("{0}: {1}", p.HeaderName, p.Body)));
                }
                catch
                {
                    //a header that cannot be parsed is skipped, so the
                    //returned collection may hold fewer headers
                }
            }
            return hdrs;
        }
    }
}
