using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Obrabex.Sdx.Mail
{
	/// <summary>
	/// An email address together with an optional display name.
	/// </summary>
	[ DebuggerDisplay( "{DisplayName} <{Address}>" ) ]
	public sealed class MimeAddress
	{
		/// <summary>
		/// Email address
		/// </summary>
		public readonly string Address;

		/// <summary>
		///  Display name for email address
		/// </summary>
		public readonly string DisplayName;

		private static readonly Regex s_emailRegex = new Regex( "^[-'\\w\\._%&={}+#]+@[\\w.-]+\\.[\\w-]{2,}$", RegexOptions.Compiled );

		/// <summary>
		/// Null Mime Address, should be used to identify no address (usually for empty email packets)
		/// </summary>
		public static readonly MimeAddress NullAddress = new MimeAddress( null );

		/// <summary>
		/// Initializes a new instance of the <see cref="MimeAddress"/> class. 
		/// </summary>
		/// <param name="address">string to parse</param>
		public MimeAddress( string address )
		{
			// A null or empty input leaves both fields null, so the result reports IsNullAddress.
			if ( !string.IsNullOrEmpty( address ) )
			{
				MimeAddress o = MimeAddress.Parse( address );
				Address = o.Address;
				DisplayName = o.DisplayName;
			}
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="MimeAddress"/> class.
		/// </summary>
		/// <param name="address">string to parse</param>
		/// <param name="displayName">Preferred display name</param>
		public MimeAddress( string address, string displayName )
		{
			Address = address;
			DisplayName = displayName;
		}

		/// <summary>
		/// Parse an Internet address from a string
		/// </summary>
		/// <param name="address">address in string form of "display name &lt;user@server&gt;"</param>
		/// <returns>The parsed recipient</returns>
		/// <exception cref="MimeParseException"/>
		public static MimeAddress Parse( string address )
		{
			return Parse( address, MimeAddressParsingOptions.None );
		}

		/// <summary>
		/// Parse an Internet address from a string
		/// </summary>
		/// <param name="address">address in string form of "display name &lt;user@server&gt;"</param>
		/// <param name="options">modify parser behavior</param>
		/// <returns>The parsed recipient</returns>
		/// <exception cref="MimeParseException"/>
		public static MimeAddress Parse( string address, MimeAddressParsingOptions options )
		{
			// A null input returns null rather than throwing; only non-null text that does not
			// yield exactly one address throws.
			if ( address == null )
			{
				return null;
			}
			if ( !TryParse( address, options, out MimeAddress recipient ) )
			{
				throw new MimeParseException( "Address is in invalid format" );
			}

			return recipient;
		}

		/// <summary>
		///  Tries to parse the given string and returns a parsed recipient
		/// </summary>
		public static bool TryParse( string address, MimeAddressParsingOptions options, out MimeAddress r )
		{
			r = null;
			try
			{
				// Any exception from parsing is swallowed and reported as false.
				MimeAddress[] rs = MimeParseTools.ParseRecipientList( address, options );
				// Text holding several addresses, or none, counts as a failure even when each one
				// would parse.
				if ( rs.Length == 1 )
				{
					r = rs[ 0 ];
					return true;
				}
			}
			catch { }
			return false;
		}

		public static bool TryParse( string address, out MimeAddress r )
		{
			return TryParse( address, MimeAddressParsingOptions.None, out r );
		}

		public static int MaxEmailAddressLength = 256;

		/// <summary>
		/// Return true if the provided email address is a valid e-mail address.
		/// </summary>
		public static bool IsValidAddress( string s )
		{
			// The length is checked before the regex, so overlong input never reaches the match.
			if ( string.IsNullOrEmpty( s ) || s.Length > MaxEmailAddressLength )
			{
				return false;
			}
			else
			{
				return s_emailRegex.IsMatch( s );
			}
		}

		/// <summary>
		/// Determine if contents are equal
		/// </summary>
		public override bool Equals( object obj )
		{
			MimeAddress rhs = obj as MimeAddress;

			if ( rhs == null )
			{
				return false;
			}

			// The comparison is ordinal and case-sensitive; MimeAddressComparer.OrdinalIgnoreCase
			// ignores case and ignores display names.
			return Address == rhs.Address && DisplayName == rhs.DisplayName;
		}
		/// <summary>
		/// If Address is valid
		/// </summary>
		public bool IsValid
		{
			get { return IsValidAddress( Address ); }
		}
		public override int GetHashCode()
		{
			// Only the address is hashed, which stays consistent with Equals because equal objects
			// have equal addresses.
			if ( Address != null )
			{
				return Address.GetHashCode();
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// True Null if Display Name and Address are empty or null
		/// </summary>
		public bool IsNullAddress
		{
			get { return string.IsNullOrEmpty( DisplayName ) && string.IsNullOrEmpty( Address ); }
		}

		public bool HasAddress
		{
			get { return !string.IsNullOrEmpty( Address ); }
		}

		/// <summary>
		/// Returns the string representation of the object
		/// </summary>
		/// <returns>String</returns>
		public override string ToString()
		{
			if ( IsNullAddress )
			{
				return "<>";
			}
			else if ( string.IsNullOrEmpty( DisplayName ) || DisplayName == Address )
			{
				return quote( Address );
			}
			else
			{
				return string.Format( "{0} <{1}>", quote( DisplayName ), quote( Address ) );
			}
		}

		/// <summary>
		/// Encodes for transmission
		/// </summary>
		public string Encode()
		{
			if ( IsNullAddress )
			{
				return "<>";
			}
			else if ( string.IsNullOrEmpty( DisplayName ) || DisplayName == Address )
			{
				return quote( Address );
			}
			else
			{
				string displayName = quote( MimeParseTools.EncodeMimeAddressString( DisplayName ) );
				// Encoding can produce an unquoted name containing '@', which would read as an
				// address, so it is wrapped in quotes here.
				if ( displayName.Contains( "@" ) && !displayName.StartsWith( '"'.ToString() ) )
				{
					displayName = "\"" + displayName + "\"";
				}

				return string.Format( "{0} <{1}>", displayName, quote( Address ) );
			}
		}

		private static string quote( string s )
		{
			if ( string.IsNullOrEmpty( s ) )
			{
				return s;
			}

			int i;
			// Each pass replaces every copy of the character found, so the loop runs at most once
			// per distinct invalid character.
			while ( ( i = s.IndexOfAny( s_invalid ) ) != -1 )
			{
				if ( char.IsWhiteSpace( s[ i ] ) )
				{
					s = s.Replace( s[ i ], ' ' );
				}
				else
				{
					s = s.Replace( s[ i ], '_' );
				}
			}

			// Quoting happens after the replacement, so angle brackets and line breaks never reach
			// the quoted form; backslashes are escaped before quotes so the added escapes are not
			// doubled.
			if ( s.IndexOfAny( s_sep ) != -1 )
			{
				return '"' + s.Replace( "\\", "\\\\" ).Replace( "\"", "\\\"" ) + '"';
			}

			return s;
		}

		private static readonly char[] s_sep = new char[] { '\"', '\\', '(', ')', '[', ']', ',', ';', ' ' };
		private static readonly char[] s_invalid = new char[] { '<', '>', '\0', '\n', '\r', '\t' };

		public string Domain
		{
			get
			{
				if ( Address == null )
				{
					return null;
				}

				// The split stops at the first '@', so for "a@b@c" the domain is "b@c".
				string[] s = Address.Split( new char[] { '@' }, 2 );

				if ( s.Length < 2 )
				{
					return null;
				}

				return s[ 1 ];
			}
		}
	}
}
