/*
 * Lifts plain values into Result or Maybe and forwards Bind to Result's own instance method, so
 * calling ToMaybe on null gives None.
 */
using System;

namespace Obrabex.Libraries.Core.Functional
{
    public static class FunctionalExtensions
    {
        public static Result<T> ToResult<T>(this T value) => Result<T>.Success(value);

        public static Maybe<T> ToMaybe<T>(this T value) => Maybe<T>.Some(value);

        public static Result<TOut> Bind<TIn, TOut>(this Result<TIn> result, Func<TIn, Result<TOut>> bind) =>
            result.Bind(bind);
    }
}
