using CommonServiceLocator;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Ingestion.V2;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    /// <summary>
    /// Keeps the add-in's one ingestion runner: started at the settings' interval, and cancelled and
    /// created anew when the settings read from a newer policy differ.
    /// </summary>
    internal sealed class IngestionStarter
    {
        private readonly ITraceSource<AddinEventIds> _tracer;
        private readonly object _syncRoot = new object();
        private IngestionSettings _settings;
        private IIngestionRunner _runner;

        public IngestionStarter(ITraceSource<AddinEventIds> tracer)
        {
            _tracer = tracer;
        }

        /// <summary>
        /// Equal settings leave the running ingestion alone. Nothing runs without an RBP server or
        /// when the settings choose neither V1 nor V2.
        /// </summary>
        public void Start(NameSpace nameSpace, IngestionSettings settings, IServiceLocator serviceLocator)
        {
            lock (_syncRoot)
            {
                if (settings.Equals(_settings))
                {
                    return;
                }
                if (_runner != null)
                {
                    _tracer.Trace(AddinEventIds.IngestionSettingsChanged);
                    _runner.Cancel();
                    _runner = null;
                }
                _settings = settings;
                var runner = string.IsNullOrEmpty(settings.RiskBasedProtectionServer)
                    ? Maybe<IIngestionRunner>.None()
                    : IngestionRunnerFactory.Create(nameSpace, settings, serviceLocator);
                runner.Match(
                    r => (_runner = r).Execute(settings.IngestionInterval),
                    () => _tracer.Trace(AddinEventIds.IngestNotStarted, settings.ShouldIngest, settings.RiskBasedProtectionServer));
            }
        }

        public void Stop()
        {
            lock (_syncRoot)
            {
                _runner?.Cancel();
            }
        }
    }
}
