/*
 * Turns a user tag into a token without separator characters: the value is trimmed, then tab,
 * space, colon, equals, semicolon and comma each become an underscore. Null gives an empty string.
 * Example: " a b:c " becomes "a_b_c".
 */
using System.Text;

namespace Obrabex.Sdx.PackageProcessor
{
  public static class PackageUtilities
  {
    #region Public Methods

    public static string FilterTag( string value )
    {
      if ( value == null )
        return string.Empty;

      var result = new StringBuilder();

      string name = value.Trim();

      for ( int index = 0; index < name.Length; index++ )
      {
        char character = name[index];
        switch ( character )
        {
          case '\t':
          case ' ':
          case ':':
          case '=':
          case ';':
          case ',':
            result.Append( "_" );
            break;
          default:
            result.Append( character );
            break;
        }
      }

      return result.ToString();
    }

    #endregion
  }
}
