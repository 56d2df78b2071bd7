/*
 * Contract for a response that carries an ingest state and its job definition.
 */
namespace Obrabex.Sdx.Rbp.Client.Models
{
    public interface IIngestStateResponse
    {
        IngestState State { get; set; }

        IngestJobDefinition Job { get; set; }
    }
}
