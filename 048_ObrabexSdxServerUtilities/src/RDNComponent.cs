/*
 * Holds one type=value part of a relative distinguished name, compares it to others without regard
 * to letter case and renders it as escaped text. The constructor fixes the hash code once from the
 * three properties. Equals uses that hash as a quick reject before comparing the fields
 * case-insensitively. ToString passes DN.DefaultEscapeChars, or a caller's flags, to EscapeValue,
 * except that hex values are written unchanged.
 */
using System;
using System.Linq;
using System.Text;

namespace Obrabex.Sdx.Server.Utilities
{
    public class RDNComponent
    {
        private readonly int _hashCode;

        public string Type { get; }
        public string Value { get; }
        public RDNValueType ValueType { get; }

        public RDNComponent(string componentType, string componentValue, RDNValueType componentValueType = RDNValueType.StringValue)
        {
            Type = componentType;
            Value = componentValue;
            ValueType = componentValueType;

            // The hash starts from a fixed seed and XORs in the value type and the lower-cased
            // type and value, so "CN=Bob" and "cn=BOB" hash alike; a null type or value just skips
            // its XOR.
            _hashCode = 1208036986;
            _hashCode ^= ValueType.GetHashCode();

            if (Type != null)
            {
                _hashCode ^= Type.ToLowerInvariant().GetHashCode();
            }

            if (Value != null)
            {
                _hashCode ^= Value.ToLowerInvariant().GetHashCode();
            }
        }

        public override Boolean Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // If hash Codes are the same, check the object properties. If not, they are not equal
            if (_hashCode == obj.GetHashCode())
            {
                // Based on the string comparison rules defined in section 2.2.9.1.2 and 3.2.4.3.1,
                // the comparison should be case-insensitive
                // Reference: https://msdn.microsoft.com/en-us/library/cc223242.aspx
                RDNComponent componentToCompare = obj as RDNComponent;
                // A differing hash already returned false; an equal hash still needs an
                // RDNComponent with the same ValueType and with Type and Value equal under
                // invariant-culture case-insensitive comparison, so a colliding object of another
                // class is unequal.
                return componentToCompare != null && componentToCompare.ValueType == ValueType && String.Equals(componentToCompare.Type, Type, StringComparison.InvariantCultureIgnoreCase) &&
                        String.Equals(componentToCompare.Value, Value, StringComparison.InvariantCultureIgnoreCase);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return _hashCode;
        }

        public override string ToString()
        {
            return ToString(DN.DefaultEscapeChars);
        }

        public static string EscapeValue(string s, EscapeChars escapeChars)
        {
            if (s == null)
                return null;

            StringBuilder sb = new StringBuilder();
            // Each character takes one branch: special characters, and a space at the first or
            // last position, get a backslash only when SpecialChars is set and are never
            // hex-encoded; control characters become \XX when ControlChars is set, so a tab gives
            // "\09"; characters from U+0080 become one \XX per UTF-8 byte when MultibyteChars is
            // set, so 'é' gives "\C3\A9".
            for (int i = 0; i < s.Length; i++)
            {
                if ((RDN.IsSpecialChar(s[i])) ||
                    (((i == 0) || (i == s.Length - 1)) && (s[i] == ' '))) // leading/trailing space
                {
                    if ((escapeChars & EscapeChars.SpecialChars) != 0)
                        sb.Append('\\');

                    sb.Append(s[i]);
                }
                else if ((s[i] < ' ') && ((escapeChars & EscapeChars.ControlChars) != 0)) // < ' ' means less than space, i.e. control chars
                    sb.AppendFormat("\\{0:X2}", (int)s[i]);
                else if ((s[i] >= '\x0080') && ((escapeChars & EscapeChars.MultibyteChars) != 0))
                    foreach (byte b in Encoding.UTF8.GetBytes(new char[] { s[i] }))
                        sb.AppendFormat("\\{0:X2}", b);
                else
                    sb.Append(s[i]);
            }

            return sb.ToString();
        }

        public string ToString(EscapeChars escapeChars)
        {
            // Hex values are written verbatim with no escaping.
            if (ValueType == RDNValueType.HexValue)
            {
                return Type + "=" + Value;
            }
            else
            {
                return Type + "=" + EscapeValue(Value, escapeChars);
            }
        }
    }
}
