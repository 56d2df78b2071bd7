/*
 * Connects one Outlook explorer window to the add-in. It builds an SdxExplorerWrapper around the
 * explorer and subscribes to its inline-response, selection and closed events. Each event becomes
 * an event-data object passed to a handler resolved from this handler's own Autofac lifetime
 * scope, and reply, reply-all and forward callbacks return that handler's Cancel flag through
 * their ref parameter. When the wrapper reports it has closed, the handler unhooks and disposes
 * the wrapper, re-reads the selection, disposes the scope and then calls OnClosing so its owner
 * can drop it.
 */
using System;
using System.Runtime.InteropServices;
using Autofac;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EventHandlers;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events.Responses;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using IMailProperties = Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders.IMailProperties;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook
{
	internal partial class ExplorerHandler : IOutlookHandler
	{
		private readonly Microsoft.Office.Interop.Outlook.Explorer _explorer;
		private readonly Libraries.SessionManagement.IEsiSession _session;
		private readonly ILifetimeScope _lifetimeScope;
		private readonly IMailProperties _mailProperties;
		public SdxExplorerWrapper ExplorerWrapper { get; private set; }
		/// <summary>
		/// Defaults to a no-op so the close path can call it without a null check; the factory
		/// replaces it after construction.
		/// </summary>
		public Action<IOutlookHandler> OnClosing { get; set; } = handler => { };
		
		/// <summary>
		/// Mail item passed as the original item in the reply, reply-all, forward and
		/// inline-response event data.
		/// </summary>
		private Microsoft.Office.Interop.Outlook.MailItem _previousItem;

		public ExplorerHandler(
			Microsoft.Office.Interop.Outlook.Explorer explorer,
			Libraries.SessionManagement.IEsiSession session,
			IMailProperties mailProperties,
			ILifetimeScope lifetimeScope
		)
		{
			_explorer = explorer;
			_session = session;
			_mailProperties = mailProperties;
			_lifetimeScope = lifetimeScope;
			Register();
		}

		private void Register()
		{
			var wrapper = new SdxExplorerWrapper(_explorer, _session, _mailProperties);
			// Each subscription here has a matching unsubscription in DisposeExplorerWrapper, so
			// adding an event means adding both.
			wrapper.InlineResponse += OnExplorerInlineResponse;
			wrapper.InlineResponseClose += OnExplorerInlineResponseClose;
			wrapper.OnSelectionChanged += OnExplorerSelectionChanged;
			wrapper.Closed += OnExplorerWrapperClosed;
			ExplorerWrapper = wrapper;
		}

		private void RefreshExplorerSelection()
		{
			using var wrapper = (ExplorerWrapper.Item as Microsoft.Office.Interop.Outlook.Explorer).WithComCleanup();
			
			if (wrapper.Resource is null)
				return;

			try
			{
				using var mailWrapper = wrapper.Resource.Selection.WithComCleanup();
				
				// Outlook collections are 1-based, so index 1 is the first selected item; an empty
				// selection raises no selection change.
				if (wrapper.Resource is not null && mailWrapper.Resource.Count > 0)
					OnExplorerSelectionChanged(mailWrapper.Resource[1]);
			}
			catch (COMException)
			{
				// Currently an open item in Outlook, nothing should be done.
			}
		}

		private void OnExplorerReplyAll(object response, ref bool cancel)
		{
			var eventData = new ExplorerReplyAllEventData(_previousItem, response);
			ExplorerReplyAllEventResponse eventResponse = _lifetimeScope.Resolve<IExplorerEventHandler<ExplorerReplyAllEventData, ExplorerReplyAllEventResponse>>().HandleEvent(eventData);
			// A true Cancel from the resolved handler is written back so Outlook stops its own
			// reply-all action.
			cancel = eventResponse.Cancel;
		}

		private void OnExplorerReply(object response, ref bool cancel)
		{
			var eventData = new ExplorerReplyEventData(_previousItem, response);
			ExplorerReplyEventResponse eventResponse = _lifetimeScope.Resolve<IExplorerEventHandler<ExplorerReplyEventData, ExplorerReplyEventResponse>>().HandleEvent(eventData);
			cancel = eventResponse.Cancel;
		}

		private void OnExplorerForward(object response, ref bool cancel)
		{
			var eventData = new ExplorerForwardEventData(_previousItem, response);
			ExplorerForwardEventResponse eventResponse = _lifetimeScope.Resolve<IExplorerEventHandler<ExplorerForwardEventData, ExplorerForwardEventResponse>>().HandleEvent(eventData);
			cancel = eventResponse.Cancel;
		}

		private void OnExplorerInlineResponseClose(object o)
		{
			var eventData = new ExplorerInlineResponseCloseEventData(o);
			_lifetimeScope.Resolve<IExplorerEventHandler<ExplorerInlineResponseCloseEventData>>().HandleEvent(eventData);
		}

		private void OnExplorerInlineResponse(object item)
		{ 
			var eventData = new ExplorerInlineResponseEventData(item, _previousItem);
			_lifetimeScope.Resolve<IExplorerEventHandler<ExplorerInlineResponseEventData>>().HandleEvent(eventData);
		}
		
		private void OnExplorerWrapperClosed(Guid id)
		{
			if (ExplorerWrapper != null)
			{
				// Unhooking and disposing first keeps the wrapper from raising further events into
				// this handler during shutdown.
				DisposeExplorerWrapper(ExplorerWrapper);
				
				RefreshExplorerSelection();
			}

			// Disposing the scope also disposes what was resolved from it, so no Resolve may run
			// on this handler afterwards; OnClosing comes last so the owner removes a handler that
			// is fully torn down.
			_lifetimeScope.Dispose();
			OnClosing(this);
		}

		private void DisposeExplorerWrapper(SdxExplorerWrapper explorerWrapper)
		{
			try
			{
				explorerWrapper.InlineResponse -= OnExplorerInlineResponse;
				explorerWrapper.InlineResponseClose -= OnExplorerInlineResponseClose;
				explorerWrapper.OnSelectionChanged -= OnExplorerSelectionChanged;
				explorerWrapper.Closed -= OnExplorerWrapperClosed;
				explorerWrapper.Dispose();
			}
			catch (Exception ex)
			{
				// Failures are only traced, so a failed dispose still lets the close path go on to
				// dispose the scope and call OnClosing.
				Globals.SwitchAddin.Trace(AddinEventIds.FailedToDisposeWrapper1, ex.ToString());
			}
		}
	}
}
