namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Obrabex Sdx- Pipeline Enricher.
    /// </summary>
    public interface IPipelineEnricher
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; }

        /// <summary>
        /// Enriches the specified package information with custom enrichment.
        /// </summary>
        /// <param name="pipelineContext">The pipeline context.</param>
        void Enrich(IPipelineContext pipelineContext);
    }
}
