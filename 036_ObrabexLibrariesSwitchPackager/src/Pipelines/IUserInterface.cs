using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;

using Optional;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Obrabex Sdx- User Interface Interface
    /// </summary>
    public interface IUserInterface
    {
        /// <summary>
        /// Shows the throbber.
        /// </summary>
        /// <returns></returns>
        Option<SuccessResult, CancelResult> ShowThrobber(nint hwnd);
    }
}
