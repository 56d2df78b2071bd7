/*
 * Chooses when work is wrapped in a transaction and which isolation level is requested.
 */
using System;
using System.Transactions;

namespace Obrabex.Sdx.Server.Utilities
{
	public enum TransactionWrapMode
	{
		Never,
		IfNoAmbient,
		Always,
	}

	[Flags]
	public enum TransactionIsolation
	{
		Default = 0,
		Low = 1,
		Normal = 2,
		High = 3,
	}
}
