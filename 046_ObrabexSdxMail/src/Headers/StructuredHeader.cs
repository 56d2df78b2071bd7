/*
 * Parses a parameterised header body into an ordered list of name/value fields. Body returns the
 * read text until a field is set, and from then on is built from the fields, with values quoted
 * where needed. The constructor and the Body setter both go through parse. Every SetField overload
 * ends in the string version, which marks the header as changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Obrabex.Sdx.Mail.Headers
{
    /// <summary>
    /// A header whose body is a list of fields: an unnamed first token (e.g. "text/plain") and
    /// "name=value" parameters separated by ';'. Field names compare case-insensitively.
    /// </summary>
    public class StructuredHeader : MimeHeader
    {
        /// <summary>
        /// Fields are kept in body order, and an unnamed token is stored under an empty key.
        /// indexOf finds only the first of duplicate names.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        private bool _changed;

        public StructuredHeader(string headerName)
            : this(headerName, null)
        {
        }

        public StructuredHeader(string headerName, string body)
            : base(headerName, body)
        {
            parse(body);
        }

        /// <summary>
        /// The body as read until a field is set; from then on it is built from the fields.
        /// </summary>
        public override string Body
        {
            get { return _changed ? HeaderString() : base.Body; }
            // Setting the body discards all fields and the changed flag, so Body returns the new
            // text as given until the next SetField.
            set
            {
                base.Body = value;
                _fields.Clear();
                _changed = false;
                parse(value);
            }
        }

        public string GetField(string name)
        {
            int i = indexOf(name);
            return i < 0 ? null : _fields[i].Value;
        }

        public DateTime? GetFieldAsDate(string name)
        {
            DateTime d;
            var value = GetField(name);
            // The value is read in the invariant culture, taken as UTC when it has no zone, and
            // returned converted to UTC.
            if (value != null && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d))
                return d;
            return null;
        }

        /// <summary>Null when the field is missing; a value that is no whole number throws.</summary>
        public long? GetFieldAsLong(string name)
        {
            var value = GetField(name);
            return value == null ? (long?)null : long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A null value removes the field; an existing field keeps its position.
        /// </summary>
        public void SetField(string name, string value)
        {
            _changed = true;
            // A new unnamed token goes to the front so HeaderString writes it before the
            // parameters; new named fields go at the end.
            int i = indexOf(name);
            if (value == null)
            {
                if (i >= 0) _fields.RemoveAt(i);
            }
            else if (i >= 0)
                _fields[i] = new KeyValuePair<string, string>(_fields[i].Key, value);
            else if (name.Length == 0)
                _fields.Insert(0, new KeyValuePair<string, string>(name, value));
            else
                _fields.Add(new KeyValuePair<string, string>(name, value));
        }

        public void SetField(string name, DateTime? value)
        {
            // The "r" format gives e.g. "Tue, 01 Jul 2003 10:52:37 GMT". Its comma, colons and
            // spaces make quote wrap it in double quotes when written.
            SetField(name, value.HasValue ? value.Value.ToString("r", CultureInfo.InvariantCulture) : null);
        }

        public void SetField(string name, long? value)
        {
            SetField(name, value?.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The body built from the fields: "token; name=value; name2="quoted value"".
        /// </summary>
        public string HeaderString()
        {
            var sb = new StringBuilder();
            foreach (var f in _fields)
            {
                if (sb.Length > 0) sb.Append("; ");
                if (f.Key.Length == 0)
                    sb.Append(f.Value);
                else
                    sb.Append(f.Key).Append('=').Append(quote(f.Value));
            }
            return sb.ToString();
        }

        /// <summary>
        /// "name: body;" - the header line with its field list closed by ';'.
        /// </summary>
        public override string ToString()
        {
            return HeaderName + ": " + Body + ";";
        }

        private int indexOf(string name)
        {
            return _fields.FindIndex(f => string.Equals(f.Key, name, StringComparison.OrdinalIgnoreCase));
        }

        private static string quote(string value)
        {
            // A value is left bare only when it is non-empty and free of RFC 2045 special
            // characters, space and tab. Otherwise its backslashes and quotes are escaped and it
            // is wrapped, so an empty value is written as "".
            if (value.Length > 0 && value.IndexOfAny("()<>@,;:\\\"/[]?= \t".ToCharArray()) < 0)
                return value;
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private void parse(string body)
        {
            if (string.IsNullOrEmpty(body))
                return;
            var sb = new StringBuilder();
            string name = null;
            bool quoted = false, wasQuoted = false;
            // Running one step past the end with a virtual ';' flushes the last field through the
            // same branch as a real separator. Example: text/plain; charset="utf-8"; name=a gives
            // ("", text/plain), (charset, utf-8), (name, a).
            for (int i = 0; i <= body.Length; i++)
            {
                char c = i < body.Length ? body[i] : ';';
                if (quoted && i < body.Length)
                {
                    // Inside quotes, a backslash takes the next character literally and separators
                    // are plain text. An unclosed quote runs to the end of the body.
                    if (c == '\\' && i + 1 < body.Length) sb.Append(body[++i]);
                    else if (c == '"') quoted = false;
                    else sb.Append(c);
                }
                else if (c == '"')
                {
                    if (sb.ToString().Trim().Length == 0) sb.Clear();
                    quoted = wasQuoted = true;
                }
                else if (c == '=' && name == null && i < body.Length)
                {
                    // Only the first '=' of a field names it; later ones fall into the value, so
                    // a=b=c gives name a and value b=c.
                    name = sb.ToString().Trim();
                    sb.Clear();
                }
                else if (c == ';' || i == body.Length)
                {
                    // Quoted values keep their inner spaces. A field with neither name nor text,
                    // as between ";;", is skipped, while "name=" keeps an empty value.
                    var value = wasQuoted ? sb.ToString() : sb.ToString().Trim();
                    if (name != null || value.Length > 0)
                        _fields.Add(new KeyValuePair<string, string>(name ?? string.Empty, value));
                    sb.Clear();
                    name = null;
                    wasQuoted = false;
                }
                else if (c != '\r' && c != '\n')
                    sb.Append(c);
            }
        }
    }
}
