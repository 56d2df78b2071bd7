/*
 * Data-notification values, numbered from zero in declaration order, stored as 32-bit unsigned
 * values.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    public enum BSCF : uint
    {
        BSCF_FIRSTDATANOTIFICATION,
        BSCF_INTERMEDIATEDATANOTIFICATION,
        BSCF_LASTDATANOTIFICATION,
        BSCF_DATAFULLYAVAILABLE,
        BSCF_AVAILABLEDATASIZEUNKNOWN
    }
}
