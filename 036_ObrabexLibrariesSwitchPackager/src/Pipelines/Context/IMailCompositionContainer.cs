using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;

namespace Obrabex.Libraries.SwitchPackager.Pipelines.Context
{
    /// <summary>
    /// MailCompose Container abstraction
    /// </summary>
    public interface IMailCompositionContainer
    {
        /// <summary>
        /// Gets or sets the positional identifier.
        /// </summary>
        /// <value>
        /// The positional identifier.
        /// </value>
        Guid ContainerId { get; set; }

        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        /// <value>
        /// The container.
        /// </value>
        IContainer Container { get; set; }

        /// <summary>
        /// Provides the score calculator.
        /// </summary>
        /// <returns></returns>
        IScoreCalculator ProvideScoreCalculator();
    }
}
