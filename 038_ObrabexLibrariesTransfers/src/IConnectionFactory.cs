/*
 * Declares a factory that builds an IConnection for an UploadLocation.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.Transfers
{
    public interface IConnectionFactory
    {
        IConnection Create(UploadLocation location);
    }
}
