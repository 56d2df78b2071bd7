namespace Obrabex.Sdx.Server.Utilities.Storage.Balancer
{
	/// <summary>
	/// Where an exception was raised during balancing.
	/// </summary>
	public enum BalancerExceptionReason
	{
		/// <summary>
		/// While registering the node.
		/// </summary>
		NodeRegistration,

		/// <summary>
		/// While the node is running.
		/// </summary>
		Runtime
	}
}
