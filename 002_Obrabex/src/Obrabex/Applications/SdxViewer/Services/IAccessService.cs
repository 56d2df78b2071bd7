using Obrabex.Applications.SdxViewer.Models;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Applications.SdxViewer.Services
{
    /// <summary>
    /// Gets the access model for package
    /// </summary>
    internal interface IAccessService
    {
        /// <summary>
        /// Returns an instance of the<see cref="AccessModel"/>
        /// </summary>
        /// <param name="mediaId">Media Id</param>
        /// <returns><see cref="AccessModel"/></returns>
        AccessModel AccessModel(MediaId mediaId);
    }
}
