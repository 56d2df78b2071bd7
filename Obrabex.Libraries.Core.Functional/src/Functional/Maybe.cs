/*
 * Models an optional value: construction folds null into None, and each accessor branches on
 * HasValue, calling the some or none delegate, so an absent value is reached only through Value,
 * which throws.
 */
using System;

namespace Obrabex.Libraries.Core.Functional
{
    /// <summary>
    /// A value that may be absent. A null value (Some(null) or a converted null) is None.
    /// </summary>
    public class Maybe<T>
    {
        private readonly T _value;

        private Maybe(T value, bool hasValue)
        {
            _value = value;
            HasValue = hasValue && value != null;
        }

        public bool HasValue { get; }

        public T Value => HasValue ? _value : throw new InvalidOperationException("Maybe has no value.");

        public static Maybe<T> None() => new Maybe<T>(default, false);

        public static Maybe<T> Some(T value) => new Maybe<T>(value, true);

        /// <summary>
        /// This conversion lets a bare T be returned where a Maybe&lt;T&gt; is expected, as
        /// FaultExtensions.Reduce does with list[0].
        /// </summary>
        public static implicit operator Maybe<T>(T value) => Some(value);

        public Maybe<TOut> Bind<TOut>(Func<T, Maybe<TOut>> bind) =>
            HasValue ? bind(_value) : Maybe<TOut>.None();

        public TResult Map<TResult>(Func<T, TResult> some, Func<TResult> none) =>
            HasValue ? some(_value) : none();

        public T ValueOrDefault(Func<T> defaultValue) => HasValue ? _value : defaultValue();

        /// <summary>
        /// Alternatives run only when this is None; the T overload goes through the implicit
        /// conversion, so a null alternative still yields None.
        /// </summary>
        public Maybe<T> Coalesce(Func<Maybe<T>> alternative) => HasValue ? this : alternative();

        public Maybe<T> Coalesce(Func<T> alternative) => HasValue ? this : alternative();

        public void Match(Action<T> onSuccess, Action onCancelled)
        {
            if (HasValue)
                onSuccess(_value);
            else
                onCancelled();
        }

        public void MatchSome(Action<T> some)
        {
            if (HasValue)
                some(_value);
        }
    }
}
