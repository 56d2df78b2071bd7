/*
 * Returns the first element matching the predicate as a Maybe, stopping at the first hit; no
 * match, or a matching null element, gives None.
 */
using System;
using System.Collections.Generic;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.Core.Extensions.Functional
{
    public static class EnumerableExtensions
    {
        public static Maybe<T> FirstOrNone<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            foreach (var item in source)
            {
                if (predicate(item))
                    return Maybe<T>.Some(item);
            }

            return Maybe<T>.None();
        }
    }
}
