using System.Threading;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes
{
	/// <summary>
	/// The SendResult gets passed between threads when sending a message.
	/// It allows us to track when the send is complete and, if the send been blocked by grading or DLP, 
	/// then what the user selected in the prompts that were raised in the second thread (and needed to be displayed on the primary
	/// thread for authentication reasons.)
	/// </summary>
    internal sealed class SendResult
    {
        /// <summary>
        /// Set by the thread showing the prompts and read by the waiting thread once completion is
        /// signalled.
        /// </summary>
        public bool Cancel { get; set; }

        readonly ManualResetEventSlim _completedEvent = new ManualResetEventSlim(false);

        /// <summary>
        /// Signals waiters exactly once per send; the event is never reset, so a SendResult is not
        /// reused.
        /// </summary>
        public void Completed()
        {
            _completedEvent.Set();
        }

        public void WaitForCompletion()
        {
            // Blocks indefinitely until Completed is called; there is no timeout.
            _completedEvent.Wait();
        }

        public ManualResetEventSlim CompletedEvent => _completedEvent;
    }
}
