using System;
using MediatR;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;
using Obrabex.Libraries.Registrar.Models;
using Obrabex.Libraries.Registrar.Services;

namespace Obrabex.Libraries.Registrar
{
    /// <summary>
    /// Machine settings are one snapshot kept by the lifetime manager until refreshed; user settings
    /// are read anew on each call, so a value written is seen on the next one.
    /// </summary>
    public sealed class EsiRegistry : IEsiRegistry
    {
        private readonly ILifetimeManager _lifetimeManager;
        private readonly IMediator _mediator;

        public EsiRegistry(ILifetimeManager lifetimeManager) : this(lifetimeManager, null)
        {
        }

        public EsiRegistry(ILifetimeManager lifetimeManager, IMediator mediator)
        {
            _lifetimeManager = lifetimeManager;
            _mediator = mediator;
        }

        public ILocalMachineSettings LocalMachineSwitch() => _lifetimeManager.Instance<ILocalMachineSettings>(ReadLocalMachineSettings);

        public ICurrentUserSettings CurrentUserSwitch() => new CurrentUserSettings(new CurrentUserSwitchKey());

        public void RefreshLocalMachineSettings()
        {
            _lifetimeManager.Renew<ILocalMachineSettings>(ReadLocalMachineSettings);
            _mediator?.Publish(new RegistryRefreshedEvent(DateTime.UtcNow)).GetAwaiter().GetResult();
        }

        private static ILocalMachineSettings ReadLocalMachineSettings() => new LocalMachineSettings(new LocalMachineSwitchKey(new RegistryInteractionsService()));
    }
}
