#nullable enable

using Obrabex.Sdx.Rbp.Client.Models;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Sdx.ClientServer.CSLib.Rbp
{
    using CommonData;
    using CommonData.ClientPolicies;
    using CommonData.Eval;

    /// <summary>
    /// Tracks expansion state as requests about recipient expansion are made
    /// to the RBP service.
    /// </summary>
    public class ExpansionContext
    {
        // The owner cache of recipient expansion data. And the cache owners policy on
        // how long items are valid for.
        //
        private readonly DEMPolicy _demPolicy;
        private readonly IExpansionCache _owner;

        // The recipients from the pre-expansion property bag.
        private readonly List<Recipient> _recipients;

        // Set of indicators that tell how much expansion the policies require.
        //
        private readonly bool _needExpanded;
        private readonly string _senderAddress;
        private readonly string _fromAddress;

        // Is set to true when the response from the request for expansion has been
        // processed.
        private bool _opinionProcessed;

        /// <summary>
        /// The recipients as they should be declared in the request to RBP.
        /// </summary>
        private List<Recipient>? _reqRecipients;

        // The capture groups and keywords that should be included with the request to RBP.
        //
        private CapturesAndKeywords? _captures;

        // The tags from the response to the request to RBP.
        private List<OpinionTag>? _responseTags;

        // Counts for referencing in the event log.
        //
        private int _failedExpand;
        private int _staleExpand;
        private int _successExpand;
        private int _failedMemberOf;
        private bool? _opinionFailed;

        // Items that are save against the owner.
        //
        private readonly List<MemberOfResponse> _memberOf = new List<MemberOfResponse>();
        private readonly List<Recipient> _expanded = new List<Recipient>();
        private readonly Dictionary<string, Recipient?> _groups = new Dictionary<string, Recipient?>();

        // Items that should be explicitly requested of RBP.
        //
        private readonly Dictionary<string, MemberOfRequest> _requestedMember = new Dictionary<string, MemberOfRequest>();
        private readonly Dictionary<string, Recipient> _requestedExpand = new Dictionary<string, Recipient>();

        // Expired recipient expansions with etag.
        //
        private readonly Dictionary<string, Recipient> _expiredWithEtag = new Dictionary<string, Recipient>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public ExpansionContext(
            IEnumerable<Recipient> recipients,
            DEMPolicy              demPolicy,
            string                 fromAddress,
            string                 senderAddress,
            IExpansionCache        owner)
        {
            _demPolicy     = demPolicy;
            _owner         = owner;
            _recipients    = recipients.ToList();
            _needExpanded  = _demPolicy.RequiresExpandedDistributionLists();
            _fromAddress   = fromAddress;
            _senderAddress = senderAddress;

            // The constructor ends by reading the cache, so the context is fully populated before
            // UpdateRequest or ProcessOpinion can run.
            init();
        }

        /// <summary>
        /// The DEM (DLP) policy the context is using.
        /// </summary>
        public DEMPolicy DemPolicy => _demPolicy;

        /// <summary>
        /// The original recipients the context was initialised with.
        /// </summary>
        public IReadOnlyCollection<Recipient> Recipients => _recipients;

        /// <summary>
        /// The effective from address of the message.
        /// </summary>
        public string FromAddress => _fromAddress;

        /// <summary>
        /// The envelope sender of the message.
        /// </summary>
        public string SenderAddress => _senderAddress;

        /// <summary>
        /// The captures applied to the message.
        /// </summary>
        public CapturesAndKeywords? Captures => _captures;

        /// <summary>
        /// Get the hosting expansion cache.
        /// </summary>
        public IExpansionCache Owner => _owner;

        private static Recipient clone(Recipient r)
            => new Recipient
                   {
                       Display  = r.Display,
                       Email    = r.Email,
                       Members  = r.Members,
                       Proxies  = r.Proxies,
                       Ex       = r.Ex,
                       ExpandId = r.ExpandId,
                       Type     = r.Type,
                       ETag     = r.ETag
                   };

        // Populate the context with the data it can make decisions on.
        //
        private void init()
        {
            // Cache ages are timestamps, so "age > refreshAge" means the entry was stored after
            // now minus the refresh period. Cached errors (null values) use the separate error
            // period, so failures are retried on their own schedule.
            var now        = DateTime.UtcNow;
            var refreshAge = now.Subtract(_owner.RefreshPeriod);
            var errorAge   = now.Subtract(_owner.ErrorCachePeriod);

            var reqs = new DEMExpansionRequirements();

            if (_demPolicy.Rules != null)
            {
                // Every rule, once expanded, adds to one set of requirements. The flags and
                // references collected here decide which lookups are requested further down.
                foreach (var r in ActiveDEMHelper.ExpandRules(null, _demPolicy.Rules))
                {
                    DEMEvaluationContext.UpdateRequirements(reqs, r, _fromAddress, _senderAddress);
                }
            }

            _reqRecipients = new List<Recipient>();

            int refCount = 0;

            // For each of the original recipients, determine whether an existing or previously
            // expired expansion record will be useful.
            //
            foreach (var r in _recipients)
            {
                // The cache key prefixes keep the three kinds of entry apart: "r:" is a recipient
                // expansion, "m:" a membership answer and "g:" a group reference.
                string key = "r:" + r.Email;

                if (_owner.TryGet(key, out var age, out var val))
                {
                    // A null value is a cached failure. It is judged against errorAge, while real
                    // values are judged against refreshAge.
                    if (age > (val == null ? errorAge : refreshAge))
                    {
                        if (val is Recipient rincache)
                        {
                            // Don't update the list of started with recipients, but do update the list of
                            // expanded recipients.
                            //
                            _expanded.Add(rincache);
                            _successExpand++;

                            var toreq = rincache;

                            // The lifted "?." comparison is false when Members is null, so only
                            // oversized member lists are trimmed here.
                            if (rincache.Members?.Length > _owner.MaxMembers)
                            {
                                // This is over the max number of members that should be sent.
                                toreq = clone(toreq);
                                // The array holds one extra slot beyond MaxMembers. For example,
                                // with MaxMembers 100 it copies 101 entries, which shows the
                                // service that the list went past the limit.
                                toreq.Members = new Recipient[_owner.MaxMembers + 1];
                                for (int i = 0; i < toreq.Members.Length; i++) toreq.Members[i] = rincache.Members[i];
                            }

                            _reqRecipients.Add(toreq);
                        }
                        else
                        {
                            // Cached error. This recipient is sent along as it is.
                            //
                            _reqRecipients.Add(r);
                        }
                        // A fresh cache hit, whether it is data or an error, skips the expansion
                        // request for this recipient.
                        continue;
                    }
                }

                // Expansion is requested only when no ExpandId is set yet, and either the rules
                // need proxies that are missing, or the policy needs expanded lists and the
                // members are unknown.
                if (((r.Proxies == null && reqs.ExpandedRecipients) || (_needExpanded && r.Members == Recipient.MembersUnknown)) && r.ExpandId == null)
                {
                    // Larget suspect here is DL's in the to address, if the group hashing returns more
                    // results we will need to handle them.
                    //
                    var toreq = clone(r);

                    // Ids run "e-0", "e-1" and so on, and are unique only within this request. The
                    // "e-" prefix keeps them out of the explicit Expand list that UpdateRequest
                    // builds.
                    toreq.ExpandId = "e-" + refCount++;

                    // The value variable may still hold an expired entry from TryGet above. Its
                    // ETag lets the service answer "unchanged" without sending the members again.
                    if (val is Recipient expiredRecipient)
                    {
                        if (expiredRecipient.ETag != null)
                        {
                            toreq.ETag = expiredRecipient.ETag;
                            _expiredWithEtag[toreq.ExpandId!] = expiredRecipient;
                        }
                    }

                    _requestedExpand[toreq.ExpandId] = toreq;
                    _reqRecipients.Add(toreq);
                }
                else
                {
                    _reqRecipients.Add(r);
                }
            }

            // Build the memberOf request.
            //
            if (reqs.MemberOfRef.Any())
            {
                foreach (var refitem in reqs.MemberOfRef)
                {
                    foreach (var email in refitem.Value)
                    {
                        // The membership id joins the rule key and the address with "|".
                        // ProcessOpinion and Apply split on that character to get the two parts
                        // back.
                        string meKey = "m:" + refitem.Key + "|" + email;

                        if (_owner.TryGet(meKey, out var age, out var val))
                        {
                            if (age > (val == null ? errorAge : refreshAge))
                            {
                                if (val is MemberOfResponse moval)
                                {
                                    _memberOf.Add(moval);
                                }
                                else
                                {
                                    // An error condition, does not need to be added to the request.
                                }
                                continue;
                            }
                        }

                        var meReq = new MemberOfRequest {MemberOfId = refitem.Key + "|" + email, Email = refitem.Key, Reference = email};

                        _requestedMember[meReq.MemberOfId] = meReq;
                    }
                }
            }

            // Process groups refs.
            //
            if (reqs.GroupsRef.Any())
            {
                foreach (var groupref in reqs.GroupsRef)
                {
                    string grKey = "g:" + groupref;

                    if (_owner.TryGet(grKey, out var age, out var val))
                    {
                        if (age > (val == null ? errorAge : refreshAge))
                        {
                            if (val is Recipient grval)
                            {
                                _expanded.Add(grval);
                                _groups[groupref] = grval;
                            }
                            else
                            {
                                // This is an expired error.
                            }
                            continue;
                        }
                    }

                    // The group may have been resolved without the trigger (expand request to/cc) or via the 'expand' refs in the
                    // request, so check the standard key too.
                    //
                    string? valKeyStd = "r:" + groupref;

                    if (_owner.TryGet(valKeyStd, out var stdAge, out var stdVal))
                    {
                        if (stdAge > (stdVal == null ? errorAge : refreshAge))
                        {
                            if (stdVal is Recipient grval)
                            {
                                _expanded.Add(grval);
                                _groups[groupref] = grval;
                            }
                            else
                            {
                                // This is an expired error.
                            }
                            continue;
                        }
                    }

                    // Add it to the request.
                    //
                    var req = new Recipient
                                  {
                                      Type = RecipientType.Unknown,
                                      Display = ExpansionCache.IsEmailAddress(groupref) ? null : groupref,
                                      Email = ExpansionCache.IsEmailAddress(groupref) ? groupref : null,
                                      ExpandId = "g-" + groupref
                                  };

                    // A group ETag is preferred over one stored under the recipient key, and only
                    // one is sent.
                    if (val is Recipient etagRecipient && etagRecipient.ETag != null)
                    {
                        req.ETag = etagRecipient.ETag;
                        _expiredWithEtag[req.ExpandId] = etagRecipient;
                    }
                    else if (stdVal is Recipient etagExpandRecipient && etagExpandRecipient.ETag != null)
                    {
                        req.ETag = etagExpandRecipient.ETag;
                        _expiredWithEtag[req.ExpandId] = etagExpandRecipient;
                    }

                    _requestedExpand[req.ExpandId] = req;
                }
            }
        }

        /// <summary>
        /// Update the supplied request object according to the state of the wrapped cache and its policies.
        /// </summary>
        public void UpdateRequest(GetOpinionRequest? request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var reqRecips = new List<Recipient>(_recipients.Count);

            // This depends on init having filled _reqRecipients, which the constructor always
            // does.
            foreach (var r in _reqRecipients!)
            {
                var rad = r;

                if (r.Members?.Length > _owner.MaxMembers)
                {
                    // This is over the max number of members that should be sent.
                    rad = clone(r);
                    
                    var m = new List<Recipient>(_owner.MaxMembers + 1);

                    foreach (var rm in r.Members.Take(_owner.MaxMembers))
                    {
                        m.Add(rm);
                    }
                    // A trailing null marks truncation. MaxMembers of 100 gives 101 entries, the
                    // last being null.
                    m.Add(null!);

                    rad.Members = m.ToArray();
                }

                reqRecips.Add(rad);
            }

            request.Recipients = reqRecips;

            // Only group references are sent as explicit expansions. Recipient expansions travel
            // inside Recipients through their "e-" ids.
            request.Expand     = _requestedExpand.Where(x => x.Key.StartsWith("g-")).Select(x => x.Value).ToList();
            request.MemberOf   = _requestedMember.Values.ToList();

            // Empty lists are sent as null.
            if (request.Expand?.Count == 0) request.Expand = null;
            if (request.MemberOf?.Count == 0) request.MemberOf = null;

            request.Captures = _captures?.Captures;
            request.Keywords = _captures?.Keywords;
            request.From     = _fromAddress;
            request.Sender   = _senderAddress;
        }

        /// <summary>
        /// Process the opinion and register the results in the owner cache instance.
        /// </summary>
        public void ProcessOpinion(GetOpinionResponse? opinion)
        {
            // A null opinion leaves this null, so fail-open is not signalled when there was no
            // response at all.
            _opinionFailed = opinion?.IsOpinionFailed;
            // This must run before anything is cached.
            _captures?.ExpandHashReferences(opinion);

            var now     = DateTime.UtcNow;
            var fresh   = now.Subtract(_owner.StalePeriod);

            // Update cache and local merged view of memberOf responses.
            //
            if (opinion?.MemberOf?.Count > 0)
            {
                foreach (var m in opinion.MemberOf)
                {
                    // Ids without "|", or with "|" at position 0, are ignored. They stay in
                    // _requestedMember and are handled below as unanswered.
                    if (m?.MemberOfId.IndexOf('|') > 0)
                    {
                        _owner.Set("m:" + m.MemberOfId, now, m);
                        _memberOf.Add(m);
                        _requestedMember.Remove(m.MemberOfId);
                    }
                }
            }

            // Update cache and local merged view of remaining un-responded-to memberOf responses.
            //
            foreach (var m in _requestedMember)
            {
                string key = "m:" + m.Key;

                if (_owner.TryGet(key, out var age, out var val))
                {
                    // Unanswered requests fall back to any cached value that is younger than
                    // StalePeriod. Anything older is recorded as unknown (null) and cached as an
                    // error.
                    if (age > fresh)
                    {
                        if (val is MemberOfResponse moval)
                        {
                            _memberOf.Add(moval);
                            continue;   // val was in cache
                        }
                    }
                }

                _memberOf.Add(new MemberOfResponse {MemberOfId = m.Key, IsMemberOf = null});
                _owner.Set(key, now, null);

                _failedMemberOf++;
            }

            _requestedMember.Clear();

            // Update cache and local merged view of expanded responses.
            //
            if (opinion?.Expanded != null)
            {
                foreach (var exp in opinion.Expanded)
                {
                    if (exp != null)
                    {
                        var cache = clone(exp);

                        // A matching ETag means the service reported the content unchanged, so the
                        // members are taken from the expired cached copy.
                        if (exp.ExpandId != null && exp.ETag != null && _expiredWithEtag.TryGetValue(exp.ExpandId, out var expired) && expired.ETag == exp.ETag)
                        {
                            // Use the cached content. RBP does not include the members.
                            //
                            cache = clone(expired);
                        }

                        // The id is valid only for this request. It is cleared on the copy, while
                        // exp keeps it so the lookup below can still use it.
                        cache.ExpandId = null;  // this ID is not valid for more than this request

                        if (cache.Email != null || cache.Display != null)
                        {
                            if (exp.Email != null)
                            {
                                _owner.Set("r:" + exp.Email, now, cache);
                            }

                            if ( exp.ExpandId != null 
                              && _requestedExpand.TryGetValue(exp.ExpandId, out var req) )
                            {
                                // The entry is also cached under the address that was asked for
                                // when the reply carries a different address, so later lookups by
                                // that address succeed.
                                if (req.Email != null && req.Email != exp.Email)
                                {
                                    _owner.Set("r:" + req.Email, now, cache);
                                }

                                if (exp.ExpandId.StartsWith("g-"))
                                {
                                    _groups[exp.ExpandId.Substring(2)] = cache;

                                    _owner.Set("g:" + exp.ExpandId.Substring(2), now, cache);
                                }

                                _expanded.Add(cache);
                                // Matched requests are removed here, so the loop below sees only
                                // the ones that went unanswered.
                                _requestedExpand.Remove(exp.ExpandId);
                                _successExpand++;
                            }
                        }
                    }
                } 
            }

            // Handle stale and missing address expansions.
            //
            foreach (var er in _requestedExpand)
            {
                // Requests with neither an address nor a "g-" id have no cache key and are counted
                // as failed without caching.
                string skey = er.Value.Email != null ? "r:" + er.Value.Email :
                              er.Key.StartsWith("g-") ? "g:" + er.Key.Substring(2) :
                              null;

                if (skey != null)
                {
                    if (_owner.TryGet(skey, out var age, out var val))
                    {
                        if (age > fresh)
                        {
                            if (val is Recipient rval)
                            {
                                _expanded.Add(rval);
                                if (er.Key.StartsWith("g-")) _groups[er.Key.Substring(2)] = rval;
                                _staleExpand++;
                                continue;
                            }
                        }
                    }
                }

                _failedExpand++;

                if (er.Key.StartsWith("g-") && skey != null)
                {
                    // A null group entry means the group could not be resolved. Apply passes it on
                    // as null members.
                    _groups[er.Key.Substring(2)] = null;
                }

                if (skey != null)
                {
                    _owner.Set(skey, now, null);
                }
            }

            _requestedExpand.Clear();

            // Grab the tags.
            //
            if (opinion?.Tags != null)
            {
                _responseTags = new List<OpinionTag>(opinion.Tags);
            }

            _opinionProcessed = true;
        }

        /// <summary>
        /// Apply the expansion and return the results obtained from applying the expansion.
        /// </summary>
        public ExpansionResults Apply(DEMSelectionParameters? sp)
        {
            if (!_opinionProcessed)
            {
                // If no opinion was processed, null is processed now, so every outstanding request
                // is resolved from stale cache or marked failed.
                ProcessOpinion(null);
            }

            // Tags.
            //
            if (_responseTags != null && sp != null)
            {
                var tl = new List<string>(sp.TagList ?? Array.Empty<string>());

                tl.AddRange(_responseTags.Select(x => x.Name));

                sp.TagList = tl.ToArray();

                sp.TemplateExpander = sp.TemplateExpander ?? new TemplateExpander(); 

                foreach (var t in _responseTags)
                {
                    // Each tag is exposed both under its bare name and under an "RBP." prefix.
                    foreach (string te in new[] {t.Name, "RBP." + t.Name})
                    {
                        if (te != null)
                        {
                            sp.TemplateExpander[te] = "1";

                            if (t.Values?.Count > 0)
                            {
                                sp.TemplateExpander[te + ".Values"] = string.Join("; ", t.Values);
                            }

                            if (t.Matches?.Count > 0)
                            {
                                sp.TemplateExpander[te + ".Matches"] = string.Join("; ", t.Matches);
                            }
                        }
                    }
                }
            }

            // Generate the results.
            //
            var lu = _expanded.ToLookup(x => x.Email, StringComparer.OrdinalIgnoreCase);

            var sent = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var prox = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var exp = new List<Recipient>();

            foreach (var r in _recipients)
            {
                // A recipient with expansions is replaced by them. One without stays as it is.
                bool pass = true;

                if (r.Email != null)
                {
                    sent.Add(r.Email);

                    // Lookups ignore case, so one address can match several expansion entries, and
                    // each of them is added.
                    foreach (var xr in lu[r.Email])
                    {
                        pass = false;

                        exp.Add(xr);

                        sent.Add(xr.Email);

                        if (xr.Proxies != null)
                        {
                            prox.UnionWith(xr.Proxies);
                        }

                        if (xr.Members != null)
                        {
                            foreach (var r2 in xr.Members)
                            {
                                if (r2.Email != null)
                                {
                                    sent.Add(r2.Email);
                                }

                                if (r2.Proxies != null)
                                {
                                    prox.UnionWith(r2.Proxies);
                                }
                            }
                        }
                    }
                }

                if (pass)
                {
                    exp.Add(r);
                }
            }

            // Update the selection parameters that can be used to evaluate policies.
            //
            if (sp != null)
            {
                sp.Recipients = sent.ToArray();
                // The expanded set holds every sent address plus every proxy, without duplicates
                // regardless of case.
                sp.ExpandedRecipients = prox.Union(sent, StringComparer.OrdinalIgnoreCase).ToArray();

                sp.MemberOf = sp.MemberOf ?? new Dictionary<KeyValuePair<string, string>, bool?>();
                foreach (var m in _memberOf)
                {
                    var parts = m.MemberOfId.Split('|');

                    // Ids that do not split into exactly two parts are dropped.
                    if (parts.Length == 2)
                    {
                        sp.MemberOf[new KeyValuePair<string, string>(parts[0], parts[1])] = m.IsMemberOf;
                    }
                }

                // From and sender. Set regardless of whether they have been previously set.
                //
                sp.From = _fromAddress;
                sp.Sender = _senderAddress;

                // Group members.
                //
                sp.GroupMembers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

                if (_opinionFailed == true)
                {
                    // This overwrites any flags already set.
                    sp.EnvironmentFlags = EnvironmentFlags.RBPFailOpen;
                }

                foreach (var group in _groups)
                {
                    var arr = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    if (group.Value != null)
                    {
                        if (!string.IsNullOrEmpty(group.Value.Email))
                            arr.Add(group.Value.Email);

                        if (group.Value.Proxies != null)
                            arr.UnionWith(group.Value.Proxies);

                        if (group.Value.Members != null)
                        {
                            foreach (var m in group.Value.Members)
                            {
                                if (m.Email != null)
                                    arr.Add(m.Email);

                                if (m.Proxies != null)
                                    arr.UnionWith(m.Proxies);
                            }
                        }

                        sp.GroupMembers[group.Key] = arr.ToArray();
                    }
                    else
                    {
                        sp.GroupMembers[group.Key] = null;
                    }
                }
            }

            // Return the results.
            //
            return new ExpansionResults
                       {
                           OriginalRecipients = _recipients,
                           ExpandedRecipients = exp,
                           SuccessCount = _successExpand,
                           FailedCount = _failedExpand,
                           StaleCount = _staleExpand,
                           FailedMemberOfCount = _failedMemberOf
                       };
        }

        /// <summary>
        /// Captures must be set before UpdateRequest to be included in the request.
        /// </summary>
        public void SetCaptures(CapturesAndKeywords? captures)
        {
            _captures = captures;
        }
    }
}
