/*
 * Supplies format arguments for a fault's description by mapping the fault's runtime type to a
 * typed adapter resolved from Autofac. Only SwitchIdMismatchFault has a mapping, and every other
 * fault yields None, which leaves the description unformatted.
 */
using Autofac;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Sdx.Office.Outlook.Faults;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners
{
    internal sealed class FaultDescriptionArgumentsProvider : IFaultDescriptionArgumentsProvider
    {
        private readonly ILifetimeScope _lifetimeScope;

        public FaultDescriptionArgumentsProvider(ILifetimeScope lifetimeScope)
        {
            _lifetimeScope = lifetimeScope;
        }

        public Maybe<object[]> GetArguments(Fault fault)
        {
            switch (fault)
            {
                // The pattern match gives the concrete type, so the generic overload resolves the
                // adapter for SwitchIdMismatchFault rather than for Fault.
                case SwitchIdMismatchFault switchIdMismatchFault:
                    return GetArguments(switchIdMismatchFault);
                default:
                    return Maybe<object[]>.None();
            }
        }

        private Maybe<object[]> GetArguments<T>(T fault) where T : Fault
        {
            // Resolved on each call from the injected lifetime scope; Autofac throws if no adapter
            // is registered for T.
            var argsAdapter = _lifetimeScope.Resolve<IFaultDescriptionArgumentsAdapter<T>>();
            return argsAdapter.GetArguments(fault);
        }
    }
}
