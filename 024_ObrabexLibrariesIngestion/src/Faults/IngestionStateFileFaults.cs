/*
 * Defines the three faults raised around the ingestion state file: failing to read it, failing to
 * deserialise it and failing to recreate it. Each one derives from Fault and passes its own
 * IngestionFaultCodes value, a message and the FaultSource to the base constructor.
 */
namespace Obrabex.Libraries.Ingestion.Faults
{
    using Core;

    public sealed class IngestionStateFileReadFault : Fault
    {
        public IngestionStateFileReadFault(FaultSource source, Fault innerFault)
            : base(IngestionFaultCodes.IngestionStateFileReadFault, "A problem occurred while reading the ingestion state file.  Please see the inner fault for more details.", source, innerFault)
        {
        }
    }

    public sealed class IngestionStateFileDeserialisationFault : Fault
    {
        /// <summary>
        /// The caller's own problem text becomes the message, and no inner fault is attached,
        /// unlike the other overload.
        /// </summary>
        public IngestionStateFileDeserialisationFault(FaultSource source, string problem)
            : base(IngestionFaultCodes.IngestionStateFileDeserialisationFault, problem, source)
        {
        }

        /// <summary>
        /// Wraps a lower-level fault, and the fixed message points the reader to that inner fault
        /// for the detail.
        /// </summary>
        public IngestionStateFileDeserialisationFault(FaultSource source, Fault innerFault)
            : base(IngestionFaultCodes.IngestionStateFileDeserialisationFault, "A problem occurred while deserialising the ingestion state file.  Please see the inner fault for more details.", source, innerFault)
        {
        }
    }

    public sealed class RecreateIngestionStateFileFault : Fault
    {
        public RecreateIngestionStateFileFault(FaultSource source, Fault innerFault)
            : base(IngestionFaultCodes.RecreateIngestionStateFileFault, "A problem occurred while recreating the ingestion state file.  Please see the inner fault for more details.", source, innerFault)
        {
        }
    }
}
