/*
 * Enumerable that hides GetEnumerator so it returns the concrete EnumeratorIList<T> type.
 */
using System.Collections;
using System.Collections.Generic;

namespace Obrabex.Common.Diagnostics.Demystifier
{
    interface IEnumerableIList<T> : IEnumerable<T>, IEnumerable
    {
        new EnumeratorIList<T> GetEnumerator();
    }
}
