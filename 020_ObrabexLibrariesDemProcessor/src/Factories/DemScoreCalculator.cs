/*
 * Wraps another IScoreCalculator and passes GetScore straight through with the same file, options
 * and token.
 */
using System.Threading;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;

namespace Obrabex.Libraries.DemProcessor.Factories
{
	internal sealed class DemScoreCalculator : IScoreCalculator
	{
		private readonly IScoreCalculator _scoreCalculator;

		/// <summary>
		/// A null input gives null instead of a wrapper. Callers must therefore check the result
		/// before use.
		/// </summary>
		public static IScoreCalculator Create(IScoreCalculator scoreCalculator)
		{
			return scoreCalculator != null ? new DemScoreCalculator(scoreCalculator) : null;
		}

		private DemScoreCalculator(IScoreCalculator scoreCalculator)
		{
			_scoreCalculator = scoreCalculator;
		}

		public ScoreResult GetScore(IFileNode file, ScoreCalculationOptions options = ScoreCalculationOptions.NoOverride, CancellationToken cancel = default(CancellationToken))
		{
			return _scoreCalculator.GetScore(file, options, cancel);
		}
	}
}
