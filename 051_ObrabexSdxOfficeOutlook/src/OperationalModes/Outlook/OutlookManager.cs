using System;
using System.Linq;
using System.Collections.Generic;
using Autofac;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook
{
	internal class OutlookManager : IOutlookManager
	{
		private readonly IOutlookHandlerFactory _handlerFactory;
		private readonly List<IOutlookHandler> _outlookHandlers = new List<IOutlookHandler>();

		public OutlookManager(IOutlookHandlerFactory handlerFactory)
		{
			_handlerFactory = handlerFactory;
		}

		public void NewEmail(object outlookDisplay)
		{
			lock (_outlookHandlers)
			{
				// The handler is created inside the lock, so handler construction and its event
				// registration run while other callers wait.
				_outlookHandlers.Add(_handlerFactory.Create(outlookDisplay, CloseAction));
			}
		}

		/// <summary>
		/// Called by a handler once its teardown is complete; removal under the lock keeps the list
		/// consistent with NewEmail and lookups.
		/// </summary>
		private void CloseAction(IOutlookHandler handler)
		{
			lock (_outlookHandlers)
			{
				_outlookHandlers.Remove(handler);
			}

			//Added to ensure that orphaned mail items are removed after closing an Inspector Window.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Return the SdxExplorerWrapper that matches the target explorer.
		/// Does not create a new one.
		/// </summary>
		public SdxExplorerWrapper GetExplorerWrapper(object explorer)
		{
			lock (_outlookHandlers)
			{
				// Matches by type name, so only the class named exactly ExplorerHandler is found;
				// Equals compares the stored explorer with the one passed in.
				var explorerHandler = _outlookHandlers.Where(x=> x.GetType().Name=="ExplorerHandler").FirstOrDefault(i => ((ExplorerHandler)i).ExplorerWrapper.Item.Equals(explorer));
				return ((ExplorerHandler)explorerHandler)?.ExplorerWrapper;
			}
		}
	}
}
