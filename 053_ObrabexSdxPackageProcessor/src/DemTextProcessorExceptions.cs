/*
 * Defines exceptions that carry what a caller needs to continue: the tag or label request details,
 * which must not be null, plus captured matches in plain and hashed form, which may be null.
 * DemEngineException only wraps a message and an inner exception.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using System;

namespace Obrabex.Sdx.PackageProcessor
{
    public class TagRequestException : Exception
    {
        public TagRequestException(RequestTagDetails details, CapturedMatch[] matches, CapturedMatch[] matchesHashed)
            : base("policy note questions need to be entered")
        {
            // Both match arrays are stored as given, with no null check.
            Details = details ?? throw new ArgumentNullException("details");
            CapturedMatches = matches;
            CapturedMatchesHashed = matchesHashed;
        }
        public RequestTagDetails Details { get; }
        public CapturedMatch[] CapturedMatches { get; }
        public CapturedMatch[] CapturedMatchesHashed { get; }
    }

    public class SecurityLabelRequestException : Exception
    {
        public SecurityLabelRequestException(RequestSecurityLabelDetails details, CapturedMatch[] matches, CapturedMatch[] matchesHashed)
            : base("policy requires a label selection")
        {
            Details = details ?? throw new ArgumentNullException("details");
            CapturedMatches = matches;
            CapturedMatchesHashed = matchesHashed;
        }

        public RequestSecurityLabelDetails Details { get; }

        public CapturedMatch[] CapturedMatches { get; }

        public CapturedMatch[] CapturedMatchesHashed { get; }

    }

    public class DemEngineException : Exception
    {
        public DemEngineException(string message, Exception ex)
            : base(message, ex)
        {


        }


    }
}
