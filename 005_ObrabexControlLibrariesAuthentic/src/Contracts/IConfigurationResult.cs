namespace Obrabex.ControlLibraries.Authentication.Contracts
{
	/// <summary>
	/// Contract for response from global catalog sso configuration retrieval
	/// </summary>
	public interface IConfigurationResult
	{
		/// <summary>
		/// Looks up the single sign-on configuration that applies to the given username.
		/// </summary>
		IAutoConfigurationResult Configuration(string username);
	}
}
