/*
 * Asks the risk service for an opinion on a message being composed and records the result on the
 * Outlook item. GetOpinionTags builds the request from the message content, the sender UPN and the
 * captured matches. It runs the service call on the thread pool and blocks until it returns. It
 * then writes the request's captures as JSON and appends the returned opinion id to a string-array
 * property. Each result carries the returned tags, the map filled while the request was built, and
 * a state of Complete, TimeOut or Fail.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    using System;
    using System.Collections.Generic;
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
    using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
    using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders;
    using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract;
    using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
    using Obrabex.Sdx.Rbp.Client.Models;
    using Newtonsoft.Json;
    using System.Threading.Tasks;
    using Obrabex.Libraries.Diagnostics;
    using Obrabex.Sdx.Office.Outlook.Diagnostics;

    internal sealed class OpinionTagsCallback : IOpinionTagsCallback
    {
        private readonly IRbpService _rbpService;
        private readonly ITraceWrapper _traceWrapper;
        private readonly ComposeChangeMessage _message;
        private readonly string _upn;

        public OpinionTagsCallback(
            IRbpService rbpService,
            ITraceWrapper traceWrapper,
            ComposeChangeMessage message,
            string upn)
        {
            _rbpService = rbpService;
            _traceWrapper = traceWrapper;
            _message = message;
            _upn = upn;
        }

        public OpinionTagsResult GetOpinionTags(CapturedMatch[] matches)
        {
            try
            {
                // This map is passed to WithCapturedMatches, which can add to it; its size is
                // traced, and it is returned with the tags.
                var hashSet = new Dictionary<string, string>();

                var builder = OpinionRequestBuilder.Create()
                    .WithIdentifier(_message.Content.EmailIdentifier)
                    .WithRecipients(_message.Content.Recipients)
                    .WithClassification(
                        _message.Content.DefaultClassificationId,
                        _message.Content.ClassificationId,
                        (int)_message.Content.ClassificationSensitivity)
                    .WithConversationIndex(_message.Content.ConversationIndex)
                    .WithSender(_upn)
                    .WithFrom(_message.Content.SendingFromAddress)
                    .WithCapturedMatches(matches, hashSet)
                    .WithInReplyTo(_message.Content.InReplyTo);

                _traceWrapper.Trace(AddinEventIds.RbpCallOnSend1, hashSet.Count);

                var opinionReq = builder.Build();

                // Task.Run moves the call off the calling thread before blocking, and GetResult
                // rethrows the original exception rather than an AggregateException.
                var responseResult = Task.Run(() => _rbpService.GetOpinionResponse(opinionReq)).GetAwaiter().GetResult();
                // RbpService wraps a failure in the result; it is rethrown so the catches below report it.
                if (responseResult?.Exception != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(responseResult.Exception).Throw();

                // Captures are written before the opinion id, and a failure in either setter
                // reaches the general catch and gives Fail.
                SetCapturedMatches(opinionReq.Captures);

                SetOpinionIds(responseResult.OpinionId);
                
                // Complete must be passed explicitly, because this constructor defaults the state
                // to Fail.
                return new OpinionTagsResult(responseResult.Tags, hashSet, OpinionTagsResultState.Complete);
            }
            catch (OperationCanceledException)
            {
                // Any OperationCanceledException, including TaskCanceledException from the awaited
                // task, is reported as TimeOut rather than Fail.
                _traceWrapper.Trace(AddinEventIds.RbpCallOnSendTimeOut0);

                return new OpinionTagsResult(OpinionTagsResultState.TimeOut);
            }
            catch (Exception e)
            {
                _traceWrapper.Trace(AddinEventIds.RbpCallOnSendFailed1, e);

                return new OpinionTagsResult(OpinionTagsResultState.Fail);
            }
        }

        /// <summary>
        /// Appends the new id to the stored opinions; for example, an item holding [a, b] ends with
        /// [a, b, id]. If reading or casting the stored value throws, the catch writes an array
        /// built from whatever currentOpinions holds plus the id.
        /// </summary>
        private void SetOpinionIds(string opinionId)
        {
            var opinions = new string[0];
            var currentOpinions = new List<string>();

            try
            {
                opinions = (string[])_message.Content.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/opinions");
                currentOpinions.AddRange(opinions);
                currentOpinions.Add(opinionId);
                opinions = currentOpinions.ToArray();
                _message.Content.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/opinions", opinions);
            }
            catch
            {
                currentOpinions.Add(opinionId);
                opinions = currentOpinions.ToArray();
                _message.Content.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/opinions", opinions);
            }
            
        }


        /// <summary>
        /// Stores all captures as one JSON string, which replaces any earlier value instead of
        /// appending to it as the opinions property does.
        /// </summary>
        private void SetCapturedMatches(IEnumerable<Capture> capturedMatches)
        {
            var matchJson = JsonConvert.SerializeObject(capturedMatches);
            _message.Content.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/matches", matchJson);
        }
    }

    /// <summary>
    /// The state-only constructor leaves OpinionTags and HashSet null, so consumers need to check
    /// State before reading them.
    /// </summary>
    internal sealed class OpinionTagsResult
    {
        public OpinionTagsResult(OpinionTagsResultState state)
        {
            State = state;
        }

        public OpinionTagsResult(IEnumerable<OpinionTag> tags, Dictionary<string, string> hashset, OpinionTagsResultState state = OpinionTagsResultState.Fail)
        {
            OpinionTags = tags;
            HashSet = hashset;
            State = state;
        }

        public IEnumerable<OpinionTag> OpinionTags { get; }

        public Dictionary<string, string> HashSet { get; }

        public OpinionTagsResultState State { get; }
    }
}
