/*
 * Creates a session from the supplied configuration and authenticates it as the current Windows
 * user, returning the session rather than the host.
 */
using Obrabex.Applications.SdxViewer.Common;
using Obrabex.Applications.SdxViewer.Mediator;
using Obrabex.Libraries.SessionManagement;
using GalaSoft.MvvmLight.Messaging;
using System.DirectoryServices.AccountManagement;

namespace Obrabex.Applications.SdxViewer.Services
{
	public class ApplicationHost
	{
		public IEsiSession Session { get; private set; }

		private ApplicationHost(IEsiSessionConfiguration sessionConfiguration)
		{
			Session = EsiSession.Configure(sessionConfiguration);
		}

		internal static IEsiSession Start(IMessenger messenger, IEsiSessionConfiguration sessionConfiguration, IEnviromentConfiguration enviromentConfiguration)
		{
			var app = new ApplicationHost(sessionConfiguration);

			var user = string.Empty;

		    // Any exception from the user lookup is swallowed, so authentication is still
		    // attempted with user left as string.Empty.
		    try
		    {
		        user = UserPrincipal.Current.UserPrincipalName;
		    }
		    catch
		    {
		        // ignored
		    }

		    app.Session.Perform().Authentication(user);
			
			return app.Session;
		}
	}
}
