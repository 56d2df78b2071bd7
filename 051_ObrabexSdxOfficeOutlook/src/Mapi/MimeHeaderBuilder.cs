/*
 * Builds a block of MIME header lines from an Outlook item's properties through fluent calls that
 * start with Create. Each With method appends its header on its own line in call order, and Build
 * returns the text collected so far.
 */
using System.Text;

namespace Obrabex.Sdx.Office.Outlook.Mapi
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    internal class MimeHeaderBuilder
    {
        private readonly Outlook.PropertyAccessor _propertyAccessor;
        private readonly StringBuilder _headerBuilder = new StringBuilder();

        private MimeHeaderBuilder(Outlook.PropertyAccessor propertyAccessor)
        {
            _propertyAccessor = propertyAccessor;
        }

        public MimeHeaderBuilder WithAipHeaders()
        {
            // A null accessor yields null here, and AppendLine skips null or empty results, so
            // missing headers add no blank lines.
            AppendLine(_propertyAccessor?.ReadAipHeaders());
            return this;
        }

        public MimeHeaderBuilder WithReferencesHeaders()
        {
            AppendLine(_propertyAccessor?.ReadReferencesHeaders());
            return this;
        }

        public MimeHeaderBuilder WithInReplyToHeaders()
        {
            AppendLine(_propertyAccessor?.ReadInReplyToHeaders());
            return this;
        }

        private void AppendLine(string header)
        {
            if (!string.IsNullOrEmpty(header))
            {
                _headerBuilder.AppendLine(header);
            }
        }

        public string Build() => _headerBuilder.ToString();

        public static MimeHeaderBuilder Create(Outlook.PropertyAccessor propertyAccessor)
            => new MimeHeaderBuilder(propertyAccessor);
    }
}
