/*
 * Ties one Outlook inspector window to the add-in and tears its state down when the window closes.
 * The factory supplies the inspector, settings, a freshly created email and an Autofac lifetime
 * scope that this handler owns, and the constructor then starts the new-inspector setup. When the
 * SdxInspectorWrapper reports Closed, the handler unregisters drag-and-drop and releases the mail
 * item's analytics session, preview and COM reference. It then disposes the wrapper and the scope
 * and calls OnClosing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Autofac;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Obrabex.ControlLibraries.Authentication.Services;
using Obrabex.libraries.OutlookDeveloperFramework.Extensions;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Exceptions;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.Hooks;
using Obrabex.Sdx.Office.Outlook.Internal.Mapi;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EventHandlers;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events.Responses;
using Obrabex.Sdx.Office.Outlook.Properties;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using IEmailJourney = Obrabex.Sdx.Office.Outlook.Analytic.Journey.IEmailJourney;
using IMailProperties = Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders.IMailProperties;
using IEmailStore = Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement.IEmailStore;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook
{
	internal partial class InspectorHandler : IOutlookHandler
	{
		private readonly IWrapperEvents _emailEvents;
		private readonly Libraries.SessionManagement.IEsiSession _session;
		private readonly IEmailSendSettings _emailSendSettings;
		private readonly ILftSettings _lftSettings;
		private readonly IGatewaySettings _gatewaySettings;
		private readonly IEmailJourney _emailJourney;
		private readonly Microsoft.Office.Interop.Outlook.Inspector _inspector;
		private readonly OperationalModes.EmailManagement.Email _email;
		private readonly ISsoFactory _ssoFactory;
		private readonly ILifetimeScope _lifetimeScope;
		private SdxInspectorWrapper InspectorWrapper { get; set; }
		/// <summary>
		/// No-op default so the close path works even if no owner callback was set.
		/// </summary>
		public Action<IOutlookHandler> OnClosing { get; set; } = handler => { };

		public InspectorHandler(Microsoft.Office.Interop.Outlook.Inspector inspector, IWrapperEvents emailEvents, Libraries.SessionManagement.IEsiSession session, IEmailSendSettings emailSendSettings, ILftSettings lftSettings, IGatewaySettings gatewaySettings, IEmailJourney emailJourney, OperationalModes.EmailManagement.Email email, ISsoFactory ssoFactory, ILifetimeScope lifetimeScope)
		{
			_inspector = inspector;
			_emailEvents = emailEvents;
			_session = session;
			_emailSendSettings = emailSendSettings;
			_lftSettings = lftSettings;
			_gatewaySettings = gatewaySettings;
			_emailJourney = emailJourney;
			_email = email;
			_ssoFactory = ssoFactory;
			_lifetimeScope = lifetimeScope;
			OnNewInspector();
		}

		private void InspectorWrapperClosed(SdxInspectorWrapper wrapper)
		{
			// A null wrapper or an item that is not an inspector skips the whole teardown,
			// including scope disposal and OnClosing.
			var inspector = wrapper?.Item as Microsoft.Office.Interop.Outlook.Inspector;

			if (inspector is not null)
			{
				DragAndDropHook.UnRegisterInspector(inspector);

				if (inspector.CurrentItem is Microsoft.Office.Interop.Outlook.MailItem mailItem)
				{
					// The finally block makes the preview clearing, email close and COM release
					// run even when disposing the analytics session throws.
					try
					{
						Analytic.Context.AnalyticsContext.DisposeSession(mailItem);
					}
					finally
					{
						var emailWrapper = _emailEvents.GetWrapperForItem(mailItem).As<ISdxItemWrapper>();
						if (emailWrapper != null)
						{
							emailWrapper.As<IPreview>()?.PreviewViewModel?.Clear();
							_emailEvents.Close(_email);
							emailWrapper = null;
						}

						// Releases this runtime-callable wrapper's reference to the mail item
						// obtained from CurrentItem.
						Marshal.ReleaseComObject(mailItem);
					}
				}

				DisposeInspectorWrapper(wrapper);
				InspectorWrapper = null;
				wrapper = null;

				// The factory created this scope for this handler alone, so disposing it here
				// frees every service resolved for this window.
				_lifetimeScope.Dispose();
				OnClosing(this);
			}
		}

		private void DisposeInspectorWrapper(SdxInspectorWrapper inspectorWrapper)
		{
			// Unsubscribing before Dispose keeps disposal from raising Closed back into
			// InspectorWrapperClosed.
			inspectorWrapper.Closed -= InspectorWrapperClosed;

			inspectorWrapper.Dispose();
		}

		public void Dispose()
		{
			// Unlike the Closed path, this closes the email and the wrapper but does not dispose
			// the lifetime scope or call OnClosing.
			_emailEvents.Close(_email);
			DisposeInspectorWrapper(InspectorWrapper);
			InspectorWrapper = null;
		}
	}
}
