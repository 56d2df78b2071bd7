/*
 * Turns captured matches into Capture records whose matches are hashes, and records each hash's
 * original text in a dictionary. Create uses a private dictionary, while CreateWithHashSet shares
 * the caller's dictionary, so the caller can map hashes back to match text after building.
 * WithCaptures may be called repeatedly and appends each time; Build returns the accumulated list
 * itself.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders
{
    internal sealed class CaptureBuilder
    {
        private readonly Dictionary<string, string> _hashWith;
        private readonly List<Capture> _captures = new List<Capture>();

        private CaptureBuilder(Dictionary<string, string> to)
        {
            _hashWith = to;
        }

        public static CaptureBuilder Create()
        {
            return new CaptureBuilder(new Dictionary<string, string>());
        }

        public static CaptureBuilder CreateWithHashSet(Dictionary<string, string> to)
        {
            return new CaptureBuilder(to);
        }

        public CaptureBuilder WithCaptures(IEnumerable<CapturedMatch> captures)
        {
            // Null input leaves the builder unchanged.
            if(captures != null)
            {
                foreach (var capture in captures)
                {
                    // One Capture is made per category key of each captured file; for example, a
                    // file with two categories yields two Captures that share its filename as
                    // Location.
                    foreach (var match in capture.Matches)
                    {
                        _captures.Add(new Capture
                        {
                            Location = capture.Filename,
                            Category = match.Key,
                            Matches = match.Value.Select(x =>
                            {
                                var hash = RbpHelper.MatchToHash(x);
                                // The first text seen for a hash is kept, and later duplicates are
                                // skipped, because Add throws on a repeated key.
                                if (!_hashWith.ContainsKey(hash))
                                {
                                    _hashWith.Add(hash, x);
                                }

                                return hash;
                            }).ToArray()
                        });
                    }
                }
            }
            
            return this;
        }

        public IEnumerable<Capture> Build()
        {
            return _captures;
        }
    }
}
