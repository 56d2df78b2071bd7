/*
 * Stages of an access request; Message is the default zero value.
 */
namespace Obrabex.Libraries.Packages.Models
{
    public enum AccessRequestState
    {
        Message,
        Error,
        Complete
    }
}
