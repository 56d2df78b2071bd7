/*
 * Contract whose single member starts and returns an operation queue.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;

namespace Obrabex.Libraries.SwitchPackager.Configuration
{
    public interface IOrchestrationConfiguration
    {
        IOperationQueue StartQueue();
    }
}
