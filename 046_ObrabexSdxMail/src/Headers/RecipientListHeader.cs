/*
 * Holds an address header as a list of MimeAddress values, parsed once in the constructor. Until
 * the list changes, through RemoveAt or by building the header from addresses, Body returns the
 * text as read. After that, Body is rebuilt from each address's Encode output, joined by ", ".
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Sdx.Mail.Headers
{
    /// <summary>
    /// An address list header (From, To, Cc, X-Receiver...). A body that cannot be parsed gives an
    /// empty list and is written back as read.
    /// </summary>
    public class RecipientListHeader : MimeHeader, IEnumerable<MimeAddress>
    {
        /// <summary>
        /// When reading, parenthesised comments and encoded-word display names are accepted, and
        /// empty angle brackets are read as a null address.
        /// </summary>
        internal const MimeAddressParsingOptions HeaderParsing = MimeAddressParsingOptions.PermitParentheses
            | MimeAddressParsingOptions.DecodeEncodedWords | MimeAddressParsingOptions.AllowNullAddresses;

        private readonly List<MimeAddress> _addresses = new List<MimeAddress>();
        private bool _changed;

        public RecipientListHeader(string headerName, string body)
            : base(headerName, body)
        {
            // ParseRecipientList returns all entries or throws, so one bad entry leaves the list
            // empty rather than partly filled.
            try
            {
                if (!string.IsNullOrWhiteSpace(body))
                    _addresses.AddRange(MimeParseTools.ParseRecipientList(body, HeaderParsing));
            }
            catch (MimeException)
            {
            }
        }

        public RecipientListHeader(string headerName, IEnumerable<MimeAddress> addresses)
            : base(headerName, null)
        {
            _addresses.AddRange(addresses);
            // A header built from addresses has no read text, so its body is generated from the
            // start.
            _changed = true;
        }

        public override string Body
        {
            get { return _changed ? string.Join(", ", _addresses.Select(a => a.Encode())) : base.Body; }
            set { base.Body = value; }
        }

        public int Count
        {
            get { return _addresses.Count; }
        }

        public MimeAddress this[int index]
        {
            get { return _addresses[index]; }
        }

        public void RemoveAt(int index)
        {
            _addresses.RemoveAt(index);
            _changed = true;
        }

        public IEnumerator<MimeAddress> GetEnumerator()
        {
            return _addresses.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
