/*
 * Before an RbpConnectionWarningMessage is handled, decides whether the warning offers a suppress
 * checkbox.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Libraries.SessionRequirements;
using MediatR.Pipeline;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Pipeline
{
    internal sealed class PreventFailedRequestPreProcessor : IRequestPreProcessor<RbpConnectionWarningMessage>
    {
        private readonly IRequireRbpSuppression _requireRbpSuppression;
        private int _preventFailedCount;

        public PreventFailedRequestPreProcessor(IRequireRbpSuppression requireRbpSuppression)
        {
            _requireRbpSuppression = requireRbpSuppression;
        }

        public Task Process(RbpConnectionWarningMessage request, CancellationToken cancellationToken)
        {
            // The counter advances only when suppression is allowed, because && short-circuits.
            // With a threshold of 3, the first two allowed warnings get false and the third and
            // later ones get true.
            request.ShowSuppressCheckbox = _requireRbpSuppression.AllowSuppression && ++_preventFailedCount >= _requireRbpSuppression.FailedThreshold;
            return Task.FromResult(true);
        }
    }
}
