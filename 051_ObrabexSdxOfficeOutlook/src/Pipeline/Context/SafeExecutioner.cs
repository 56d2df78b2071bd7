/*
 * Runs a delegate and turns any exception it throws, whatever its type, into an
 * OutlookObjectDisposedException with a fixed message; one overload passes a value to an action,
 * the other returns a function's result.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context
{
    public class SafeExecutioner
    {
        public static void Execute<T>(Action<T> action, T value)
        {
            try
            {
                action(value);
            }
            catch (Exception)
            {
                throw new OutlookObjectDisposedException("Outlook object disposed");
            }
        }

        public static T Execute<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception)
            {
                throw new OutlookObjectDisposedException("Outlook object disposed");
            }
        }
    }
}
