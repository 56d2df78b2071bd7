/*
 * Tests the SDX viewer's command-line check, its properties service and its temporary-folder
 * cleanup without window types. The test class stands in for the services' text source, media
 * lookup and update sink. It registers itself with FileReaderCache, echoes resource keys through
 * its indexer, returns _mediaInfo from both media calls and records the last update in _updated.
 * Each test sets _mediaInfo before calling a service and reads _updated afterwards. xUnit builds a
 * new instance for each test, so the fields start empty every time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using Obrabex.Applications.SdxViewer.Common;
using Obrabex.Applications.SdxViewer.Models;
using Obrabex.Applications.SdxViewer.Services;
using Obrabex.Applications.SdxViewer.Validators;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Xunit;

namespace Obrabex.Applications.SdxViewer.Tests
{
    // The viewer's logic without WPF types: App itself (an Application) cannot load under Mono.
    public sealed class SdxViewerTests : IObrabexFileReader, IRequireMediaInformation, IRequireUpdateProperties
    {
        private MediaInfo _mediaInfo;
        private MediaProperties _updated;

        public SdxViewerTests() => FileReaderCache.LoadAndCache(this);

        /// <summary>
        /// Any key other than "ToolsFile2" comes back unchanged, so assertions compare against
        /// resource key names. "ToolsFile2" formats a count and a plural suffix, giving "2 files"
        /// for two.
        /// </summary>
        public string this[string key] => key == "ToolsFile2" ? "{0} file{1}" : key;
        /// <summary>
        /// The arguments are ignored, so a formatted resource reads as its bare name.
        /// </summary>
        public string ReplaceWithParameters(string resourceName, params object[] arguments) => resourceName;
        public MediaInfo ProvideMediaInfo(MediaId mediaId, MediaInfoComponents components) => _mediaInfo;
        public MediaInfo UpdateProperties(MediaId id, MediaProperties properties, Guid[] requestsToDelete = null) { _updated = properties; return _mediaInfo; }

        // argv[0] is the program, argv[1] the .switch file; the first error is what the user is shown.
        [Theory]
        [InlineData(2, true, ".switch", null)]
        [InlineData(1, false, ".switch", "SdxViewerWrongNumberParamters")]
        [InlineData(3, true, ".switch", "SdxViewerWrongNumberParamters")]
        [InlineData(2, true, ".txt", "SdxViewerMustEndInSwitch")]
        [InlineData(2, false, ".SWITCH", "SdxViewerFileMustExist")]
        public void CommandLineNeedsOneExistingSwitchFile(int count, bool create, string extension, string error)
        {
            // A fresh temp name with the case's extension. The file is created only when create is
            // true, and File.Delete in finally does not throw if it was never made.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
            if (create) File.WriteAllText(file, "x");
            try
            {
                // Take keeps the program alone, the program and the file, or those two plus an
                // extra argument, according to count.
                var args = new[] { "viewer.exe", file, "extra" }.Take(count).ToArray();
                var result = new CommandLineValidator().ValidateCommandLine(args);
                Assert.Equal(error == null, result.IsValid);
                // The first error's message is the echoed resource key. ".SWITCH" passes the
                // extension check and fails only on existence, so the extension test ignores case.
                Assert.Equal(error, result.Errors.FirstOrDefault()?.ErrorMessage);
            }
            finally { File.Delete(file); }
        }

        // The properties window's model from the server's media info and the classification policy.
        [Fact]
        public void PropertiesModelIsBuiltFromMediaInfo()
        {
            // A TotalSize of 1536 gives 1536 / 1024 = 1.5 KB, and two files make Contents "1.5 KB
            // ToolsIn 2 files" from the echoed keys.
            _mediaInfo = new MediaInfo
            {
                Status = MediaStatus.Active,
                RegistrationUtc = new DateTime(2024, 3, 10, 12, 0, 0, DateTimeKind.Utc),
                Contents = new MediaContents { MediaLabel = "JD-1", FilesCount = 2, TotalSize = 1536 },
                Properties = new MediaProperties { Description = "Subject", TagList = new[] { "a", "b" }, SecurityLabelId = "l2" }
            };
            var policy = new ClassificationPolicy();
            policy.Labels.Add(new SecurityLabel { Id = "root", Name = "Org\\" , ShowInProperties = true });
            policy.Labels.Add(new SecurityLabel { Id = "l1", Name = "Org\\Public", ShowInProperties = true });
            policy.Labels.Add(new SecurityLabel { Id = "l2", Name = "Org\\Secret", ShowInProperties = false });
            // Only l1 and l2 are expected in Classification. l2 is hidden but is the media's
            // SecurityLabelId, l3 is hidden and unused, and root is left out too.
            policy.Labels.Add(new SecurityLabel { Id = "l3", Name = "Org\\Hidden", ShowInProperties = false });

            var model = new PackagePropertiesService(this, this).PackageProperties(new MediaId(), policy);

            Assert.Equal("JD-1", model.PackageLabel);
            Assert.Equal("1.5 KB ToolsIn 2 files", model.Contents);
            Assert.Equal("a; b", model.Tags);
            Assert.Equal(new[] { "l1", "l2" }, model.Classification.Select(c => c.Id));
            // The label path "Org\Secret" is shown as "Org (Secret)", and the tags are joined with
            // "; ".
            Assert.Equal("Org (Secret)", model.SelectedClassification.Name);
            Assert.Equal(new[] { "Active", "Pending" }, model.Status.Select(s => s.Key));
            Assert.Equal("MediaStatusActive", model.SelectedStatus.Value);

            // Without media info the service returns null instead of a model.
            _mediaInfo = null;
            Assert.Null(new PackagePropertiesService(this, this).PackageProperties(new MediaId(), policy));
        }

        // Edited properties go to the server with the tags split and the label taken from the policy.
        [Fact]
        public void UpdatedPropertiesAreSentToTheServer()
        {
            var policy = new ClassificationPolicy();
            policy.Labels.Add(new SecurityLabel { Id = "l1", Name = "Org\\Public" });
            // Tags " a; ;b " reach the server as {"a","b"}, trimmed and with the empty entry
            // dropped. The label name is looked up in the policy by the id l1.
            var model = new PackagePropertiesModel { Subject = "New subject", Tags = " a; ;b ", SelectedClassification = new ClassificationModel("x", "", "l1") };

            new PackagePropertiesService(this, this).UpdatePackageProperties(new MediaId(), policy, model);

            Assert.Equal("New subject", _updated.Description);
            Assert.Equal(new[] { "a", "b" }, _updated.TagList);
            Assert.Equal("Org\\Public", _updated.SecurityLabelName);
        }

        // A later update whose label the policy lacks sends none of an earlier update's values.
        [Fact]
        public void LaterUpdateCarriesNoLabelOfAnEarlierOne()
        {
            var policy = new ClassificationPolicy();
            policy.Labels.Add(new SecurityLabel { Id = "l1", Name = "Org\\Public" });
            var service = new PackagePropertiesService(this, this);

            service.UpdatePackageProperties(new MediaId(), policy, new PackagePropertiesModel { Tags = "a", SelectedClassification = new ClassificationModel("x", "", "l1") });
            // With no Tags the TagList is null, and an id the policy lacks leaves both label
            // fields null.
            service.UpdatePackageProperties(new MediaId(), policy, new PackagePropertiesModel { Subject = "Second", SelectedClassification = new ClassificationModel("y", "", "l9") });

            Assert.Equal("Second", _updated.Description);
            Assert.Null(_updated.TagList);
            Assert.Null(_updated.SecurityLabelId);
            Assert.Null(_updated.SecurityLabelName);
        }

        // Exit: the attachment folder made at start is removed with its files.
        [Fact]
        public void TemporaryFolderIsRemovedOnCleanUp()
        {
            var configuration = new EnviromentConfiguration(new Common.FileAccess(), new DirectoryAccess());
            // Writing into TemporaryPath right after construction shows the folder already exists.
            // CleanUp must remove it even though it holds a file.
            File.WriteAllText(Path.Combine(configuration.TemporaryPath, "a.txt"), "x");

            configuration.CleanUp();

            Assert.False(Directory.Exists(configuration.TemporaryPath));
        }
    }
}
