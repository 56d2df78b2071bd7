/*
 * Registry view choice, 32-bit or 64-bit, pairing the framework RegistryView with the subkey name
 * tied to the 32-bit view and a readable description.
 */
using System;
using Microsoft.Win32;

namespace Obrabex.Libraries.HealthCentre.Registry
{
    public sealed class RegView : IEquatable<RegView>
    {
        /// <summary>
        /// The 32-bit view carries the Wow6432Node key name with a trailing backslash in
        /// ReflectedKeyName.
        /// </summary>
        public static readonly RegView Registry32 = new RegView(RegistryView.Registry32, @"Wow6432Node\", "32-bit view");

        public static readonly RegView Registry64 = new RegView(RegistryView.Registry64, string.Empty, "64-bit view");

        private readonly RegistryView _view;

        private RegView(RegistryView view, string reflectedKeyName, string description)
        {
            _view = view;
            ReflectedKeyName = reflectedKeyName;
            Description = description;
        }

        public string ReflectedKeyName { get; }

        public string Description { get; }

        public static implicit operator RegistryView(RegView view)
        {
            return view._view;
        }

        public override bool Equals(object obj) => Equals(obj as RegView);

        /// <summary>
        /// Equality and the hash use only the wrapped view, and ToString gives the description.
        /// </summary>
        public bool Equals(RegView other) => other != null && _view == other._view;

        public override int GetHashCode()
        {
            return -513642073 + _view.GetHashCode();
        }

        public override string ToString() => Description;
    }
}
