/*
 * Picks the numeric type from the text using LINQ Contains over its characters: any '.' gives a
 * PdxFloat, so "3.5" becomes a float and "42" an integer.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    using System.Linq;

    internal abstract class PdxNumber : PdxObject
    {
        public static PdxNumber Parse(string value)
        {
            if (value.Contains('.'))
            {
                return new PdxFloat(value);
            }
            else
            {
                return new PdxInteger(value);
            }
        }
    }
}
