/*
 * Creates a compose context for each mail, each with its own child of the injected Autofac
 * lifetime scope.
 */
using Autofac;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Sdx.Office.Outlook.Send;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context
{
    internal class MailLifetime : IMailLifetime
    {
        private readonly ILifetimeScope _iocContainer;

        public MailLifetime(ILifetimeScope iocContainer)
        {
            _iocContainer = iocContainer;
        }

        public IMailComposeContext CreateOutlookContext()
        {
            // A new scope per call keeps scoped components from being shared between contexts.
            return new MailComposeContext(_iocContainer.BeginLifetimeScope());
        }
    }
}
