/*
 * Registers DialogLauncher as a single shared IDialogLauncher, so every resolve reaches the same
 * launcher and thus the same dialog.
 */
using Autofac;
using Obrabex.ControlLibraries.Dialogs.Contracts;

namespace Obrabex.ControlLibraries.Dialogs.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder AddDialogs(this ContainerBuilder builder)
        {
            builder.RegisterType<DialogLauncher>().As<IDialogLauncher>().SingleInstance();
            return builder;
        }
    }
}
