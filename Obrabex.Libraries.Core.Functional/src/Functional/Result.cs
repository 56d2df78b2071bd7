/*
 * Wraps OneOf so the first slot holds the success value and the second the fault; Bind runs the
 * next step only on success and otherwise carries the same fault into a result of the new type.
 */
using System;

namespace Obrabex.Libraries.Core.Functional
{
    /// <summary>
    /// Either a value (success) or a Fault (failure). A null value is still a success.
    /// </summary>
    public class Result<T> : OneOf<T, Fault>
    {
        /// <summary>
        /// Private, so successes are built through Success or the implicit conversion, while the
        /// Fault constructor stays public.
        /// </summary>
        private Result(T value)
            : base(value)
        {
        }

        public Result(Fault fault)
            : base(fault)
        {
        }

        public bool IsSuccess => IsFirst;

        public bool IsFailure => !IsFirst;

        public T Value => IsFirst ? First : throw new InvalidOperationException("A failed result has no value.");

        /// <summary>
        /// Unlike Value, reading Fault on a success does not throw but gives null.
        /// </summary>
        public Fault Fault => IsFirst ? null : Second;

        public static Result<T> Success(T value) => new Result<T>(value);

        public static Result<T> Failure(Fault fault) => new Result<T>(fault);

        public static implicit operator Result<T>(T value) => new Result<T>(value);

        public static implicit operator Result<T>(Fault fault) => new Result<T>(fault);

        public Result<TOut> Bind<TOut>(Func<T, Result<TOut>> bind) =>
            IsFirst ? bind(First) : new Result<TOut>(Second);

        public Result<T> Bind(Func<T, Result<T>> bind) => Bind<T>(bind);

        public Result<TOut> BiBind<TOut>(Func<T, Result<TOut>> success, Func<Fault, Result<TOut>> failure) =>
            IsFirst ? success(First) : failure(Second);
    }
}
