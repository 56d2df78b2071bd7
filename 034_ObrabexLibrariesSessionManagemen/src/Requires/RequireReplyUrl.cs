/*
 * Asks the session's service connection for a web reply URL built from a media label, its access
 * information, a message body and the reply-all flag, all passed through unchanged.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;


namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequireReplyUrl : IRequireReplyUrl
    {
        private readonly IEsiSession _esiSession;

        public RequireReplyUrl(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }


        public string ProvideReplyUrl(string mediaLabel, MediaAccessInfo accessInfo, byte[] body, bool replyAll)
        {
            return _esiSession.Services().GetWebReplyUrl(mediaLabel, accessInfo, body, replyAll);
        }
    }
}
