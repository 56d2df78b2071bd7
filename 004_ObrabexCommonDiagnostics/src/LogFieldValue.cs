/*
 * Wraps a raw string log field and converts it through explicit casts that never throw. When the
 * wrapper or the string is null, or parsing fails, nullable casts yield null. Non-nullable casts
 * yield a default: 0, false, DateTime.MinValue, Guid.Empty or TimeSpan.Zero. Equality is ordinal
 * comparison of the wrapped strings.
 */
using System;

namespace Obrabex.Common.Diagnostics
{
	public sealed class LogFieldValue
	{
		private readonly string _s;

		public LogFieldValue(string s)
		{
			_s = s;
		}

		public override string ToString()
		{
			return _s;
		}

		public override bool Equals(object obj)
		{
			return obj is LogFieldValue other && string.Equals(other._s, _s);
		}

		public override int GetHashCode()
		{
			// A null string hashes to 0, which matches Equals treating two null-valued wrappers as
			// equal.
			return _s?.GetHashCode() ?? 0;
		}

		/// <summary>
		/// ReferenceEquals avoids recursing into this operator. Two nulls are equal, and exactly
		/// one null is unequal.
		/// </summary>
		public static bool operator ==(LogFieldValue x, LogFieldValue y)
		{
			var nx = ReferenceEquals(x, null);
			var ny = ReferenceEquals(y, null);

			if (nx && ny)
			{
				return true;
			}

			return !nx && !ny && x.Equals(y);
		}

		public static bool operator !=(LogFieldValue x, LogFieldValue y) => !(x == y);

		public static explicit operator string(LogFieldValue d)
		{
			// This `d == null` uses the overloaded operator above, which handles null.
			return d == null ? null : d._s;
		}

		public static explicit operator DateTime?(LogFieldValue d)
		{
			// TryParse without a culture argument uses the current culture, as do the number casts
			// below.
			return d == null || d._s == null || !DateTime.TryParse(d._s, out var value) ? (DateTime?)null : value;
		}

		public static explicit operator DateTime(LogFieldValue d)
		{
			return d == null || d._s == null || !DateTime.TryParse(d._s, out var value) ? DateTime.MinValue : value;
		}

		public static explicit operator int?(LogFieldValue d)
		{
			return d == null || d._s == null || !int.TryParse(d._s, out var value) ? (int?)null : value;
		}

		public static explicit operator int(LogFieldValue d)
		{
			return d == null || d._s == null || !int.TryParse(d._s, out var value) ? 0 : value;
		}

		public static explicit operator long?(LogFieldValue d)
		{
			return d == null || d._s == null || !long.TryParse(d._s, out var value) ? (long?)null : value;
		}

		public static explicit operator long(LogFieldValue d)
		{
			return d == null || d._s == null || !long.TryParse(d._s, out var value) ? 0 : value;
		}

		/// <summary>
		/// A number is tried first, so "0" gives false and "2" gives true. Then "True" or "false"
		/// are parsed as words, and anything else such as "yes" gives null.
		/// </summary>
		public static explicit operator bool?(LogFieldValue d)
		{
			if (d == null || d._s == null)
			{
				return null;
			}
			else if (int.TryParse(d._s, out var i))
			{
				return i != 0;
			}

			return bool.TryParse(d._s, out var value) ? value : (bool?)null;
		}

		/// <summary>
		/// Same rules as the nullable cast, but failure gives false.
		/// </summary>
		public static explicit operator bool(LogFieldValue d)
		{
			if (d == null || d._s == null)
			{
				return false;
			}
			else if (int.TryParse(d._s, out var i))
			{
				return i != 0;
			}

			return bool.TryParse(d._s, out var value) && value;
		}

		public static explicit operator double?(LogFieldValue d)
		{
			return d == null || d._s == null || !double.TryParse(d._s, out var value) ? (double?)null : value;
		}

		public static explicit operator double(LogFieldValue d)
		{
			return d == null || d._s == null || !double.TryParse(d._s, out var value) ? 0d : value;
		}

		public static explicit operator Guid?(LogFieldValue d)
		{
			return d == null || d._s == null || !Guid.TryParse(d._s, out var value) ? (Guid?)null : value;
		}

		public static explicit operator Guid(LogFieldValue d)
		{
			return d == null || d._s == null || !Guid.TryParse(d._s, out var value) ? Guid.Empty : value;
		}

		public static explicit operator TimeSpan?(LogFieldValue d)
		{
			return d == null || d._s == null || !TimeSpan.TryParse(d._s, out var value) ? (TimeSpan?)null : value;
		}

		public static explicit operator TimeSpan(LogFieldValue d)
		{
			return d == null || d._s == null || !TimeSpan.TryParse(d._s, out var value) ? TimeSpan.Zero : value;
		}
	}
}
