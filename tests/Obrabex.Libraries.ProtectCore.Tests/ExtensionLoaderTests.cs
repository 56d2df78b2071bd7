/*
 * Checks that ExtensionLoader finds plug-ins beside the ProtectCore assembly. The test assembly
 * defines one IExtendSession and one IReplaceIocContainer, and it is copied under both plug-in
 * file names; each loader method must then return the matching type. The theory covers files that
 * offer no usable plug-in and expects null, not an exception. Each test deletes the copied files
 * in finally, so the next test starts without them.
 */
using System.IO;
using Autofac;
using Obrabex.Libraries.ProtectCore.ComponentExtensions;
using Obrabex.Libraries.SessionManagement;
using Xunit;

namespace Obrabex.Libraries.ProtectCore.Tests
{
    // Plug-ins found by the loader when this test assembly is copied beside ProtectCore under the plug-in names.
    public class PassThroughSessionExtension : IExtendSession
    {
        /// <summary>
        /// Returns the session unchanged; the test checks only the type name.
        /// </summary>
        public IEsiSession ExtendedSession(IEsiSession session) => session;
    }

    public class ReplacingIoc : IReplaceIocContainer
    {
        /// <summary>
        /// Registers a marker string that the test resolves, proving that Build ran against the
        /// caller's builder.
        /// </summary>
        public void Build(ContainerBuilder builder) => builder.RegisterInstance("replaced");
    }

    public class ExtensionLoaderTests
    {
        // the loader looks beside the original file (CodeBase), not the shadow copy
        static readonly string Dir = Path.GetDirectoryName(new System.Uri(typeof(ExtensionLoader).Assembly.CodeBase).LocalPath);
        static readonly string SessionDll = Path.Combine(Dir, "Obrabex.Libraries.ClientExtensions.dll");
        static readonly string IocDll = Path.Combine(Dir, "Obrabex.Stubs.Protection.dll");

        [Fact]
        public void LoadsBothPlugInsFromBesideTheLibrary()
        {
            // One assembly, copied under both names, holds both plug-in types.
            File.Copy(typeof(ReplacingIoc).Assembly.Location, SessionDll, true);
            File.Copy(typeof(ReplacingIoc).Assembly.Location, IocDll, true);
            try
            {
                var session = ExtensionLoader.LoadSessionExtension();
                Assert.Equal(nameof(PassThroughSessionExtension), session?.GetType().Name);

                var builder = new ContainerBuilder();
                ExtensionLoader.LoadReplaceIocExtension().Build(builder);
                Assert.Equal("replaced", builder.Build().Resolve<string>());
            }
            finally
            {
                File.Delete(SessionDll);
                File.Delete(IocDll);
            }
        }

        // missing file, a non-.NET file, and an assembly holding only the interfaces: no extension, no throw
        [Theory]
        [InlineData(null)]
        [InlineData("not an assembly")]
        [InlineData("")]
        public void ReturnsNullWhenNoUsablePlugIn(string content)
        {
            // An empty string selects the case where the copied assembly holds only the
            // interfaces. Null writes no file, which tests the missing-file case.
            if (content == "") File.Copy(typeof(IExtendSession).Assembly.Location, SessionDll, true);
            else if (content != null) File.WriteAllText(SessionDll, content);
            try
            {
                Assert.Null(ExtensionLoader.LoadSessionExtension());
            }
            finally
            {
                File.Delete(SessionDll);
            }
        }
    }
}
