using System;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.PackageProcessor;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.PackageProcessor
{
    ////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Interface to a packager.
    /// </summary>
    public interface IPackager
    {
        /// <summary>
        /// Invokes the packaging process to "seal" the input files into a
        /// container.  Emits progress events.  This object may not be reused.
        /// </summary>
        /// <exception cref="PackageException">
        /// There was a problem packaging the file set, such as a file that failed to be read.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// Access denied in an access or policy relayed operation.
        /// </exception>
        /// <param name="packageInfo">Specifies configuration for package operation.</param>
        /// <param name="progress">Interface implementation to receive progress feedback.</param>
        /// <param name="session">A session context on which operations against the service will be made; this can be the CurrentSession (i.e., the session that is current to thread context) or it can be a session explicitly created for this even to allow the method to execute under different circumstances.</param>
        void Process(IPackageInfo packageInfo, IPackagerProgress progress, IEsiSession session);

        /// <summary>
        /// See MessagePackager.InvokePostProcess.
        /// </summary>
        bool InvokePostProcess { get; set; }
    }
}
