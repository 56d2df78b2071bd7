namespace Obrabex.Sdx.Server.Utilities.Storage.Balancer
{
	/// <summary>
	/// What the balancer should do with an exception raised during balancing.
	/// </summary>
	public enum BalancerExceptionAction
	{
		/// <summary>
		/// Rethrow the exception.
		/// </summary>
		Throw,

		/// <summary>
		/// Retry the operation.
		/// </summary>
		Retry,

		/// <summary>
		/// Carry on without retrying.
		/// </summary>
		Continue
	}
}
