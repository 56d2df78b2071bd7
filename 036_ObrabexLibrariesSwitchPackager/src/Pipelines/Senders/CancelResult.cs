/*
 * Says why a pipeline stopped. Each constructor sets only one of ErrorDialogResult or Reason and
 * leaves the other null, so consumers must check which one is present.
 */
using Obrabex.Libraries.SwitchPackager.Completors;
using Optional;

namespace Obrabex.Libraries.SwitchPackager.Pipelines.Senders
{
    public class CancelResult
    {
        public ErrorDialogResult ErrorDialogResult { get; }
        public string Reason { get; }

        public CancelResult(ErrorDialogResult errorDialogResult)
        {
            ErrorDialogResult = errorDialogResult;
        }

        public CancelResult(string reason)
        {
            Reason = reason;
        }
    }

}
