/*
 * Fluent builder for the five email-state flags that OpinionRequestBuilder.WithContext turns into
 * context names. Create gives a fresh builder, each With method sets one flag and returns the same
 * builder, and Build hands back the builder's own context object. Because that object is not
 * copied, a With call made after Build still changes the context already returned.
 */
namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders
{
    /// <summary>Builds the flags that tell the RBP opinion request what state the email is in.</summary>
    public sealed class EmailRbpContextBuilder
    {
        private readonly EmailRbpContext _context = new EmailRbpContext();

        private EmailRbpContextBuilder()
        {
        }

        public static EmailRbpContextBuilder Create() => new EmailRbpContextBuilder();

        public EmailRbpContextBuilder WithSent(bool sent)
        {
            _context.IsSent = sent;
            return this;
        }

        public EmailRbpContextBuilder WithContentRequired(bool contentRequired)
        {
            _context.IsContentRequired = contentRequired;
            return this;
        }

        public EmailRbpContextBuilder WithDetailsRequired(bool detailsRequired)
        {
            _context.IsDetailsRequired = detailsRequired;
            return this;
        }

        public EmailRbpContextBuilder WithForward(bool forward)
        {
            _context.IsForward = forward;
            return this;
        }

        public EmailRbpContextBuilder WithReply(bool reply)
        {
            _context.IsReply = reply;
            return this;
        }

        public EmailRbpContext Build() => _context;

        /// <summary>
        /// Flags not set through the builder stay false, so they add no context name.
        /// </summary>
        public sealed class EmailRbpContext
        {
            public bool IsSent { get; set; }
            public bool IsContentRequired { get; set; }
            public bool IsDetailsRequired { get; set; }
            public bool IsForward { get; set; }
            public bool IsReply { get; set; }
        }
    }
}
