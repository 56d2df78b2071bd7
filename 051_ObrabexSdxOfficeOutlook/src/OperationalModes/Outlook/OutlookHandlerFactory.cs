/*
 * Builds the handler for an Outlook window object. Each handler gets its own child Autofac
 * lifetime scope and the close callback that its owner supplied.
 */
using System;
using Autofac;
using Obrabex.libraries.OutlookDeveloperFramework.Extensions;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Microsoft.Office.Interop.Outlook;
using IEmailStore = Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement.IEmailStore;
using IMailProperties = Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders.IMailProperties;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook
{
	internal class OutlookHandlerFactory : IOutlookHandlerFactory
	{
		private readonly ILifetimeScope _lifetimeScope;

		public OutlookHandlerFactory(ILifetimeScope lifetimeScope)
		{
			_lifetimeScope = lifetimeScope;
		}


		public IOutlookHandler Create(object outlookObject, Action<IOutlookHandler> closeAction)
		{
			// The new scope is handed to the handler, which disposes it when its window closes,
			// and every dependency below is resolved from it so it shares that lifetime.
			ILifetimeScope outlookHandlerFactoryScope = _lifetimeScope.BeginLifetimeScope();

			if (outlookObject is Explorer explorer)
			{
				// OnClosing is set by the object initializer only after the constructor returns,
				// so events raised during construction still see the default no-op.
				return new ExplorerHandler(
					explorer, 
					outlookHandlerFactoryScope.Resolve<Libraries.SessionManagement.IEsiSession>(),
					outlookHandlerFactoryScope.Resolve<IMailProperties>(), 
					outlookHandlerFactoryScope
				)
				{
					OnClosing = closeAction
				};
			}
			if (outlookObject is Inspector inspector)
			{
				return new InspectorHandler(
					inspector, 
					outlookHandlerFactoryScope.Resolve<IWrapperEvents>(),
					outlookHandlerFactoryScope.Resolve<Libraries.SessionManagement.IEsiSession>(), 
					outlookHandlerFactoryScope.Resolve<IEmailSendSettings>(),
					outlookHandlerFactoryScope.Resolve<ILftSettings>(),
					outlookHandlerFactoryScope.Resolve<IGatewaySettings>(),
					outlookHandlerFactoryScope.Resolve<IEmailJourney>(),
					outlookHandlerFactoryScope.Resolve<IEmailStore>().CreateNewEmail(),
					outlookHandlerFactoryScope.Resolve<Obrabex.ControlLibraries.Authentication.Services.ISsoFactory>(),
					outlookHandlerFactoryScope
				)
				{
					OnClosing = closeAction
				};
			}
			// An unsupported object gets no handler, so the scope is disposed here before
			// throwing.
			outlookHandlerFactoryScope.Dispose();
			throw new System.Exception("Invalid com object");
		}
	}
}
