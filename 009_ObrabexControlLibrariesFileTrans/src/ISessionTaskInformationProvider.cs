using System.Collections.Generic;
using Obrabex.ControlLibraries.FileTransferMonitor.Models;

namespace Obrabex.ControlLibraries.FileTransferMonitor
{
    /// <summary>
    /// Reads the session's transfer tasks as they stand now.
    /// </summary>
    public interface ISessionTaskInformationProvider
    {
        IEnumerable<TaskInformationModel> ProvideTaskInformation();
    }
}
