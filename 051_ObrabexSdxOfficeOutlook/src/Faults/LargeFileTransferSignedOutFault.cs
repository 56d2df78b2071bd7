/*
 * Defines the fault raised when a large file transfer is attempted while not signed in to ESI. The
 * title and description come from the resource keys named in the attribute, and the numeric code
 * and message are fixed.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Attributes;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Sdx.Office.Outlook.Faults
{
    [ErrorDialogConfiguration(Title = "LargeFileTransferSignedOutTitle", Description = "LargeFileTransferSignedOutMessage")]
    internal sealed class LargeFileTransferSignedOutFault : Fault
    {
        internal LargeFileTransferSignedOutFault(FaultSource source)
            : this(source, Maybe<Fault>.None())
        {
        }

        internal LargeFileTransferSignedOutFault(FaultSource source, Maybe<Fault> innerFault)
            : base(3988783618u, "LFT requires sign in to ESI", source, innerFault)
        {
        }
    }
}
