/*
 * Defines the fault for a mismatch between the message sender and the switch user. It carries both
 * names so that SwitchIdMismatchFaultDescriptionArgumentsAdapter can pass them into the dialog
 * description, sender first. The shorter constructor supplies no inner fault.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Attributes;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Sdx.Office.Outlook.Faults
{
    [ErrorDialogConfiguration(Title = "SwitchIdMismatchTile", Description = "SwitchIdMismatch")]
    internal sealed class SwitchIdMismatchFault : Fault
    {
        public string Sender { get; }

        public string SwitchUser { get; }

        internal SwitchIdMismatchFault(FaultSource source, string sender, string switchUser)
            : this(source, Maybe<Fault>.None(), sender, switchUser)
        {
        }

        internal SwitchIdMismatchFault(FaultSource source, Maybe<Fault> innerFault, string sender, string switchUser)
            : base(3988783361u, "Not signed in", source, innerFault)
        {
            Sender = sender;
            SwitchUser = switchUser;
        }
    }
}
