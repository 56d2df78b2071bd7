namespace Obrabex.ControlLibraries.Authentication.Contracts
{
	using Sdx.ClientServer.CommonData;

	/// <summary>
	/// Contract for response from global catalog sso configuration retrieval
	/// </summary>
	public interface IAutoConfigurationResult
	{
		ClientSsoConfiguration ClientSsoConfiguration { get; }
		string ErrorMessage { get; }
		/// <summary>
		/// Reports whether the lookup succeeded on its first attempt; ErrorMessage carries the
		/// failure text.
		/// </summary>
		bool CorrectFirstAttempt { get; }
	}
}
