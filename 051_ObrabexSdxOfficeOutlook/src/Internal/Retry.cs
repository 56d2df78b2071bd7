using System;
using System.Collections.Generic;
using System.Threading;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    ///     Provides retry logic
    /// </summary>
    internal static class Retry
    {
        /// <summary>
        ///     Performs a repeatable Action
        /// </summary>
        /// <param name="action">
        ///     The Action to perform
        /// </param>
        /// <param name="retryInterval">
        ///     The amount of time to wait before performing the Action again
        /// </param>
        /// <param name="retryCount">
        ///     The amount of retries to perform
        /// </param>
        public static void Do(Action action, TimeSpan retryInterval, int retryCount = 3)
        {
            // The Action is wrapped as a Func returning null so both overloads share one retry
            // loop.
            Do<object>(() =>
            {
                action();
                return null;
            }, retryInterval, retryCount);
        }

        /// <summary>
        ///     Performs a repeatable Func
        /// </summary>
        /// <typeparam name="T">The return type the function returns</typeparam>
        /// <param name="action">
        ///     The Action to perform
        /// </param>
        /// <param name="retryInterval">
        ///     The amount of time to wait before performing the Action again
        /// </param>
        /// <param name="retryCount">
        ///     The amount of retries to perform
        /// </param>
        public static T Do<T>(Func<T> action, TimeSpan retryInterval, int retryCount = 3)
        {
            var exceptions = new List<Exception>();

            // retryCount is the total number of attempts, not extra retries; zero or less runs the
            // action never and throws an empty AggregateException.
            for (var i = 0; i < retryCount; i++)
            {
                try
                {
                    // No wait before the first attempt; with 3 attempts and 10 seconds the worst
                    // case sleeps 20 seconds on the calling thread.
                    if (i > 0)
                    {
                        Thread.Sleep(retryInterval);
                    }

                    return action();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            // Every failure is kept in order, so the caller sees each attempt's exception, not
            // just the last.
            throw new AggregateException(exceptions);
        }
    }
}
