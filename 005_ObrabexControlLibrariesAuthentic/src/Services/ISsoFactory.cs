/*
 * Takes an IEsiServerConfiguration through Init and returns a ClientSsoConfiguration from
 * SsoConfiguration.
 */
namespace Obrabex.ControlLibraries.Authentication.Services
{
	using Libraries.MachineEnvironments;
	using Sdx.ClientServer.CommonData;

	public interface ISsoFactory
	{
		ClientSsoConfiguration SsoConfiguration();
		void Init(IEsiServerConfiguration config);
	}
}
