using System.IO;

namespace Obrabex.Libraries.SwitchPackager.Preparation
{
    /// <summary>
    /// Email Type Header Preparer Interface
    /// PC only code
    /// </summary>
    public interface IEmailTypeHeaderPreparer
    {
        /// <summary>
        /// Prepares the email body header.
        /// </summary>
        /// <param name="headerStream">The header stream.</param>
        void PrepareEmailBodyHeader(ref MemoryStream headerStream);
    }
}
