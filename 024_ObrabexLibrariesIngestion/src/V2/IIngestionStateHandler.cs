using Obrabex.Libraries.Ingestion.Models;
using System.Threading.Tasks;

namespace Obrabex.Libraries.Ingestion.V2
{
    /// <summary>
    /// Methods to handle ingestion state during the ingestion process
    /// </summary>
    public interface IIngestionStateHandler
    {
        /// <summary>
        /// Both calls take a version string and return the server-side state that results from the
        /// call.
        /// </summary>
        Task<StateInformation> LockIngestionAsync(string version);

        Task<StateInformation> UpdateStateAsync(StateInformation state, string version);
    }
}
