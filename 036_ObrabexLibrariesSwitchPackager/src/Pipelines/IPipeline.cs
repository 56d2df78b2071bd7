namespace Obrabex.Libraries.SwitchPackager.Pipelines
{
    /// <summary>
    /// Obrabex SDX- Pipeline Interface
    /// </summary>
    public interface IPipeline
    {
        /// <summary>
        /// Adds the enrichment.
        /// </summary>
        /// <param name="enricher">The enricher.</param>
        /// <returns>Pack a package fluently with a package enricher</returns>
        IPipeline WithEnricher(IPipelineEnricher enricher);
    }
}
