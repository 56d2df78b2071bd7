/*
 * Wraps a DEM policy's score calculator so that each GetScore call first asks the optional
 * progress object whether to cancel. If it says yes, OperationCanceledException is thrown;
 * otherwise the call is passed through unchanged.
 */
using System;
using System.Threading;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Dlp;
using Obrabex.Sdx.DocumentFormat.Hashing;

namespace Obrabex.Sdx.PackageProcessor
{
    public class ProgressScoreCalculator : IScoreCalculator
    {
        private readonly IDemResolverProgress _progress;
        private readonly IScoreCalculator _scoreCalculator;

        private ProgressScoreCalculator(IDemResolverProgress progress, IScoreCalculator scoreCalculator)
        {
            _scoreCalculator = scoreCalculator;
            _progress = progress;
        }

        /// <summary>
        /// Builds a text extractor from the classifier's hashing configuration, passing null when
        /// there is no classifier. Returns null when the policy supplies no calculator, and throws
        /// when either policy is null.
        /// </summary>
        public static ProgressScoreCalculator Create(IDemResolverProgress progress, DEMPolicy demPolicy, ClassificationPolicy classificationPolicy)
        {
            if (demPolicy == null || classificationPolicy == null)
            {
                throw new ApplicationException("An internal error occured");
            }

            var textExtraction = new DocumentFormatExtractor(new MinHasherConfiguration(classificationPolicy.Classifier?.HashingConfiguration));
            var scoreCalculator = demPolicy.CreateScoreCalculator((ITextExtraction)textExtraction, null);
            if (scoreCalculator == null)
            {
                return null;
            }

            return new ProgressScoreCalculator(progress, scoreCalculator);
        }

        public ScoreResult GetScore(IFileNode file, ScoreCalculationOptions options, CancellationToken cancel)
        {
            // The check reports the ScanningFiles state together with the file about to be scored.
            // The cancel token is not checked here but is passed on to the wrapped calculator.
            if (_progress != null && _progress.ShouldCancel(DemResolverState.ScanningFiles, file))
            {
                throw new OperationCanceledException("user cancelled");
            }

            return _scoreCalculator.GetScore(file, options, cancel);
        }
    }
}
