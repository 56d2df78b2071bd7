/*
 * Runs an action either on the calling thread or on a new STA thread, then raises Complete with
 * the action's exception, or null on success, and the caller's state. In Run, the worker signals a
 * wait event and closes the progress dialog when it finishes. Meanwhile the caller waits up to the
 * optional interval; if no interval is given or the interval elapses first, the caller blocks in
 * ShowDialog until the worker closes the dialog. Exceptions from the action are captured and
 * handed to Complete handlers, never rethrown.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Obrabex.Sdx.Office.Outlook.Legacy
{
	internal sealed class BackgroundOperation : IDisposable
	{
		private readonly TimeSpan? _interval;
		private readonly IWin32Window _parent;
		/// <summary>
		/// Signalled only after every Complete handler has returned; it is disposed with the
		/// operation.
		/// </summary>
		private readonly ManualResetEvent _completeCalledEvent = new ManualResetEvent(false);

		public event EventHandler<BackgroundOperationCompleteEventArgs> Complete;
		public ProgressDialogWrapper<ProgressForm> Progress { get; }

		public BackgroundOperation(TimeSpan? interval, IWin32Window parent, string state)
		{
			_interval = interval;
			_parent = parent;
			Progress = new ProgressDialogWrapper<ProgressForm>();
			Progress.Invoke(x => x.State = state);
		}

		/// <summary>
		/// Runs on the caller's thread with no dialog, but captures exceptions the same way so that
		/// Complete handlers see them.
		/// </summary>
		public void RunSynchronise(Action<object> action, object state)
		{
			Exception error = null;
			try
			{
				action.Invoke(state);
			}
			catch (Exception e)
			{
				error = e;
			}
			onComplete(new BackgroundOperationCompleteEventArgs(error, state));
		}

		public void Run(Action action)
		{
			Run(x => action.Invoke(), null);
		}

		public void Run(Action<object> action, object state)
		{
			var waitEvent = new ManualResetEvent(false);
			var thread = new Thread(x =>
			{
				var context = x as ThreadContext;
				try
				{
					// Send it the state passed the user
					action.Invoke(context.State);
				}
				catch (Exception e)
				{
					context.Error = e;
				}
				finally
				{
					waitEvent.Set();
					Progress.Close();
				}
			});
			// A single-threaded apartment suits COM and Windows Forms components that the action
			// may use.
			thread.SetApartmentState(ApartmentState.STA);
			var context = new ThreadContext { State = state };
			thread.Start(context);

			// With a 2-second interval and 500 ms of work, WaitOne succeeds and no dialog appears;
			// with 5 s of work, the dialog opens after 2 s.
			if (!_interval.HasValue || !waitEvent.WaitOne(_interval.Value))
			{
				Progress.ShowDialog(_parent);
			}

			onComplete(new BackgroundOperationCompleteEventArgs(context.Error, context.State));
		}

		private void onComplete(BackgroundOperationCompleteEventArgs args)
		{
			Complete?.Invoke(this, args);
			_completeCalledEvent.Set();
		}

		private class ThreadContext
		{
			public object State;
			public Exception Error;
		}

		public void Dispose()
		{
			_completeCalledEvent?.Dispose();
			Progress?.Dispose();
		}
	}
}
