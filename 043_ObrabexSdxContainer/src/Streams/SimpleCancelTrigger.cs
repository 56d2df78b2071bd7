/*
 * Cancellation flag backed by a ManualResetEvent: Cancel sets it and it stays set, and
 * ThrowIfCancelled polls it without waiting.
 */
using System;
using System.Threading;

namespace Obrabex.Sdx.Container.Streams
{
	class SimpleCancelTrigger : ICancelTrigger
	{
		readonly ManualResetEvent _cancel;

		public ManualResetEvent Event
		{
			get { return _cancel; }
		}

		public SimpleCancelTrigger(ManualResetEvent cancel)
		{
			_cancel = cancel;
		}

		public virtual void ThrowIfCancelled()
		{
			if (_cancel.WaitOne(0, false))
				throw new OperationCanceledException();
		}

		public void Cancel()
		{
			_cancel.Set();
		}
	}
}
