/*
 * Declares saving the whole ProcessingState to a file and reading it back.
 */
using Obrabex.Libraries.Ingestion.Models;

namespace Obrabex.Libraries.Ingestion.Contract
{
    public interface IStateFileProcessor
    {
        void WriteToFile(ProcessingState state);

        ProcessingState ReadFromFile();
    }
}
