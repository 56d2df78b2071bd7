/*
 * Registers this library's services with an Autofac container builder and returns the same builder
 * so calls can be chained. TempPathGenerator and the trace source are single instances. The other
 * registrations give a new instance per resolve. A build callback sets BasePackager.Locator to an
 * Autofac-backed locator. Because it uses ??=, only the first container built installs its scope,
 * and later containers leave the existing locator in place.
 */
using Autofac;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Creators;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.EmailPackageTypes;
using Obrabex.Libraries.SwitchPackager.SwitchPackages;
using Obrabex.Sdx.PackageProcessor.Internal;

namespace Obrabex.Libraries.SwitchPackager.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder AddSwitchPackager(this ContainerBuilder builder)
        {
            builder.RegisterType<EmailTypePackageFactory>().As<IEmailTypePackageFactory>();
            builder.RegisterType<SwitchPackageCreator>().As<ISwitchPackageCreator>();
            // EmailTypePackageFactory constructs its package types directly with new, so this
            // registration only matters to code that resolves IEmailPackageType itself.
            builder.RegisterType<EmailBodyTypePackage>().As<IEmailPackageType>();
            builder.RegisterType<PackageInfoFactory>().As<IPackageInfoFactory>();            
            builder.RegisterType<TempPathGenerator>().As<ITempPathGenerator>().SingleInstance();
            builder.RegisterType<OperationCompleteFinisher>().As<IOperationCompleteFinisher>();
            // The trace source is created once through ITraceFactory under the same source name as
            // SwitchPackagerLogger, then shared by every consumer.
            builder.Register(b => b.Resolve<ITraceFactory>().Create<SwitchPackagerTraceCodes>("Obrabex.Libraries.SwitchPackager"))
                .As<ITraceSource<SwitchPackagerTraceCodes>>()
                .SingleInstance();
            // The packagers this part creates resolve IPackagerServices/IMailProvider through BasePackager.Locator.
            builder.RegisterBuildCallback(scope => BasePackager.Locator ??= new AutofacServiceLocator(scope));

            return builder;
        }
    }
}
