/*
 * Identifies a stored value by a validated lowercase name plus a StorageValueType, whose option
 * flags back the Is properties and CanExpire. Both constructors and TryParse run tryParseName. It
 * lowercases the name and rejects empty names, leading or trailing periods, and any character
 * outside a-z, 0-9 and -#@!._. SecureName instead rewrites a raw string into that alphabet by
 * replacing characters.
 */
using System;

namespace Obrabex.Sdx.Server.Utilities
{
    [Serializable]
    public sealed class StorageKey
    {
        public string Name { get; }
        public StorageValueType Type { get; }

        // serialization
        private StorageKey() { }

        public StorageKey(string name, StorageValueType type)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            if (!tryParseName(ref name))
                throw new ArgumentOutOfRangeException(nameof(name), "Invalid name " + name);

            Name = name;
            Type = type;
        }

        /// <summary>
        /// Guid format n is 32 lowercase hex digits with no hyphens, which always passes name
        /// validation.
        /// </summary>
        public StorageKey(Guid name, StorageValueType type)
            : this(name.ToString("n"), type)
        {
        }

        // Not overridable.
        public bool IsCacheable
        {
            get { return (Type.Options & StorageValueTypeOptions.NoCache) == 0; }
        }
        public bool IsCacheOnly
        {
            get { return (Type.Options & StorageValueTypeOptions.CacheOnly) != 0; }
        }
        public bool IsEncrypted
        {
            get { return (Type.Options & StorageValueTypeOptions.Encrypted) != 0; }
        }

        public bool IsVolatile
        {
            get { return (Type.Options & StorageValueTypeOptions.Volatile) != 0; }
        }
        public bool IsCompressed
        {
            get { return (Type.Options & StorageValueTypeOptions.Compressed) != 0; }
        }

        public bool CanExpire
        {
            get { return (Type.Options & StorageValueTypeOptions.NoExpiration) == 0; }
        }

        /// <summary>
        /// For example, Data, Email and Backup keys are raw, since AllowSeek and NoExpiration do
        /// not count.
        /// </summary>
        public bool IsRaw // i.e. not encrypted nor compressed, independant of NoCache
        {
            get { return !IsEncrypted && !IsCompressed; }
        }

        public override bool Equals(object obj)
        {
            var ok = obj as StorageKey;
            // Type equality compares extension and options but not content type, so two keys with
            // the same name and extension but different options are unequal.
            return ok != null && ok.Type.Equals(Type) && Name == ok.Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode() ^ Type.GetHashCode();
        }

        public override string ToString()
        {
            // A key named report whose type extension is arcreport prints as report.arcreport.
            return Name + "." + Type.Extension;
        }

        public static bool TryParse(string name, StorageValueType type, out StorageKey key)
        {
            key = null;
            if (name == null)
                return false;
            if (!tryParseName(ref name))
                return false;
            key = new StorageKey(name, type);
            return true;
        }

        /// <summary>
        /// Includes uppercase letters that IsPermittedNameCharacter rejects; tryParseName accepts
        /// them only because it lowercases before checking.
        /// </summary>
        private static char[] s_chars = ("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-#@!._").ToCharArray();

        public static char[] GetPermittedNameCharacters()
        {
            return (char[])s_chars.Clone();
        }

        public static bool IsPermittedNameCharacter(char c)
        {
            return c >= 'a' && c <= 'z'
                || c >= '0' && c <= '9'
                || c == '-' || c == '#' || c == '@' || c == '!' || c == '.' || c == '_';
        }

        /// <summary>
        /// Does not lowercase first, so uppercase letters also become underscores: AB.c gives __.c,
        /// and .a. gives _a_. Null and empty input are returned unchanged.
        /// </summary>
        public static string SecureName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;

            var outc = new char[name.Length];
            for (var i = 0; i < name.Length; ++i)
            {
                if (IsPermittedNameCharacter(name[i]))
                    outc[i] = name[i];
                else
                    outc[i] = '_';
            }

            if (outc[0] == '.')
                outc[0] = '_';
            if (outc[outc.Length - 1] == '.')
                outc[outc.Length - 1] = '_';

            return new string(outc);
        }

        // ValidateKeyname and convert to lower case
        private static bool tryParseName(ref string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            // Lowercasing happens before the checks, so Report_2.PDF is accepted as report_2.pdf,
            // while a name containing a space or ending in a period returns false.
            var lowername = name.ToLowerInvariant();

            // Starting or trailing periods not permitted.
            if (lowername[0] == '.' || lowername[lowername.Length - 1] == '.')
                return false;

            foreach (var c in lowername)
            {
                if (!IsPermittedNameCharacter(c))
                    return false;
            }

            name = lowername;
            return true;
        }
    }
}
