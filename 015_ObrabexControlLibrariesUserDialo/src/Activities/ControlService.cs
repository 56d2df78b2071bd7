/*
 * Holds a file reader, a registry and an activity handler that the caller supplies, and exposes
 * them together as one IControlService, each through a read-only property. It only stores the
 * references it is given and does not check them for null.
 */
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.Libraries.Registrar.Contract;

namespace Obrabex.ControlLibraries.UserDialogs.Activities
{
    internal sealed class ControlService : IControlService
    {
        public ControlService(
            IObrabexFileReader fileReader,
            IEsiRegistry esiRegistry,
            IControlActivityHandler controlActivityHandler)
        {
            FileReader = fileReader;
            EsiRegistry = esiRegistry;
            ControlActivityHandler = controlActivityHandler;
        }

        public IObrabexFileReader FileReader { get; }
        public IEsiRegistry EsiRegistry { get; }
        public IControlActivityHandler ControlActivityHandler { get; }
    }
}
