/*
 * Declares one settable IsAccepted flag for implementers to expose.
 */
namespace Obrabex.ControlLibraries.PackageProperties.Contracts
{
    public interface IAcceptUserInteraction
    {
        bool IsAccepted { get; set; }
    }
}
