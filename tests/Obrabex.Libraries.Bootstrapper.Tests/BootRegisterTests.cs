using Obrabex.Libraries.Bootstrapper;
using Obrabex.Libraries.FileOperations.Contracts;
using Xunit;

public class BootRegisterTests
{
    [Fact]
    public void Build_RegistersServicesOfScannedModule()
    {
        // Obrabex.Libraries.FileOperations.dll lies beside the bootstrapper and holds a Contracts.IObrabexDiscoverable.
        var container = BootRegister.Create().RegisterBootstrappedLibraries().Build();

        Assert.NotNull(container.Resolve<IFileService>());
    }
}
