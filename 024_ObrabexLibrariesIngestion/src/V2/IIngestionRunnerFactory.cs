namespace Obrabex.Libraries.Ingestion.V2
{
    /// <summary>
    /// Creates ingest runners
    /// </summary>
    public interface IIngestionRunnerFactory
    {
        /// <summary>
        /// Returns an ingestion runner
        /// </summary>
        IIngestionRunner Create();
    }
}
