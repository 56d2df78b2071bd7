/*
 * Compares and hashes MimeAddress values by Address alone, ignoring DisplayName, so equality,
 * hashing and ordering all follow the one StringComparer injected at construction.
 */
using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.Mail
{
	public class MimeAddressComparer : IEqualityComparer<MimeAddress>, IComparer<MimeAddress>
	{
		private readonly StringComparer _comparer;
		protected MimeAddressComparer( StringComparer comparer )
		{
			_comparer = comparer ?? throw new ArgumentNullException( nameof( comparer ) );
		}

		public bool Equals( MimeAddress x, MimeAddress y )
		{
			return _comparer.Compare( x?.Address, y?.Address ) == 0;
		}

		public int GetHashCode( MimeAddress obj )
		{
			// A null instance and a null Address both hash to 0, which matches Equals treating two
			// null addresses as equal.
			if ( obj != null && obj.Address != null )
			{
				return _comparer.GetHashCode( obj.Address );
			}
			return 0;
		}

		public int Compare( MimeAddress x, MimeAddress y )
		{
			return _comparer.Compare( x?.Address, y?.Address );
		}

		public static MimeAddressComparer OrdinalIgnoreCase { get; } = new MimeAddressComparer( StringComparer.OrdinalIgnoreCase );
	}
}
