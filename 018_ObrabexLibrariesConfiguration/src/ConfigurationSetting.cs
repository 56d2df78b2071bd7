namespace Obrabex.Libraries.Configuration
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Identifies a configuration setting.
	/// </summary>
	/// <typeparam name="T">The setting data type.</typeparam>
	public sealed class ConfigurationSetting<T> : IEquatable<ConfigurationSetting<T>>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigurationSetting{T}" /> class.
		/// </summary>
		/// <param name="source">The configuration source.</param>
		/// <param name="name">The setting name.</param>
		/// <param name="value">The setting value.</param>
		public ConfigurationSetting(ConfigurationSource source, string name, T value)
		{
			this.Source = source;
			this.Name = name;
			this.Value = value;
		}

		/// <summary>
		/// Gets the configuration source.
		/// </summary>
		public ConfigurationSource Source { get; }

		/// <summary>
		/// Gets the setting name.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets the setting value.
		/// </summary>
		public T Value { get; }

		/// <summary>
		/// Implicit conversion operator to allow you to cast this class to its value type.
		/// </summary>
		/// <param name="setting">The setting to cast.</param>
		public static implicit operator T(ConfigurationSetting<T> setting)
		{
			// A null setting throws NullReferenceException here, because the conversion reads
			// Value without a null check.
			return setting.Value;
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>
		///   <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			return this.Equals(obj as ConfigurationSetting<T>);
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>
		///   <c>true</c> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <c>false</c>.
		/// </returns>
		public bool Equals(ConfigurationSetting<T> other)
		{
			// Sources match by name only, so the same name and value from two different sources
			// are unequal. Name is compared ordinally and case-sensitively, and Value uses T's
			// default comparer.
			return
				other != null &&
				EqualityComparer<ConfigurationSource>.Default.Equals(this.Source, other.Source) &&
				this.Name == other.Name &&
				EqualityComparer<T>.Default.Equals(this.Value, other.Value);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
		/// </returns>
		public override int GetHashCode()
		{
			// typeof(T) is mixed in so that settings of different value types, with the same
			// source, name and value, usually hash differently. A null Name or Value hashes as 0
			// through the default comparers.
			return
				(((unchecked(-413777192 * -1521134295) + EqualityComparer<Type>.Default.GetHashCode(typeof(T))) * -1521134295
					+ EqualityComparer<ConfigurationSource>.Default.GetHashCode(this.Source)) * -1521134295
					+ EqualityComparer<string>.Default.GetHashCode(this.Name)) * -1521134295
					+ EqualityComparer<T>.Default.GetHashCode(this.Value);
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// String values are quoted so that padding stays visible. For example, Server="abc"
			// (Policy) versus Port=443 (Default).
			return this.Value is string
				? $"{this.Name}=\"{this.Value}\" ({this.Source})"
				: $"{this.Name}={this.Value} ({this.Source})";
		}
	}
}
