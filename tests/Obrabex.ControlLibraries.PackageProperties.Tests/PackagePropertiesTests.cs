/*
 * Tests for package properties. The service resolved from the container turns MediaInfo and the
 * classification policy into a properties tab model. It lists files from the container bytes
 * stored in Contents.FileInfo and fetches media info with its contents. The view model tracks
 * edits against the loaded state and saves them in server form. Session records the components
 * asked for and the properties saved, and serves a fixed policy. Keys gives the writer and reader
 * of a container the same key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using Obrabex.Common.Crypto;
using Obrabex.ControlLibraries.DynamicTextControl.Extensions.DependencyInjection;
using Obrabex.ControlLibraries.PackageProperties.Extensions.DependencyInjection;
using Obrabex.ControlLibraries.PackageProperties.Models.PropertiesTab;
using Obrabex.ControlLibraries.PackageProperties.Services;
using Obrabex.ControlLibraries.PackageProperties.ViewModels;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;
using IContainer = Obrabex.Sdx.Container.IContainer;
using Xunit;

namespace Obrabex.ControlLibraries.PackageProperties.Tests
{
    public class PackagePropertiesTests
    {
        /// <summary>
        /// Both calls return Media. The policy holds a root label ending in a backslash, one label
        /// shown in properties, one without the flag and one explicitly hidden.
        /// </summary>
        private sealed class Session : IRequireMediaInformation, IRequireUpdateProperties, IRequireClassificationPolicy
        {
            public MediaInfo Media;
            public MediaInfoComponents AskedFor;
            public MediaProperties Saved;
            public MediaInfo ProvideMediaInfo(MediaId mediaId, MediaInfoComponents components) { AskedFor = components; return Media; }
            public MediaInfo UpdateProperties(MediaId id, MediaProperties properties, Guid[] requestsToDelete = null) { Saved = properties; return Media; }
            public ClassificationPolicy ProvideClassificationPolicy() => new ClassificationPolicy
            {
                Labels = new List<SecurityLabel>
                {
                    new SecurityLabel { Id = "root", Name = @"Public\" },
                    new SecurityLabel { Id = "p", Name = @"Public\General", ShowInProperties = true },
                    new SecurityLabel { Id = "h", Name = "Hidden" },
                    new SecurityLabel { Id = "s", Name = "Secret", ShowInProperties = false },
                }
            };
        }

        private sealed class Keys : IKeyRetrieval
        {
            /// <summary>
            /// Static, so every Keys instance in a run hands out copies of one random key and the
            /// reading container can decrypt what the writing one wrote.
            /// </summary>
            private static readonly Secret Key = Secret.FromRandomBytes(32);
            public Secret GetDataKey(IContainer c, KeyOperation o, EncryptionAlgorithmId a, IStreamInfo s) => Key.Copy();
            public Secret GetHeaderKey(IContainer c, KeyOperation o, EncryptionAlgorithmId a, TransactionHeader t) => Key.Copy();
        }

        private static IPackagePropertiesService Service(Session session)
        {
            var builder = new ContainerBuilder();
            builder.AddDynamicTextControl();
            builder.AddPackageProperties();
            // One instance serves all three session interfaces the service needs.
            builder.RegisterInstance(session).As<IRequireMediaInformation, IRequireUpdateProperties, IRequireClassificationPolicy>();
            return builder.Build().Resolve<IPackagePropertiesService>();
        }

        /// <summary>
        /// The label id "s" points at the label with ShowInProperties false; NotBeforeUtc is set
        /// and NotAfterUtc is not.
        /// </summary>
        private static MediaInfo Media(string status = "Active") => new MediaInfo
        {
            Status = (MediaStatus)Enum.Parse(typeof(MediaStatus), status),
            RegistrationUtc = new DateTime(2024, 3, 5, 14, 7, 9, DateTimeKind.Utc),
            Contents = new MediaContents { MediaLabel = "JD-240305-140709" },
            Properties = new MediaProperties { Description = "Plans", TagList = new[] { "a", "b" }, NotBeforeUtc = new DateTime(2024, 4, 1, 0, 0, 0, DateTimeKind.Utc), SecurityLabelId = "s" }
        };

        [Fact]
        public void Properties_tab_is_built_from_the_media_info_and_the_policy()
        {
            var tab = Service(new Session()).PopulatePropertiesTabModel(Media());

            Assert.Equal("JD-240305-140709", tab.PackageLabel);
            Assert.Equal("Plans", tab.Subject);
            // TagList items are joined with "; ".
            Assert.Equal("a; b", tab.Tags);
            // ValidFrom is enabled because NotBeforeUtc is set, and ValidUntil is not because
            // NotAfterUtc is absent.
            Assert.True(tab.ValidFromEnabled);
            Assert.False(tab.ValidUntilEnabled);
            // Root and hidden labels are left out, but the package's own label stays.
            Assert.Equal(new[] { "Public (General)", "Secret" }, tab.Classification.Select(x => x.Name));
            Assert.Equal("s", tab.SelectedClassification.Id);
            Assert.Equal(new[] { "Submitted", "Completed", "Active" }, tab.Status.Select(x => x.Key));
            Assert.Equal("Active", tab.SelectedStatus.Value);
        }

        [Theory]
        [InlineData("Submitted", 2)]
        [InlineData("Expired", 3)]
        public void Current_status_is_added_only_when_not_offered_already(string status, int count)
        {
            // The current status is counted once. Submitted is already offered, giving 2, while
            // Expired is appended, giving 3.
            var tab = Service(new Session()).PopulatePropertiesTabModel(Media(status));

            Assert.Equal(count, tab.Status.Count());
            Assert.Equal(status, tab.SelectedStatus.Key);
        }

        [Fact]
        public void Without_media_info_or_policy_the_tab_is_empty()
        {
            Assert.Null(Service(new Session()).PopulatePropertiesTabModel(null));
            // With a null policy, Build still returns a model, with PackageLabel left null.
            Assert.Null(new Builders.PropertiesModelBuilder().Build(Media(), null).PackageLabel);
        }

        [Fact]
        public void File_list_comes_from_the_package_directory_without_the_message_body_or_folders()
        {
            // The package holds a message body, a top-level file of 1500 bytes and a file inside a
            // folder, all serialized to bytes that become FileInfo.
            var written = ContainerFactory.Create();
            written.KeyRetrieval = new Keys();
            var alg = written.DefaultContentsAlgorithm;
            written.Root.CreateFile("MessageBody.eml", true).AddStream(null, new byte[10], alg);
            written.Root.CreateFile("plan.docx", true).AddStream(null, new byte[1500], alg);
            written.Root.CreateSubdirectory("docs", null).CreateFile("a.txt", true).AddStream(null, new byte[3], alg);
            var bytes = new MemoryStream();
            written.Write(null, bytes, ContainerWriteOptions.Default);
            var media = Media();
            media.Contents.FileInfo = bytes.ToArray();
            // A separate container reads the bytes using the same key.
            var reader = ContainerFactory.Create();
            reader.KeyRetrieval = new Keys();

            var files = Service(new Session()).PopulateFileModels(media, reader).ToList();

            var file = Assert.Single(files);
            Assert.Equal("plan.docx", file.Name);
            // Size is the stream's byte count.
            Assert.Equal(1500, file.Size);
            // Media() sets no FileInfo, which yields an empty list.
            Assert.Empty(Service(new Session()).PopulateFileModels(Media(), reader));
        }

        [Fact]
        public void Media_info_is_asked_for_with_its_contents()
        {
            var session = new Session { Media = Media() };

            Assert.Same(session.Media, Service(session).ProvideMediaInfo(new MediaId { MediaGuid = Guid.NewGuid() }));
            // The media info must be requested with Contents, which carries the file list.
            Assert.Equal(MediaInfoComponents.Contents, session.AskedFor);
        }

        [Fact]
        public void Edited_properties_are_detected_and_saved_in_server_form()
        {
            var session = new Session { Media = Media() };
            var model = new PackagePropertiesViewModel(Service(session), new MediaId { MediaGuid = Guid.NewGuid() });
            // Right after loading, nothing counts as changed.
            Assert.False(model.HasChanges);

            model.Properties.ValidFrom = model.Properties.ValidFrom.AddDays(1);
            // Spaces and empty items between semicolons must be dropped on save, leaving ["x",
            // "y"].
            model.Properties.Tags = " x ;; y;";
            Assert.True(model.HasChanges);
            model.Save();

            // Saving makes the saved state the new baseline.
            Assert.False(model.HasChanges);
            Assert.Equal(new[] { "x", "y" }, session.Saved.TagList);
            // 2024-04-01 plus one day gives 2024-04-02 at midnight, still of kind Utc.
            Assert.Equal(new DateTime(2024, 4, 2, 0, 0, 0, DateTimeKind.Utc), session.Saved.NotBeforeUtc);
            Assert.Equal(DateTimeKind.Utc, session.Saved.NotBeforeUtc.Value.Kind);
            // ValidUntil stays disabled, so no end date is sent.
            Assert.Null(session.Saved.NotAfterUtc);
            // The hidden label the package already had is kept.
            Assert.Equal("s", session.Saved.SecurityLabelId);
        }

        [Theory]
        [InlineData(true, 1, false)]
        [InlineData(false, 1, true)]
        [InlineData(true, 0, true)]
        public void A_date_counts_as_a_change_only_while_enabled(bool enabled, int addDays, bool equal)
        {
            // Cases: enabled with one day added differs; disabled ignores the date and stays
            // equal; enabled with no change stays equal.
            var original = new PropertiesTabModel("l", "r", "s", "t", new DateTime(2024, 1, 1), null) { ValidFromEnabled = enabled };
            var copy = new PropertiesTabModel(original);
            copy.ValidFrom = copy.ValidFrom.AddDays(addDays);

            Assert.Equal(equal, original.Equals(copy));
            if (equal)
            {
                // Equal models must also give equal hash codes.
                Assert.Equal(original.GetHashCode(), copy.GetHashCode());
            }
        }
    }
}
