/*
 * Fallback calculator used when the real one cannot be built.
 */
using System.Threading;
using Obrabex.Libraries.DemProcessor.Exceptions;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;

namespace Obrabex.Libraries.DemProcessor.Factories
{
	internal sealed class DefaultScoreCalculator : IScoreCalculator
	{
		public ScoreResult GetScore(IFileNode file, ScoreCalculationOptions options = ScoreCalculationOptions.NoOverride, CancellationToken cancel = default(CancellationToken))
		{
			// Always throws for any input, so callers see a scoring failure instead of a made-up
			// score.
			throw new ScoreCalculatorException("Default score calculator cannot calculate score ");
		}
	}
}
