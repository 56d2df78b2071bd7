/*
 * Supplies the stream holding processing state, and can delete, initialise or overwrite that
 * stored state.
 */
using Obrabex.Libraries.Ingestion.Models;
using System.IO;

namespace Obrabex.Libraries.Ingestion.Contract
{
    public interface IStateStreamLoader
    {
        Stream ProvideStateStream();

        void DeleteStream();

        void InitilizeFile();

        void WriteToFile(ProcessingState state);
    }
}
