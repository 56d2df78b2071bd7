namespace Obrabex.Sdx.Server.Utilities.Storage.Balancer
{
	/// <summary>
	/// Balancer delay reason.
	/// </summary>
	public enum BalancerDelayReason
	{
		/// <summary>
		/// Registration exception and we're waiting before retry.
		/// </summary>
		NodeRegistrationException,

		/// <summary>
		/// If something went wrong in the node, we delay before looking at new unassigned items
		/// to prevent a blackhole scenario.
		/// </summary>
		NodeException,

		/// <summary>
		/// After a round, there's always a delay. Typically this is just a Task.Delay, but used to mock for tests.
		/// </summary>
		RoundCompleted,
		
		/// <summary>
		/// Once job worker no longer knowns the lease is valid, the job shuts down. Review the place this
		/// exception is handled. Or when the environment instructs it to get rid of the job quickly. This
		/// is typically an SDX impact. Shutdown now!
		/// </summary>
		JobShutdown,

		/// <summary>
		/// Node is no longer valid; it may be expired or the table has disappeared or the node is otherwise invalidated.
		/// </summary>
		NodeShutdown,

		/// <summary>
		/// Job lease extension failed.
		/// </summary>
		JobRenewException
	}
}
