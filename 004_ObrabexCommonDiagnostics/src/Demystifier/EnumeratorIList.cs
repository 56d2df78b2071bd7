/*
 * Enumerates an IList<T> by index through a struct, so iterating by value allocates nothing; a
 * static extension forwards exception formatting to the Ben.Demystifier library.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Obrabex.Common.Diagnostics.Demystifier
{
    /// <summary>
    /// Allocation-free enumerator over an IList by index.
    /// </summary>
    public struct EnumeratorIList<T> : IEnumerator<T>
    {
        private readonly IList<T> _list;
        private int _index;

        public EnumeratorIList(IList<T> list)
        {
            _index = -1;
            _list = list;
        }

        public T Current => _list[_index];

        object IEnumerator.Current => Current;

        /// <summary>
        /// A null list gives an empty enumeration; _index starts at -1, so the first MoveNext moves
        /// to 0.
        /// </summary>
        public bool MoveNext() => _list != null && ++_index < _list.Count;

        public void Reset() => _index = -1;

        public void Dispose() { }
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// Forwards to Ben.Demystifier's <see cref="System.Diagnostics.ExceptionExtensions.ToStringDemystified"/>.
        /// </summary>
        public static string ToStringDemystified(this Exception exception) => System.Diagnostics.ExceptionExtensions.ToStringDemystified(exception);
    }
}
