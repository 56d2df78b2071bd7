/*
 * Contract for a model that exposes settable software information of type RbpSoftware.
 */
namespace Obrabex.Sdx.Rbp.Client.Models
{
    public interface IRbpSoftware
    {
        RbpSoftware Software { get; set; }
    }
}
