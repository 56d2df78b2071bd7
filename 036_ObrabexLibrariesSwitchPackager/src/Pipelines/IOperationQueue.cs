using Optional;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Obrabex Sdx- Operation queue
    /// </summary>
    public interface IOperationQueue
    {
        /// <summary>
        /// Nexts the operation.
        /// </summary>
        /// <returns>Some name of operation or none if at end of queue or cancelled queue</returns>
        Option<string, IOperationQueue> NextOperation();
    }
}
