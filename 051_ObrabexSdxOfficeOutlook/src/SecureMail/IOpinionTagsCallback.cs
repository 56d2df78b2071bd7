/*
 * Callback that turns captured matches into an OpinionTagsResult for the caller.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal interface IOpinionTagsCallback
    {
        OpinionTagsResult GetOpinionTags(CapturedMatch[] matches);
    }
}
