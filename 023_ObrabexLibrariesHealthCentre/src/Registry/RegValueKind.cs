/*
 * Closed set of registry value kinds mirroring RegistryValueKind, each with a display name.
 * Instances are fixed static fields; FromRegistryValueKind maps a framework kind onto one of them,
 * and the implicit operator maps back. Equality and hashing use only the underlying kind.
 */
using Microsoft.Win32;
using System;
using System.Linq;

namespace Obrabex.Libraries.HealthCentre.Registry
{
    public sealed class RegValueKind : IEquatable<RegValueKind>
    {
        public static readonly RegValueKind None = new RegValueKind(RegistryValueKind.None, nameof(None));
        public static readonly RegValueKind Unknown = new RegValueKind(RegistryValueKind.Unknown, nameof(Unknown));
        public static readonly RegValueKind String = new RegValueKind(RegistryValueKind.String, nameof(String));
        public static readonly RegValueKind ExpandString = new RegValueKind(RegistryValueKind.ExpandString, nameof(ExpandString));
        public static readonly RegValueKind Binary = new RegValueKind(RegistryValueKind.Binary, nameof(Binary));
        /// <summary>
        /// Displayed as DWORD rather than as the field name.
        /// </summary>
        public static readonly RegValueKind DWord = new RegValueKind(RegistryValueKind.DWord, "DWORD");
        public static readonly RegValueKind MultiString = new RegValueKind(RegistryValueKind.MultiString, nameof(MultiString));
        public static readonly RegValueKind QWord = new RegValueKind(RegistryValueKind.QWord, nameof(QWord));

        private readonly RegistryValueKind _kind;

        private RegValueKind(RegistryValueKind kind, string name)
        {
            _kind = kind;
            Name = name;
        }

        public string Name { get; }

        public static implicit operator RegistryValueKind(RegValueKind kind)
        {
            return kind._kind;
        }

        public static RegValueKind FromRegistryValueKind(RegistryValueKind kind)
        {
            // Unknown is left out of the search list and serves as the fallback, so
            // RegistryValueKind.Unknown and any unlisted kind both map to it.
            return new[]
            {
                None,
                String,
                ExpandString,
                Binary,
                DWord,
                MultiString,
                QWord
            }.FirstOrDefault(x => x._kind == kind) ?? Unknown;
        }

        public override bool Equals(object obj) => Equals(obj as RegValueKind);

        /// <summary>
        /// other != null is a reference check, because no == operator is defined.
        /// </summary>
        public bool Equals(RegValueKind other) => other != null && _kind == other._kind;

        public override int GetHashCode()
        {
            // Built from the kind only, matching Equals, so equal instances hash alike.
            return 476950176 + _kind.GetHashCode();
        }

        public override string ToString() => Name;
    }
}
