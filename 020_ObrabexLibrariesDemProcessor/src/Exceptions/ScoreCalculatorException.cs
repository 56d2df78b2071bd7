using System;

namespace Obrabex.Libraries.DemProcessor.Exceptions
{
	/// <summary>
	/// Thrown when no score can be calculated.
	/// </summary>
	public sealed class ScoreCalculatorException : Exception
	{
		public ScoreCalculatorException(string message) : base(message)
		{
		}
	}
}
