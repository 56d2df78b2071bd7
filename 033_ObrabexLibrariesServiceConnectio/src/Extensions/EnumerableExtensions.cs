using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Libraries.ServiceConnections.Extensions
{
    internal static class EnumerableExtensions
    {
        /// <summary>Runs the action on each item at once and returns the items, enumerated only once.</summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            var items = source.ToList();
            items.ForEach(action);
            return items;
        }
    }
}
