/*
 * Carries a background operation's result to Complete handlers: the action's exception, null on
 * success, and the caller's state.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.Legacy
{
	internal sealed class BackgroundOperationCompleteEventArgs : EventArgs
	{
		public BackgroundOperationCompleteEventArgs(Exception error, object state)
		{
			Error = error;
			State = state;
		}

		public Exception Error { get; private set; }
		public object State { get; private set; }
	}
}
