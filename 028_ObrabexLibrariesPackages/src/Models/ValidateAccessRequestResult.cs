/*
 * Outcome of an access check: the media access info that was granted, if any, and the exception
 * describing a refusal.
 */
using Obrabex.Libraries.Packages.Exceptions;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
namespace Obrabex.Libraries.Packages.Models
{
    public sealed class ValidateAccessRequestResult
    {

        public ValidateAccessRequestResult(MediaAccessInfo openAccessInfo)
        {
            AccessInfo = openAccessInfo;

            // Success is fixed at construction and depends only on the info being non-null;
            // setting AccessInfo later does not change it.
            Successful = openAccessInfo != null;
        }

        public ValidateAccessRequestResult()
        {
            Successful = false;
        }

        public MediaAccessInfo AccessInfo { get; set; }
        public bool Successful { get; }
        public PackageOpenerException PackageOpenerException { get; set; }
    }
}
