/*
 * Keeps a match's normalized and original text, each passed through ParseHelper.Ellipsis with the
 * same length limit and an ellipsis marker.
 */
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.Eval;

namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
    internal struct MatchInfo
    {
        public readonly string Original;
        public readonly string Normalized;

        public MatchInfo(string normalized, string original, int maxCaptureLength)
        {
            // Only a negative limit falls back to 10000; zero is passed through as is.
            int maxLength = maxCaptureLength < 0 ? 10000 : maxCaptureLength;
            Normalized = ParseHelper.Ellipsis(normalized, maxLength, "…");
            Original = ParseHelper.Ellipsis(original, maxLength, "…");
        }
    }

}
