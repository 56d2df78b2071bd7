/*
 * Stores one of two values plus a flag naming which one; only subclasses can construct it, and Map
 * and Match branch on that flag.
 */
using System;

namespace Obrabex.Libraries.Core.Functional
{
    /// <summary>
    /// Holds exactly one of two values; Map and Match run the function for the one held.
    /// </summary>
    public class OneOf<T1, T2>
    {
        private readonly T1 _first;
        private readonly T2 _second;
        private readonly bool _isFirst;

        protected OneOf(T1 first)
        {
            _first = first;
            _isFirst = true;
        }

        /// <summary>
        /// Leaving _isFirst at its default false is what marks this case; Map and Match then call
        /// the second function and never read _first.
        /// </summary>
        protected OneOf(T2 second)
        {
            _second = second;
        }

        protected bool IsFirst => _isFirst;

        protected T1 First => _first;

        protected T2 Second => _second;

        public TResult Map<TResult>(Func<T1, TResult> first, Func<T2, TResult> second) =>
            _isFirst ? first(_first) : second(_second);

        public void Match(Action<T1> first, Action<T2> second)
        {
            if (_isFirst)
                first(_first);
            else
                second(_second);
        }
    }
}
