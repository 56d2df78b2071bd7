/*
 * Times one named operation and records how it ended. Start builds an instance with a running
 * stopwatch and a success state, and stores it in the per-thread _current slot. OperationComplete,
 * or CompleteCurrent via a state's own OperationComplete, replaces that state. Done stops the
 * clock and pairs the elapsed milliseconds with the last state recorded. _current is not cleared
 * by Done, so it stays set until the next Start on that thread.
 */
using Obrabex.Libraries.SwitchPackager.Completors.States;
using System.Diagnostics;

namespace Obrabex.Libraries.SwitchPackager.Completors
{
    public class OperationCompletion
    {
        private Stopwatch _stopwatch;
        private OperationCompletionState _reason;
        // The completion running on this thread, which OperationCompletionState.OperationComplete() records on.
        [System.ThreadStatic] private static OperationCompletion _current;

        /// <summary>
        /// Private, so every instance comes from Start with its stopwatch and default state already
        /// in place.
        /// </summary>
        private OperationCompletion()
        {
            
        }

        public static OperationCompletion Start(string operationName)
        {
            var completion = new OperationCompletion { _stopwatch = new Stopwatch(), _reason = new OperationCompletionStateSuccess(operationName) };
            completion._stopwatch.Start();
            return _current = completion;
        }

        public void OperationComplete(OperationCompletionState reason) => _reason = reason;

        /// <summary>
        /// The null-conditional makes this a no-op on a thread where Start has never been called.
        /// </summary>
        internal static void CompleteCurrent(OperationCompletionState reason) => _current?.OperationComplete(reason);

        public OperationProcessResult Done()
        {
            _stopwatch.Stop();
            return new OperationProcessResult(_stopwatch.ElapsedMilliseconds, _reason);
        }
    }
}
