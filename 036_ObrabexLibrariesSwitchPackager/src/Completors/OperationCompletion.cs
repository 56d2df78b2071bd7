using Obrabex.Libraries.SwitchPackager.Completors.States;
using System.Diagnostics;

namespace Obrabex.Libraries.SwitchPackager.Completors
{
    public class OperationCompletion
    {
        private static Stopwatch _stopwatch;
        private static OperationCompletionState _reason;

        private OperationCompletion()
        {
            
        }

        /// <summary>
        /// Starts timing and presumes success until OperationComplete records another state.
        /// </summary>
        public static OperationCompletion Start(string operationName)
        {
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
            _reason = new OperationCompletionStateSuccess(operationName);
            return new OperationCompletion();
        }

        public void OperationComplete(OperationCompletionState reason) => _reason = reason;

        /// <summary>
        /// Stops the timer and pairs the elapsed milliseconds with the last recorded state.
        /// </summary>
        public OperationProcessResult Done()
        {
            _stopwatch.Stop();
            return new OperationProcessResult(_stopwatch.ElapsedMilliseconds, _reason);
        }
    }
}
