namespace Obrabex.Libraries.Configuration
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Identifies the source of configuration settings. This is an ordered enumeration where the lower value sources take precedence.
	/// </summary>
	public sealed class ConfigurationSource : IEquatable<ConfigurationSource>
	{
		/// <summary>
		/// Represents defaults built into the system.
		/// </summary>
		public static readonly ConfigurationSource Default = new ConfigurationSource("Default");

		/// <summary>
		/// Represents configuration settings stored in the policy cache, which have been previously validated.
		/// </summary>
		public static readonly ConfigurationSource PolicyCache = new ConfigurationSource("PolicyCache", 1);

		/// <summary>
		/// Represents configuration settings returned in the policy.
		/// </summary>
		public static readonly ConfigurationSource Policy = new ConfigurationSource("Policy", 0);

		/// <summary>
		/// Represents the configuration settings stored in the CurrentUser registry hive (HKCU).
		/// </summary>
		public static readonly ConfigurationSource RegistryCurrentUser = new ConfigurationSource("RegistryCurrentUser", 2);

		/// <summary>
		/// Represents the configuration settings stored in the LocalMachine registry hive (HKLM).
		/// </summary>
		public static readonly ConfigurationSource RegistryLocalMachine = new ConfigurationSource("RegistryLocalMachine", 3);

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigurationSource" /> class.
		/// </summary>
		/// <param name="name">The name.</param>
		private ConfigurationSource(string name)
		{
			// Default takes ushort.MaxValue (65535), so it ranks below every source given an
			// explicit order.
			this.Name = name;
			this.Order = 65535;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigurationSource" /> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="order">The order.</param>
		private ConfigurationSource(string name, ushort order)
		{
			// A lower order wins. Policy (0) beats PolicyCache (1), which beats
			// RegistryCurrentUser (2), which beats RegistryLocalMachine (3).
			this.Name = name;
			this.Order = order;
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets the order. The lower the value, the higher the precedence.
		/// </summary>
		public ushort Order { get; }

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>
		///   <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			return this.Equals(obj as ConfigurationSource);
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>
		///   <c>true</c> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <c>false</c>.
		/// </returns>
		public bool Equals(ConfigurationSource other)
		{
			// Equality uses Name alone, and Order is ignored. Both constructors are private, so
			// every instance is one of the five static fields and each has a distinct name.
			return other != null && this.Name == other.Name;
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
		/// </returns>
		public override int GetHashCode()
		{
			// The hash uses Name only, which keeps it consistent with Equals. The constant offset
			// shifts every value equally and does not change which names collide.
			return 539060726 + EqualityComparer<string>.Default.GetHashCode(this.Name);
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// ConfigurationSetting.ToString shows this name in parentheses after the value.
			return this.Name;
		}
	}
}
