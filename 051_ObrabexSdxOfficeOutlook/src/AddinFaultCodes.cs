namespace Obrabex.Sdx.Office.Outlook
{
    using Obrabex.Libraries.Core.Attributes;

    /// <summary>
    /// The set of fault codes that can be raised by this module.
    /// </summary>
    [FaultCodesIndex("LibId")]
    public sealed class AddinFaultCodes
    {
        /// <summary>
        /// The library faultcode prefix.
        /// </summary>
        public const uint LibId = 0xEDC0_0000;

        /// <summary>
        /// Each code is the library prefix plus a local offset, e.g. LibId + 0x101 gives
        /// 0xEDC0_0101; offsets must stay unique.
        /// </summary>
        public const uint SwitchIdMismatch = LibId + 0x101;
        public const uint LftInlineResponse = LibId + 0x201;
        public const uint LftSignedOut = LibId + 0x202;
    }
}
