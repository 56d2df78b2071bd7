/*
 * Declares a dependency that builds a reply URL string from a media label, access information,
 * body bytes and a reply-all flag.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SessionRequirements
{
    public interface IRequireReplyUrl
    {
        string ProvideReplyUrl(string mediaLabel, MediaAccessInfo accessInfo, byte[] body, bool replyAll);
    }
}
