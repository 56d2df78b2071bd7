namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Obrabex Sdx- Operation Queue Factory
    /// </summary>
    public interface IPipelineQueueFactory
    {
        /// <summary>
        /// Creates the queue.
        /// </summary>
        /// <param name="dataProvider">The appropriate data provider.</param>
        /// <returns></returns>
        IOperationQueue CreateQueue(IProvidePipelineData dataProvider);
    }
}
