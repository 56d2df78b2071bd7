/*
 * Tests for the sent-packages feature. The package service, built from the container around a
 * given Server, must hand back the search result's data unfiltered and give an empty list when
 * nothing is found. The launcher must keep one dialog open until that dialog raises DialogClosing.
 * The view model's Accept must write the callback's answer into the argument. Server records what
 * it was asked, and Dialog counts how often it was shown or brought forward.
 */
using System;
using System.Linq;
using Autofac;
using Obrabex.ControlLibraries.Dialogs.Contracts;
using Obrabex.ControlLibraries.Dialogs.ViewModels;
using Obrabex.ControlLibraries.PackageList.Extensions.DependencyInjection;
using Obrabex.ControlLibraries.PackageList.Services;
using Obrabex.ControlLibraries.PackageProperties.Contracts;
using Obrabex.ControlLibraries.PackageProperties.Services;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.Search;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Xunit;

namespace Obrabex.ControlLibraries.Dialogs.Tests
{
    public class SentPackagesTests
    {
        /// <summary>
        /// Search stores the query and flags it receives and returns whatever Result holds, so a
        /// test can check both the request and the pass-through.
        /// </summary>
        private sealed class Server : IRequirePackageSearch
        {
            public MediaSearchResult Result;
            /// <summary>
            /// Starts as a new Query rather than null, so a null after the call proves Search was
            /// called with a null query and was not simply never called.
            /// </summary>
            public Query Query = new Query();
            public MediaSearchFlags Flags;
            public MediaSearchResult Search(Query query, MediaInfoComponents components, MediaSearchFlags flags) { Query = query; Flags = flags; return Result; }
        }

        /// <summary>
        /// Show counts and marks the dialog loaded, BringIntoView counts, and CloseDialog raises
        /// DialogClosing so the launcher sees the dialog go away. ConfigureDependancies keeps only
        /// the package service so the test can compare it.
        /// </summary>
        private sealed class Dialog : ISentPackagesDialog
        {
            public bool Topmost { get; set; }
            public bool IsLoaded { get; set; }
            public int Shown, BroughtForward;
            public IPackageService PackageService;
            public void Show() { Shown++; IsLoaded = true; }
            public void BringIntoView() { BroughtForward++; }
            public void CloseDialog() => DialogClosing?.Invoke(this, null);
            public void ConfigureDependancies(IPackagePropertiesService p, IPackageService s) => PackageService = s;
            public event Func<object, object, ISentPackagesDialog> DialogClosing;
        }

        private sealed class Answer : IAcceptUserInteraction
        {
            public bool IsAccepted { get; set; }
        }

        /// <summary>
        /// Registers the package list parts plus the given Server as IRequirePackageSearch, so the
        /// resolved IPackageService searches through that instance; each call builds its own
        /// container.
        /// </summary>
        private static IPackageService PackageService(Server search)
        {
            var builder = new ContainerBuilder();
            builder.AddPackageList();
            builder.RegisterInstance(search).As<IRequirePackageSearch>();
            return builder.Build().Resolve<IPackageService>();
        }

        [Fact]
        public void SentPackagesAreTheUsersOwnUnfiltered()
        {
            var mine = new MediaInfo { Id = new MediaId { MediaGuid = Guid.NewGuid() } };
            var search = new Server { Result = new MediaSearchResult { Status = MediaSearchResultStatus.ResultFound, Data = new[] { mine } } };

            // Assert.Same demands the very instance from Data, and Single demands exactly one
            // item.
            Assert.Same(mine, PackageService(search).ProvideSentPackages().Single());
            // A null query with MediaSearchFlags.None means the user's own packages are asked for
            // with no filter.
            Assert.Null(search.Query);
            Assert.Equal(MediaSearchFlags.None, search.Flags);
        }

        [Fact]
        public void NothingFoundGivesAnEmptyList()
        {
            // NotFound leaves Data unset, and the result must still be an empty sequence.
            Assert.Empty(PackageService(new Server { Result = new MediaSearchResult { Status = MediaSearchResultStatus.NotFound } }).ProvideSentPackages());
        }

        [Fact]
        public void LauncherShowsOneDialogUntilItCloses()
        {
            var dialogs = new System.Collections.Generic.List<Dialog>();
            var packages = PackageService(new Server());
            // The factory records every dialog it creates, so the list length tells how many the
            // launcher made.
            var launcher = new DialogLauncher(null, packages, () => { var d = new Dialog(); dialogs.Add(d); return d; });

            launcher.ShowSentPackagesDialog();
            // The second call while the dialog is open must reuse it: one Show, one BringIntoView,
            // and Topmost left false.
            launcher.ShowSentPackagesDialog();
            Assert.Single(dialogs);
            Assert.Same(packages, dialogs[0].PackageService);
            Assert.Equal(1, dialogs[0].Shown);
            Assert.Equal(1, dialogs[0].BroughtForward);
            Assert.False(dialogs[0].Topmost);

            // Raising DialogClosing releases the launcher's dialog, so the next call builds and
            // shows a fresh one.
            dialogs[0].CloseDialog();
            launcher.ShowSentPackagesDialog();
            Assert.Equal(2, dialogs.Count);
            Assert.Equal(1, dialogs[1].Shown);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SaveFollowsTheUsersAnswer(bool answer)
        {
            // IsAccepted starts opposite to the answer, so the assertion passes only if Accept
            // writes it; with true it goes from false to true.
            var args = new Answer { IsAccepted = !answer };
            new SentPackagesViewModel(() => answer).Accept(args);
            Assert.Equal(answer, args.IsAccepted);
        }
    }
}
