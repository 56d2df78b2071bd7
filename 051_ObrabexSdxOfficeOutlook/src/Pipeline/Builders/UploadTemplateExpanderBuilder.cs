/*
 * Fluent builder for an UploadTemplateExpander: each With method sets one property and returns the
 * builder. Because Build is private, the expander is obtained only by implicit conversion.
 */
using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Builders
{
    internal class UploadTemplateExpanderBuilder
    {
        private readonly UploadTemplateExpander _result;
        private UploadTemplateExpanderBuilder()
        {
            _result = new UploadTemplateExpander();
        }

        public static UploadTemplateExpanderBuilder Create()
        {
            return new UploadTemplateExpanderBuilder();
        }

        public UploadTemplateExpanderBuilder WithMediaId(Guid id)
        {
            _result.MediaId = id;
            return this;
        }

        public UploadTemplateExpanderBuilder WithMediaLabel(string label)
        {
            _result.MediaLabel = label;
            return this;
        }

        /// <summary>
        /// Unlike the media and user ids, the switch id is taken as a string, not a Guid.
        /// </summary>
        public UploadTemplateExpanderBuilder WithSwitchId(string id)
        {
            _result.SwitchId = id;
            return this;
        }

        public UploadTemplateExpanderBuilder WithUserId(Guid id)
        {
            _result.UserId = id;
            return this;
        }

        private UploadTemplateExpander Build()
        {
            return _result;
        }

        /// <summary>
        /// Returns the builder's single expander instance, so converting twice gives the same
        /// object; a null builder throws NullReferenceException.
        /// </summary>
        public static implicit operator UploadTemplateExpander(UploadTemplateExpanderBuilder builder)
        {
            return builder.Build();
        }
    }
}
