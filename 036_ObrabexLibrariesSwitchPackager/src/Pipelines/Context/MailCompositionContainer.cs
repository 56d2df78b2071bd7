/*
 * Holds a container and a container id, which is a fresh Guid for each instance but can be
 * reassigned later. It also supplies one score calculator per instance.
 */
using Obrabex.Libraries.DemProcessor.Factories;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;
using System;

namespace Obrabex.Libraries.SwitchPackager.Pipelines.Context
{
    public sealed class MailCompositionContainer : IMailCompositionContainer
    {
        private IScoreCalculator _scoreCalculator;
        private readonly IScoreCalculatorFactory _scoreCalculatorFactory;

        public IContainer Container { get; set; }

        public Guid ContainerId { get; set; }

        public MailCompositionContainer(IContainer container, IScoreCalculatorFactory scoreCalculatorFactory)
        {
            _scoreCalculatorFactory = scoreCalculatorFactory;
            Container = container;
            ContainerId = Guid.NewGuid();
        }

        /// <summary>
        /// The factory is called on the first request only, and the same calculator is returned on
        /// every later call.
        /// </summary>
        public IScoreCalculator ProvideScoreCalculator() => _scoreCalculator ??= _scoreCalculatorFactory.Create();
    }
}
