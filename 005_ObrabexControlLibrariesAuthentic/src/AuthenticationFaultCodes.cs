/*
 * Declares this library's fault codes as offsets from the LibId base value, which the attribute
 * names as the index field.
 */
using Obrabex.Libraries.Core.Attributes;

namespace Obrabex.ControlLibraries.Authentication
{
    [FaultCodesIndex(nameof(LibId))]
    public sealed class AuthenticationFaultCodes
    {
        public const uint LibId = 0xE0400000;

        public const uint EsiAccountDisabled = LibId + 0x1;
    }
}
