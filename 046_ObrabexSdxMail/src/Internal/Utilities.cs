using System;
using System.Collections.Generic;
using System.Text;

namespace Obrabex.Sdx.Mail.Internal
{
	/// <summary>
	/// Utility methods
	/// </summary>
	static public class Utilities
	{
		/// <summary>
		/// Return elements from 2 IEnumerables
		/// </summary>
		/// <typeparam name="T">The item type in the collections</typeparam>
		/// <param name="s1">The first collection</param>
		/// <param name="s2">The second collection</param>
		/// <returns>All items in both collections</returns>
		static public IEnumerable<T> Concat<T>(IEnumerable<T> s1, IEnumerable<T>s2)
		{
			// A null sequence is treated as empty, so either or both arguments may be null.
			if (s1 != null)
				foreach (T t in s1)
					yield return t;
			if (s2 != null)
				foreach (T t in s2)
					yield return t;
		}

		/// <summary>
		/// Make a filename safe for use by various non-standards conforming software.
		/// </summary>
		/// <param name="source">A filename with potentially unsafe characters</param>
		/// <returns>A filename free of characters which might break other programs</returns>
		static public string NormalizeFilename(string source)
		{
			// Null yields an empty name rather than an exception.
			if (source == null)
				return string.Empty;
			string invalid = new string(System.IO.Path.GetInvalidFileNameChars());
			StringBuilder result = new StringBuilder();
			foreach (char c in source)
			{
				// Each invalid character is replaced one for one, so the result keeps the same
				// length as the input, e.g. "a/b" on Windows becomes "a_b".
				if (invalid.IndexOf(c) >= 0)
					result.Append('_');
				else
					result.Append(c);
			}
			return result.ToString();
		}
	}
}
