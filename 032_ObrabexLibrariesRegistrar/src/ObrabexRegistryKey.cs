using System.Collections.Generic;

namespace Obrabex.Libraries.Registrar
{
    /// <summary>
    /// One registry value as read: its name, text (multi-strings also as Values) and the key it came from.
    /// </summary>
    public sealed class ObrabexRegistryKey
    {
        public string KeyName { get; }
        public string Value { get; }
        public IEnumerable<string> Values { get; }
        public string Location { get; }

        public ObrabexRegistryKey(string keyName, string value, string location)
        {
            KeyName = keyName;
            Value = value;
            Values = value == null ? null : new[] { value };
            Location = location;
        }

        public ObrabexRegistryKey(string keyName, string[] values, string location)
        {
            KeyName = keyName;
            Value = string.Join(",", values);
            Values = values;
            Location = location;
        }
    }
}
