namespace Obrabex.Libraries.Ingestion
{
    using Core.Attributes;

    /// <summary>
    /// The attribute names LibId as the index constant for this library's fault codes; each code
    /// below shares its high bits and differs in the low bits.
    /// </summary>
    [FaultCodesIndex("LibId")]
    public sealed class IngestionFaultCodes
    {
        public const uint LibId = 0xE0200000;

        public const uint IngestionStateFileReadFault = 0xE0200001;

        public const uint IngestionStateFileWriteFault = 0xE0200002;

        public const uint IngestionStateFileDeserialisationFault = 0xE0200003;

        public const uint RecreateIngestionStateFileFault = 0xE0200004;
    }
}
