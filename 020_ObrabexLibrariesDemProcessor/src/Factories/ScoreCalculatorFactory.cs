/*
 * Builds the real score calculator from the classification policy and the DEM policy. Any failure
 * during that build is traced and replaced by the throwing default calculator.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.DemProcessor.Logging;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Dlp;
using Obrabex.Sdx.DocumentFormat.Hashing;

namespace Obrabex.Libraries.DemProcessor.Factories
{
	internal sealed class ScoreCalculatorFactory : IScoreCalculatorFactory
	{
		private readonly IRequireClassificationPolicy _requireClassificationPolicy;
		private readonly IRequirePolicyInformation _requirePolicyInformation;
		private readonly ITraceSource<EventIds> _tracer;

		public ScoreCalculatorFactory(IRequireClassificationPolicy requireClassificationPolicy, IRequirePolicyInformation requirePolicyInformation, ITraceSource<EventIds> tracer)
		{
			_requireClassificationPolicy = requireClassificationPolicy;
			_requirePolicyInformation = requirePolicyInformation;
			_tracer = tracer;
		}

		public IScoreCalculator Create()
		{
			try
			{
				var classification = _requireClassificationPolicy.ProvideClassificationPolicy();

				//build our dlp extractor
				var extractor = new DocumentFormatExtractor(new MinHasherConfiguration(classification.Classifier?.HashingConfiguration));

				var scoreCalculator = _requirePolicyInformation.DemPolicy.CreateScoreCalculator(extractor);

				// If the policy returns no calculator, Create returns null rather than the default
				// one.
				return DemScoreCalculator.Create(scoreCalculator);
			}
			catch (System.Exception e)
			{
				// Every exception from the build steps is logged with
				// ScoreCalculatorCreationFailed, and the fallback is returned instead of
				// rethrowing.
				_tracer.Trace(EventIds.ScoreCalculatorCreationFailed , e);
				return new DefaultScoreCalculator();
			}
		}
	}
}
