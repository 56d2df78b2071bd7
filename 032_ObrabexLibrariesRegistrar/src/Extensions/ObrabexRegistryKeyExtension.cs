/*
 * Filters registry entries to those whose value contains the search text, ignoring case. Matches
 * are copied into a new list as fresh key objects. An empty search string matches every entry,
 * because IndexOf returns 0 for it.
 */
using System.Collections.Generic;

namespace Obrabex.Libraries.Registrar.Extensions
{
    public static class ObrabexRegistryKeyExtension
    {
        public static IEnumerable<ObrabexRegistryKey> SearchValue( this IEnumerable<ObrabexRegistryKey> keys, string value )
        {
            var items = new List<ObrabexRegistryKey>();

            foreach ( var key in keys )
            {
                if ( key.Value.IndexOf( value, System.StringComparison.OrdinalIgnoreCase ) >= 0 )
                {
                    items.Add( new ObrabexRegistryKey( key.KeyName, key.Value, key.Location ) );
                }
            }

            return items;
        }
    }
}
