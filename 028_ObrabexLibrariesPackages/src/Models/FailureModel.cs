/*
 * Result type that carries only a failure reason; OpenPackageContext.OpenAttachment returns one
 * holding the exception message.
 */
using Obrabex.Libraries.Packages.Interfaces;
namespace Obrabex.Libraries.Packages.Models
{
    public class FailureModel : IResultType
    {
        public string Reason { get; set; }
        public FailureModel(string reason)
        {
            Reason = reason;
        }
    }
}
