/*
 * Outcome of an attachment operation, described only by its reason text.
 */
namespace Obrabex.Libraries.Packages.Interfaces
{
    public interface IResultType
    {
        string Reason { get; }
    }
}
