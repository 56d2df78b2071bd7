using Obrabex.ControlLibraries.UserDialogs.Activities;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    /// <summary>
    /// Provides a mechanism to Create an Analysis Launcher.
    /// </summary>
    internal interface ILauncherFactory
    {
        /// <summary>
        /// Creates an Analysis Launcher based upon the configured <see cref="IControlService"/>
        /// </summary>
        AnalysisLauncher Create(ITaskHardDelete deletionCallback);
    }

    /// <summary>
    /// Provides a mechanism to Create an Analysis Launcher.
    /// </summary>
    internal sealed class LauncherFactory : ILauncherFactory
    {
        private readonly IControlService _controlService;

        /// <summary>
        /// Creates an instance of <see cref="LauncherFactory"/> from the specified <see cref="IControlService"/>
        /// </summary>
        public LauncherFactory(IControlService controlService)
        {
            _controlService = controlService;
        }

        /// <summary>
        /// Creates an Analysis Launcher based upon the configured <see cref="IControlService"/>
        /// </summary>
        public AnalysisLauncher Create(ITaskHardDelete deletionCallback)
        {
            // Each call builds a new launcher that shares the one control service.
            return new AnalysisLauncher(_controlService, deletionCallback);
        }
    }
}
