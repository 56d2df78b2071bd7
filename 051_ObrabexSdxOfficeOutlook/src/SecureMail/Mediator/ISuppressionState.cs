/*
 * A mutable SuppressionMode holder that callers share by holding the same instance.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator
{
    internal interface ISuppressionState
    {
        SuppressionMode State { get; set; }
    }

    internal sealed class SuppressionState : ISuppressionState
    {
        public SuppressionMode State { get; set; }
    }
}
