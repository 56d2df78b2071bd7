/*
 * Supplies the two values for the switch id mismatch fault's description, in this order: the
 * sender, then the switch user.
 */
namespace Obrabex.Sdx.Office.Outlook.Faults.Adapters
{
    internal sealed class SwitchIdMismatchFaultDescriptionArgumentsAdapter : IFaultDescriptionArgumentsAdapter<SwitchIdMismatchFault>
    {
        public object[] GetArguments(SwitchIdMismatchFault fault)
        {
            return new object[2] { fault.Sender, fault.SwitchUser };
        }
    }
}
