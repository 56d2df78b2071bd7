using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Office.Tools.Outlook;
using Obrabex.Sdx.Office.Outlook;
using Obrabex.Sdx.Office.Outlook.Views;
using OutlookStandIn;
using Xunit;

// The add-in's Startup builds its container by scanning its own and 015's assemblies, which hold WPF types
// that Mono cannot load; so these tests create the add-in as the VSTO runtime does and drive its parts.
// HKLM goes to a fresh file store of Mono's (MONO_REGISTRY_PATH, read on first registry use).
public sealed class AddInFixture
{
    public AddInFixture()
    {
        var machineStore = Path.Combine(Path.GetTempPath(), "obrabex-outlook-tests");
        if (Directory.Exists(machineStore)) Directory.Delete(machineStore, true);
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", machineStore);
        AddIn = new SwitchAddin(new Factory()) { Application = new Application("16.0") };
    }

    public SwitchAddin AddIn { get; }
}

/// <summary>What the fixtures that sign the process's one session in against a SOAP server on 127.0.0.1 share.</summary>
internal static class SignedInSession
{
    public static void Wait(Func<bool> done)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(40)) System.Threading.Thread.Sleep(50);
        Assert.True(done());
    }

    public static string Token(string upn, string type, int minutes) =>
        $"$token:{upn}:{DateTime.UtcNow.AddMinutes(minutes).ToFileTimeUtc():X}:{type}/esi.test:127.0.0.1:{DateTime.UtcNow.ToFileTimeUtc():X}:x";
}

[CollectionDefinition("add-in")]
public sealed class AddInCollection : ICollectionFixture<AddInFixture>
{
}

[Collection("add-in")]
public sealed class RibbonTests
{
    public RibbonTests(AddInFixture fixture)
    {
        Assert.Same(fixture.AddIn, Globals.SwitchAddin);
    }

    [Fact]
    public void GetCustomUI_GivesEachWindowItsRibbon_WithTheInlineResponseSectionsOn()
    {
        var ribbon = new SwitchRibbon();
        foreach (var id in OutlookHost.RibbonIds)
        {
            var xml = XDocument.Parse(ribbon.GetCustomUI(id));
            Assert.Equal("customUI", xml.Root.Name.LocalName);
        }

        Assert.DoesNotContain("INLINERESPONSE", ribbon.GetCustomUI("Microsoft.Outlook.Explorer"));
        Assert.Null(ribbon.GetCustomUI("Microsoft.Outlook.Contact"));
        ribbon.DisableRibbon();
        Assert.Null(ribbon.GetCustomUI("Microsoft.Outlook.Explorer"));
    }
}
