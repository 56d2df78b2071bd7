
/*
 * A DemCompletor whose Complete does nothing; the constructor hands its properties and cancelled
 * flag straight to the base.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Completors
{
    internal sealed class NullCompletor : DemCompletor
    {
        public NullCompletor(CompletionProperties completionProperties, bool cancelled) : base(completionProperties, cancelled) {}

        public override void Complete() { }
    }
}
