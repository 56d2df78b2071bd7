/*
 * Models an RBP error response body and wraps a failed HTTP call in an exception. The caller
 * passes the status, reason, headers and parsed body to the RbpException constructor. The
 * constructor picks a code and a message from the body, reads Retry-After from the headers and
 * appends validation errors to the message. The base exception text is built by a static helper
 * before the constructor body runs, so that text leaves out the appended errors.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using Obrabex.Common.RestClient;

namespace Obrabex.Sdx.Rbp.Client
{
    public class RbpResponseProblem
    {
        public string Code;
        public string Message;
        public string[] Path;
        public string Description;
    }

    public class RbpResponseValidationErrors
    {
        public RbpResponseProblem[] Errors;
        public RbpResponseProblem[] Warnings;

        /// <summary>
        /// Named for the ShouldSerialize convention, so a serializer that honours it leaves out a
        /// null Errors array.
        /// </summary>
        public bool ShouldSerializeErrors()
        {
            return Errors != null;
        }
        public bool ShouldSerializeWarnings()
        {
            return Warnings != null;
        }
    }

    public class RbpErrorResponse
    {
        public string ErrorMsg;
        public int? ErrorCode;
        public string Message;
        public int? StatusCode;
        public RbpResponseValidationErrors ValidationErrors;
    }

    public class RbpException : RestRequestException
    {
        public int? RbpCode;
        public string RbpMessage;
        public RbpErrorResponse Response;
        public DateTime? RetryAfterUtc;

        private static string formatMessage(
                HttpStatusCode status,
                string reason,
                RbpErrorResponse response)
        {
            // ErrorCode wins over StatusCode, and ErrorMsg wins over Message. For status 404,
            // ErrorCode 12 and Message "x", the text ends "(404) NotFound. Message: (12) x".
            int? rbpCode = response?.ErrorCode ?? response?.StatusCode;
            string rbpMessage = response?.ErrorMsg ?? response?.Message;
            return $"RBP call failed. HTTP error ({(int)status}) {status}. Message: {(rbpCode.HasValue ? $"({rbpCode}) " : "")}{(rbpMessage ?? reason)}";
        }

        public RbpException(
                HttpStatusCode status,
                string reason,
                HttpResponseHeaders headers = null,
                RbpErrorResponse response = null,
                Exception inner = null) : base(formatMessage(status, reason, response), status, reason, headers, inner)
        {
            RbpCode = response?.ErrorCode ?? response?.StatusCode;
            RbpMessage = response?.ErrorMsg ?? response?.Message;
            Response = response;
            // Only the absolute-date form of Retry-After is read, so a delta-seconds value leaves
            // this null.
            RetryAfterUtc = headers?.RetryAfter?.Date?.UtcDateTime;
            // Only Errors are appended, not Warnings. For example, Code "E1", Path ["a","b"] and
            // Message "bad" add the line "(E1/a.b) bad".
            if (response?.ValidationErrors?.Errors?.Length > 0)
                foreach (RbpResponseProblem problem in response?.ValidationErrors?.Errors)
                    RbpMessage += Environment.NewLine + string.Format("({0}/{1}) {2}", problem.Code, problem.Path == null ? null : string.Join(".", problem.Path), problem.Message);
        }
    }
}
