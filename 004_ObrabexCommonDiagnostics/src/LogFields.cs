/*
 * A string-to-string property bag whose keys match case-insensitively, exposed three ways: as a
 * dictionary, through typed getters that parse the stored text, and as a dynamic object whose
 * member reads look keys up by name. Every member delegates to one inner dictionary, and those
 * that change it first call checkReadonly, so an instance built read-only rejects each change with
 * InvalidOperationException. Reads never throw for a missing key: the indexer and getters return
 * null, and dynamic access yields a wrapped null.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace Obrabex.Common.Diagnostics
{
    /// <summary>
    /// Represents a property bag of log items.
    /// </summary>
    public class LogFields : System.Dynamic.DynamicObject, IDictionary<string, string>
    {
        readonly bool _readonly;
        /// <summary>
        /// OrdinalIgnoreCase makes "Level" and "level" one key, so calling Add with both throws
        /// ArgumentException as a duplicate.
        /// </summary>
        readonly Dictionary<string, string> _dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public LogFields(bool readOnly = false)
        {
            _readonly = readOnly;
        }

        #region IDictionary<string,string> Members

        public void Add(string key, string value)
        {
            checkReadonly();
            _dict.Add(key, value);
        }

        /// <summary>
        /// Guard called by every mutating member before it touches _dict.
        /// </summary>
        private void checkReadonly()
        {
            if (_readonly)
                throw new InvalidOperationException("Cannot add values to readonly dictionary");
        }

        public bool ContainsKey(string key)
        {
            return _dict.ContainsKey(key);
        }

        public ICollection<string> Keys
        {
            get { return _dict.Keys; }
        }

        public bool Remove(string key)
        {
            checkReadonly();
            return _dict.Remove(key);
        }

        public bool TryGetValue(string key, out string value)
        {
            return _dict.TryGetValue(key, out value);
        }

        ICollection<string> IDictionary<string, string>.Values
        {
            get { return _dict.Values; }
        }

        /// <summary>
        /// Unlike Dictionary, a missing key reads as null instead of throwing. Setting replaces any
        /// existing value, whereas Add throws on an existing key.
        /// </summary>
        public string this[string key]
        {
            get
            {
                string val;
                _dict.TryGetValue(key, out val);
                return val;
            }
            set
            {
                checkReadonly();
                _dict[key] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string, string>> Members

        void ICollection<KeyValuePair<string, string>>.Add(KeyValuePair<string, string> item)
        {
            checkReadonly();
            ((ICollection<KeyValuePair<string, string>>)_dict).Add(item);
        }

        public void Clear()
        {
            checkReadonly();
            _dict.Clear();
        }

        int ICollection<KeyValuePair<string, string>>.Count
        {
            get { return _dict.Count; }
        }

        bool ICollection<KeyValuePair<string, string>>.Contains(KeyValuePair<string, string> item)
        {
            return ((ICollection<KeyValuePair<string, string>>)_dict).Contains(item);
        }

        void ICollection<KeyValuePair<string, string>>.CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, string>>)_dict).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Reports the constructor's flag, matching what checkReadonly enforces.
        /// </summary>
        bool ICollection<KeyValuePair<string, string>>.IsReadOnly
        {
            get { return _readonly; }
        }

        bool ICollection<KeyValuePair<string, string>>.Remove(KeyValuePair<string, string> item)
        {
            checkReadonly();
            return ((ICollection<KeyValuePair<string, string>>)_dict).Remove(item);
        }
        public int Count
        {
            get { return _dict.Count; }
        }
        #endregion

        #region IEnumerable<KeyValuePair<string, string>> Members

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _dict.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _dict.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Returns null for a missing key but wraps a stored null value, unlike TryGetMember, which
        /// wraps in both cases.
        /// </summary>
        public LogFieldValue GetValue(string name)
        {
            string value;
            if (!TryGetValue(name, out value))
                return null;
            return new LogFieldValue(value);
        }
        public string GetStr(string name)
        {
            string value;
            if (!TryGetValue(name, out value))
                return null;
            return value;
        }

        /// <summary>
        /// The typed getters share one pattern: a missing key, a null value or text that does not
        /// parse all give null. No format provider is passed, so parsing uses the current culture,
        /// and the same text can parse differently under another culture.
        /// </summary>
        public DateTime? GetDate(string name)
        {
            string value;
            if (!TryGetValue(name, out value) || value == null)
                return null;

            DateTime result;
            if (DateTime.TryParse(value, out result))
                return result;

            return null;
        }

        /// <summary>
        /// Accepts true or false in any letter case, then falls back to an integer where any
        /// nonzero value is true: "0" gives false, "5" gives true and "yes" gives null.
        /// </summary>
        public bool? GetBool(string name)
        {
            string value;
            if (!TryGetValue(name, out value) || value == null)
                return null;

            bool result;
            if (bool.TryParse(value, out result))
                return result;

            int resultInt;
            if (int.TryParse(value, out resultInt))
                return resultInt != 0;

            return null;
        }

        public int? GetInt(string name)
        {
            string value;
            if (!TryGetValue(name, out value) || value == null)
                return null;

            int result;
            if (int.TryParse(value, out result))
                return result;


            return null;
        }
        public long? GetLong(string name)
        {
            string value;
            if (!TryGetValue(name, out value) || value == null)
                return null;

            long result;
            if (long.TryParse(value, out result))
                return result;

            return null;
        }

        public double? GetDouble(string name)
        {
            string value;
            if (!TryGetValue(name, out value) || value == null)
                return null;

            double result;
            if (double.TryParse(value, out result))
                return result;

            return null;
        }

        public Guid? GetGuid(string name)
        {
            string value;
            if (!TryGetValue(name, out value) || value == null)
                return null;

            Guid result;
            if (Guid.TryParse(value, out result))
                return result;

            return null;
        }

        /// <summary>
        /// Lists the stored keys as the dynamic member names.
        /// </summary>
        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return _dict.Keys;
        }

        /// <summary>
        /// Always reports success, so reading any member name on a dynamic LogFields never throws;
        /// an absent key gives a LogFieldValue built from null.
        /// </summary>
        public override bool TryGetMember(System.Dynamic.GetMemberBinder binder, out object result)
        {
            string val;
            _dict.TryGetValue(binder.Name, out val);
            result = new LogFieldValue(val);
            return true;
        }
        /// <summary>
        /// Writes key=value pairs separated by tabs. Tabs inside values become spaces and values
        /// are trimmed, so they cannot break the separation, and a null value prints as empty.
        /// Example: A="x\ty " and B=null yield "A=x y" and "B=" joined by a tab.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var entry in _dict)
            {
                sb.AppendFormat("{0}={1}\t", entry.Key, entry.Value?.Replace("\t", " ").Trim());
            }

            // Drops the tab after the final pair; the length check keeps an empty bag from going
            // negative.
            if (sb.Length > 0)
                sb.Length--; //remove last tabulator

            return sb.ToString();
        }
    }
}
