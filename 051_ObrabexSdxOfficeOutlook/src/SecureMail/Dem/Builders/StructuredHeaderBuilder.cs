/*
 * Fluent builder for the switch header. Create starts an empty builder, the With methods record
 * values, and assigning the builder to a StructuredHeader runs Build through the implicit
 * conversion. Optional fields are written only when set. labelID and processed are always written,
 * with processed as 0 if it was never set. It writes the same fields as
 * HeaderWriter.SetSwitchHeader, but takes every value from its caller instead of from the item.
 */
using System;
using System.Linq;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Office.Outlook.Internal;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Builders
{
    internal sealed class StructuredHeaderBuilder
    {
        private string _upn;
        private Version _version;
        private int _processed;
        private string _labelId;
        private DateTime? _notBeforeUtc;
        private DateTime? _notAfterUtc;
        private string _demHintId;
        private string[] _tags;

        /// <summary>
        /// Private so instances come only from Create.
        /// </summary>
        private StructuredHeaderBuilder()
        {
        }

        public StructuredHeaderBuilder WithUpn(string upn)
        {
            _upn = upn;
            return this;
        }

        public StructuredHeaderBuilder WithVersion(Version version)
        {
            _version = version;
            return this;
        }

        public StructuredHeaderBuilder WithLabelId(string labelId)
        {
            _labelId = labelId;
            return this;
        }

        public StructuredHeaderBuilder WithProcessed(int processed)
        {
            _processed = processed;
            return this;
        }

        public StructuredHeaderBuilder WithNotBeforeUtc(DateTime? notBeforeUtc)
        {
            _notBeforeUtc = notBeforeUtc;
            return this;
        }

        public StructuredHeaderBuilder WithNotAfterUtc(DateTime? notAfterUtc)
        {
            _notAfterUtc = notAfterUtc;
            return this;
        }

        public StructuredHeaderBuilder WithDemHintId(string demHintId)
        {
            _demHintId = demHintId;
            return this;
        }

        public StructuredHeaderBuilder WithTags(string[] tags)
        {
            _tags = tags;
            return this;
        }

        public static StructuredHeaderBuilder Create()
        {
            return new StructuredHeaderBuilder();
        }

        private StructuredHeader Build()
        {
            var header = new StructuredHeader(string.Empty);

            if (!string.IsNullOrEmpty(_upn))
            {
                header.SetField("switchID", _upn);
            }

            if (_version != null)
            {
                header.SetField("software", $"outlook plugin/{_version}");
            }

            header.SetField("labelID", _labelId);
            header.SetField("processed", _processed.ToString());

            if (_notBeforeUtc != null)
            {
                // The "r" format writes the value as it is, without converting it, so the stored
                // date must already be UTC.
                header.SetField("notbefore", _notBeforeUtc.Value.ToString("r"));
            }

            if (_notAfterUtc != null)
            {
                header.SetField("notafter", _notAfterUtc.Value.ToString("r"));
            }

            if (!string.IsNullOrEmpty(_demHintId))
            {
                header.SetField("demIdHint", _demHintId);
            }

            if (_tags != null && _tags.Any())
            {
                // Each tag is followed by a semicolon, so {"a", "b"} becomes "a;b;" with a
                // trailing separator.
                header.SetField("tags", _tags.Aggregate(string.Empty, (current, tag) => current + tag + ";"));
            }

            return header;
        }

        /// <summary>
        /// Build runs afresh on each conversion, so one builder can yield several headers from its
        /// current values.
        /// </summary>
        public static implicit operator StructuredHeader(StructuredHeaderBuilder builder) => builder.Build();
    }
}
