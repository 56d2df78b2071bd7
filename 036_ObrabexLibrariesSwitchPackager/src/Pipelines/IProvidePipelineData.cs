namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Obrabex Sdx- Provider for Pipeline Data.
    /// </summary>
    public interface IProvidePipelineData
    {
        /// <summary>
        /// Resolves from stack.
        /// </summary>
        /// <typeparam name="T"> Type to resolve as</typeparam>
        /// <returns>Type to resolve as</returns>
        T Resolve<T>() where T : class;
    }
}
