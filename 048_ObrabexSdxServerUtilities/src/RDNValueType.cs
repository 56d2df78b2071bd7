/*
 * Marks whether an RDN value is held as a string (0) or as hex (1).
 */
namespace Obrabex.Sdx.Server.Utilities
{
    public enum RDNValueType
    {
        StringValue = 0,

        HexValue = 1,
    }
}
