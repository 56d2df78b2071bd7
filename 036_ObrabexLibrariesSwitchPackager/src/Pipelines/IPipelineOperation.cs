using Obrabex.Libraries.SwitchPackager.Completors;

namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Obrabex Sdx- Pipeline Operation.
    /// </summary>
    public interface IPipelineOperation
    {
        /// <summary>
        /// Gets the name of the operation.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; }

        /// <summary>
        /// Executes the validators.
        /// </summary>
        /// <param name="pipelineContext">The pipeline context.</param>
        /// <returns>true if successful, otherwise false</returns>
        bool ExecuteValidators(IPipelineContext pipelineContext);

        /// <summary>
        /// Executes the operation.
        /// </summary>
        /// <param name="pipelineContext">The pipeline context.</param>
        /// <returns>ProcessResult and continuation decision from the operation</returns>
        OperationProcessResult ExecuteOperation(IPipelineContext pipelineContext);
    }
}
