using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.DocumentFormat.Hashing;
using Obrabex.Sdx.Dlp;
using System.Threading;

namespace Obrabex.Libraries.DemProcessor.Factories
{
    /// <summary>
    /// Wrapper for <see cref="IScoreCalculator"/>
    /// </summary>
    public sealed class ProgressScoreCalculator : IScoreCalculator
    {
        private readonly IScoreCalculator _scoreCalculator;

        /// <summary>
        /// Private so that instances only come from Create, which never wraps a null calculator.
        /// </summary>
        private ProgressScoreCalculator(IScoreCalculator scoreCalculator)
        {
            _scoreCalculator = scoreCalculator;
        }

        /// <summary>
        /// Creates a ProgressScoreCalculator instance
        /// </summary>
        /// <param name="demPolicy">The policy for which a <see cref="IScoreCalculator"/> should be created for</param>
        /// <param name="classificationPolicy">The classification policy supplying the hashing configuration</param>
        /// <returns>The <see cref="IScoreCalculator"/> created for the provided policies</returns>
        public static ProgressScoreCalculator Create(DEMPolicy demPolicy, ClassificationPolicy classificationPolicy)
        {
            // Only the hashing settings come from the classification policy. A null Classifier
            // passes null into MinHasherConfiguration rather than throwing here, but a null
            // classificationPolicy itself still throws.
            var textExtraction = new DocumentFormatExtractor(
                new MinHasherConfiguration(classificationPolicy.Classifier?.HashingConfiguration));
            var scoreCalculator = demPolicy.CreateScoreCalculator(textExtraction, null, false);
            // Create returns null rather than a wrapper around nothing, so callers must check the
            // result before scoring.
            if (scoreCalculator == null)
            {
                return null;
            }

            return new ProgressScoreCalculator(scoreCalculator);
        }

        /// <inheritdoc />
        public ScoreResult GetScore(IFileNode file, ScoreCalculationOptions options = ScoreCalculationOptions.All, CancellationToken cancel = default(CancellationToken))
        {
            // The file, options and cancellation token are passed through unchanged. Any result or
            // exception comes straight from the wrapped calculator.
            return _scoreCalculator.GetScore(file, options, cancel);
        }
    }
}
