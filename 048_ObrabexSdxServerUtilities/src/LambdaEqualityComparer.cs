using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>An equality comparer built from an equality and a hash function.</summary>
    public sealed class LambdaEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;
        private readonly Func<T, int> _hash;

        /// <summary>
        /// The two functions must agree: values that equals calls equal need the same hash, or sets
        /// and dictionaries miss them.
        /// </summary>
        public LambdaEqualityComparer(Func<T, T, bool> equals, Func<T, int> hash)
        {
            _equals = equals;
            _hash = hash;
        }

        public bool Equals(T x, T y) => _equals(x, y);

        public int GetHashCode(T obj) => _hash(obj);
    }
}
