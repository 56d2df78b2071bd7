/*
 * Exercises the protection-abstraction layer in two ways. The container tests use a creator
 * resolved from an Autofac container built as the program builds it, and add and remove files on a
 * container that creator makes. The builder tests construct PackageInfoBuilder directly over a
 * container from ContainerFactory, with no dependency injection.
 */
using System;
using System.IO;
using Autofac;
using Obrabex.Libraries.FileOperations.Extensions.DependencyInjection;
using Obrabex.Libraries.ProtectionAbstraction;
using Obrabex.Libraries.ProtectionAbstraction.Containers;
using Obrabex.Libraries.ProtectionAbstraction.SwitchPackages;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.PackageProcessor;
using Xunit;

public class ProtectionAbstractionTests
{
    /// <summary>
    /// Fixed account for the creator to read; the JD prefix expected on the media label matches its
    /// initials.
    /// </summary>
    private sealed class Account : IRequireUserAccountInfo
    {
        public UserAccountInfo UserAccountInfo { get; } = new UserAccountInfo { GivenName = "jane", Surname = "doe" };
    }

    // As the program joins it: the discovered Bootstrapper plus the session's account info and 022's file service.
    private static IContainerCreator Creator()
    {
        var builder = new ContainerBuilder();
        new Bootstrapper().Register(builder);
        builder.AddFileOperations();
        builder.RegisterInstance(new Account()).As<IRequireUserAccountInfo>();
        return builder.Build().Resolve<IContainerCreator>();
    }

    [Fact]
    public void CreateContainer_AddAndRemoveAttachments()
    {
        var creator = Creator();
        var container = creator.CreateContainer();
        // The label is expected as JD followed by two six-digit groups, and the root node takes
        // the label as its name.
        Assert.Matches(@"^JD-\d{6}-\d{6}$", container.MediaLabel);
        Assert.Equal(container.MediaLabel, container.Root.Name);
        Assert.IsType<FileSystemInfoProvider>(container.InfoProvider);

        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, "12345");
            var read = creator.AddAttachmentToContainer(container, path, "a.txt");
            // The overload with a trailing null adds a second node from the same file with a
            // distinct handle. Only the three-argument add records the 5-byte length of "12345";
            // the null overload leaves the length unset.
            var given = creator.AddAttachmentToContainer(container, path, "b.txt", null);
            Assert.NotEqual(read, given);
            Assert.Equal(5L, ((IFileNode)container.Root.FindChild("a.txt")).LengthUncompressed);
            Assert.Null(((IFileNode)container.Root.FindChild("b.txt")).LengthUncompressed);
            Assert.Equal(path, container.Root.FindChild("a.txt").ToFile().FindStream().SourceHint);

            // Removal reports true once and false for the same handle afterwards, so removing
            // twice does not throw.
            Assert.True(creator.RemoveAttachmentFromContainer(container, read));
            Assert.Null(container.Root.FindChild("a.txt"));
            Assert.False(creator.RemoveAttachmentFromContainer(container, read));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void AddAttachment_UnreadableFileInfo_IsWrapped()
    {
        var creator = Creator();
        // An empty path makes reading the file info fail, and the creator rethrows that as a plain
        // Exception wrapping the original ArgumentException.
        var ex = Assert.Throws<Exception>(() => creator.AddAttachmentToContainer(creator.CreateContainer(), "", "x"));
        Assert.IsType<ArgumentException>(ex.InnerException);
    }

    [Fact]
    public void PackageInfoBuilder_BuildsPackageInfo()
    {
        var container = ContainerFactory.Create();
        var recipient = new RecipientInfo("a@b.c", "A");
        // WithRecipients and WithTags append across calls and ignore null, so two identical
        // recipients give a list of two and the null tag call keeps the single tag.
        var info = new PackageInfoBuilder(container, new MediaProperties(), new Account())
            .WithRecipients(new[] { recipient }).WithRecipients(new[] { recipient }).WithRecipients(null)
            .WithTags(new[] { "t1" }).WithTags(null)
            .WithApplication(DEMApplication.Outlook)
            .WithContainerFile("c.switch")
            .Build();

        Assert.Same(container, info.Container);
        Assert.Equal(2, info.Properties.RecipientList.Length);
        Assert.Equal(new[] { "t1" }, info.Properties.TagList);
        Assert.Equal(DEMApplication.Outlook, info.Application);
        Assert.Equal("c.switch", info.ContainerFile);
    }

    [Fact]
    public void PackageInfoBuilder_NullsBecomeDefaults()
    {
        // Null arguments fall back to defaults: a generated data exchange mechanism and media id,
        // an empty container file name, and an empty tag list when no tags were given.
        var info = new PackageInfoBuilder(ContainerFactory.Create(), new MediaProperties(), new Account())
            .WithDataExchangeMechanism(null).WithContainerFile(null).WithMediaId(null).Build();

        Assert.NotNull(info.DataExchangeMechanism);
        Assert.NotNull(info.MediaId);
        Assert.Equal(string.Empty, info.ContainerFile);
        Assert.Empty(info.Properties.TagList);
    }
}
