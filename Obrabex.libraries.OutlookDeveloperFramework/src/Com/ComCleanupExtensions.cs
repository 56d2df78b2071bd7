/*
 * Helpers for COM objects: one wraps an object so it is released at the end of a using block, the
 * other filters a COM collection down to one type.
 */
using System.Collections;
using System.Collections.Generic;

namespace Obrabex.libraries.OutlookDeveloperFramework.Com
{
    public static class ComCleanupExtensions
    {
        public static ComObjectWrapper<T> WithComCleanup<T>(this T resource)
        {
            return new ComObjectWrapper<T>(resource);
        }

        /// <summary>Enumerates a COM collection as T; items of another type are skipped.</summary>
        public static IEnumerable<T> ComLinq<T>(this IEnumerable collection)
        {
            // A null collection yields nothing instead of throwing.
            if (collection == null)
                yield break;
            foreach (var item in collection)
                if (item is T typed)
                    yield return typed;
        }
    }
}
