namespace Obrabex.Libraries.SwitchPackager.Pipelines.Validators
{
    /// <summary>
    /// Pipeline Validator
    /// </summary>
    public interface IPipelineValidator
    {
        /// <summary>
        /// Validates the specified pipeline context.
        /// </summary>
        /// <param name="pipelineContext">The pipeline context.</param>
        /// <returns>true if successful, otherwise false</returns>
        bool Validate(IPipelineContext pipelineContext);
    }
}
