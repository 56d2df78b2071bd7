/*
 * Defines the fault raised when a large file transfer is attempted in an inline response. The
 * error dialog takes its title and text from the resource keys named in the attribute, while the
 * numeric code and message passed to the base are fixed.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Attributes;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Sdx.Office.Outlook.Faults
{
    [ErrorDialogConfiguration(Title = "LargeFileTransferInlineResponseTitle", Description = "LargeFileTransferInlineResponseMessage")]
    internal sealed class LargeFileTransferInlineResponseFault : Fault
    {
        internal LargeFileTransferInlineResponseFault(FaultSource source)
            : this(source, Maybe<Fault>.None())
        {
        }

        internal LargeFileTransferInlineResponseFault(FaultSource source, Maybe<Fault> innerFault)
            : base(3988783617u, "LFT not supported in inline response", source, innerFault)
        {
        }
    }
}
