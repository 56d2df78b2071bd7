/*
 * Builds an Autofac scope from the SwitchPackager bootstrapper's registrations plus file
 * operations, with Moq mocks for the trace factory, classification policy, user account info and
 * packager services, so tests resolve real packager types against fixed inputs. The assembly
 * attribute turns off parallel runs for the whole test assembly, so tests that reset the static
 * BasePackager.Locator do not run at the same time.
 */
using Autofac;
using Moq;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.FileOperations.Extensions.DependencyInjection;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.SwitchPackager.Completors;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.PackageProcessor;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Obrabex.Libraries.SwitchPackager.Tests
{
    /// <summary>The part's registrations as the host's bootstrapper makes them, with fakes for what the host provides.</summary>
    static class Fixture
    {
        /// <summary>
        /// Shared by every scope built here, so all tests get the same trace mock.
        /// </summary>
        public static readonly ITraceSource<SwitchPackagerTraceCodes> Trace = new Mock<ITraceSource<SwitchPackagerTraceCodes>>().Object;

        public static ILifetimeScope Build(IPackageProcessCompletor completor, IPackagerServices services = null)
        {
            var builder = new ContainerBuilder();
            new Bootstrapper().Register(builder);
            builder.AddFileOperations();
            var traces = new Mock<ITraceFactory>();
            // The factory returns Trace only for this exact source name.
            traces.Setup(t => t.Create<SwitchPackagerTraceCodes>("Obrabex.Libraries.SwitchPackager")).Returns(Trace);
            builder.RegisterInstance(traces.Object);
            var policy = new ClassificationPolicy();
            // Label L1 is named "Secret"; PackagingTests selects L1 and expects that name in the
            // package properties.
            policy.Labels.Add(new SecurityLabel { Id = "L1", Name = "Secret" });
            builder.RegisterInstance(Mock.Of<IRequireClassificationPolicy>(p => p.ProvideClassificationPolicy() == policy));
            builder.RegisterInstance(Mock.Of<IRequireUserAccountInfo>(a => a.UserAccountInfo == new UserAccountInfo { UserPrincipalName = "alice@example.org" }));
            // Without services, a fresh mock with no setups is registered.
            builder.RegisterInstance(services ?? new Mock<IPackagerServices>().Object);
            builder.RegisterInstance(completor);
            return builder.Build();
        }
    }
}
