using DemInfo = Obrabex.Sdx.Office.Outlook.DataContracts.DemInfo;
namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Microsoft.Office.Interop.Outlook;
    using Obrabex.Libraries.DemProcessor.Factories;
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Dem;
    using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
    using Obrabex.Sdx.PackageProcessor;
    using Obrabex.Common.Diagnostics;
    using Obrabex.ControlLibraries.UserDialogs.Activities;
    using Obrabex.ControlLibraries.UserDialogs.Factories;
    using Obrabex.Libraries.SessionManagement;
    using Obrabex.Sdx.Container;
    using Obrabex.Sdx.Office.Outlook.Diagnostics;
    using Obrabex.Sdx.Office.Outlook.Dialogs;
    using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
    using System.Windows.Threading;
    using Obrabex.Libraries.SwitchPackager.Models;
    using Obrabex.Libraries.SwitchPackager.SwitchPackages;
    using Obrabex.Sdx.Office.Outlook.Internal;
    using Obrabex.Sdx.Office.Outlook.OperationalModes;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;

    /// <summary>
    /// The legacy (Full/Gateway operational mode) packager: builds the container for a compose item,
    /// packages it with the chosen DEM and writes the result back to the item.
    /// </summary>
    internal class SwitchOutlookPackager : IDisposable
    {
        private readonly Guid _id;
        private readonly IEsiSession _session;
        private readonly IDialogLifetimeController _dialogLifetimeController;
        private readonly IDialogService _dialogService;
        private readonly IControlService _controlService;
        private readonly ITraceSource<AddinEventIds> _trace;
        private IContainer _container;
        private readonly object _demInfo;
        private ISdxItemWrapper _wrapper;

        public SwitchOutlookPackager(Guid id, IEsiSession session, IDialogLifetimeController dialogLifetimeController)
        {
            _id = id;
            _session = session;
            _dialogLifetimeController = dialogLifetimeController;
        }

        protected SwitchOutlookPackager(IContainer container, DemInfo demInfo, Guid id, IEsiSession session, IDialogService dialogService)
            : this(id, session, null)
        {
            _container = container;
            _demInfo = demInfo;
            _dialogService = dialogService;
        }

        public SwitchOutlookPackager(IContainer container, DataContracts.DemInfo demInfo, Guid id, IEsiSession session,
            IDialogLifetimeController dialogLifetimeController, IControlService controlService, ITraceSource<AddinEventIds> trace)
            : this(id, session, dialogLifetimeController)
        {
            _container = container;
            _demInfo = demInfo;
            _controlService = controlService;
            _trace = trace;
        }

        public OutlookPackagerResult Result { get; protected set; } = OutlookPackagerResult.Continue;

        public void SetWrapper(ISdxItemWrapper wrapper)
        {
            _wrapper = wrapper;
        }

        /// <summary>
        /// Builds the container of the item's attachments (inline and .switch ones left out); each is
        /// saved into tempFolder, a large-file placeholder adds the file it stands for.
        /// </summary>
        public IContainer GetContainer(ISdxItemWrapper wrapper, string tempFolder)
        {
            var container = ContainerFactory.Create();
            container.InfoProvider = new FileSystemInfoProvider();
            Directory.CreateDirectory(tempFolder);
            var attachments = (wrapper as IAttachments)?.AttachmentsViewModel?.Attachments.ToArray() ?? new ISdxAttachmentWrapper[0];
            foreach (var attachment in attachments.Where(a => !a.IsInlineAttachment() && !a.IsSwitchAttachment()))
            {
                var path = attachment.IsBackingFile() ? attachment.GetOriginalFileLocation() : Path.Combine(tempFolder, Guid.NewGuid().ToString("N") + Path.GetExtension(attachment.FileName));
                if (!attachment.IsBackingFile())
                {
                    attachment.SaveAsFile(path);
                }

                var file = new FileInfo(path);
                var node = container.Root.CreateFile(attachment.IsBackingFile() ? file.Name : attachment.DisplayName, true);
                node.LengthUncompressed = file.Length;
                node.Extra = SourceFileInfo.Create(file.FullName).ToArray();
                node.AddStream(null, file.FullName, container.DefaultContentsAlgorithm);
            }

            return _container = container;
        }

        /// <summary>The DLP/DEM selection input for the wrapped item and its last built container.</summary>
        public DEMSelectionParameters CreateDemSelectionParameters(IEnumerable<string> recipients, RecipientExpansionState expansionState)
        {
            var model = new PackagePropertiesModelBuilder().Create(recipients, SdxItemWrapperAbstraction.CreateForWrapper(_wrapper), expansionState);
            var scoreCalculator = CommonServiceLocator.ServiceLocator.Current.GetInstance<IScoreCalculatorFactory>().Create();
            var policyInformation = CommonServiceLocator.ServiceLocator.Current.GetInstance<Obrabex.Libraries.SessionRequirements.IRequirePolicyInformation>();
            return new ParametersConfigurationFactory(policyInformation).CreateDemSelectionParameters(model, _container, scoreCalculator, null);
        }

        /// <summary>
        /// Packages the item through its compose context's send pipeline (DLP, package, body and headers),
        /// the one the newer modes run; a cancelled or failed pipeline cancels the send.
        /// </summary>
        public void Create(ISdxItemWrapper wrapper, Dispatcher dispatcher, ITaskHardDelete hardDelete)
        {
            SetWrapper(wrapper);
            var context = (wrapper as Wrappers.SdxMailItemWrapper)?.MailContext;
            Result = context == null
                ? OutlookPackagerResult.Cancel
                : context.SendMail().Match(success => OutlookPackagerResult.Continue, cancel => OutlookPackagerResult.Cancel);
        }

        /// <summary>The package info for the chosen DEM, the container and the recipients, with the item's time limits.</summary>
        public IPackageInfo GetPackageInfo(ISdxItemWrapper wrapper, DemInfo demInfo, IContainer container, DataContracts.Recipient[] recipients, string tempFolder)
        {
            var plan = new PackageInfoCreationPlan(new DlpResponse(demInfo.ActiveDemInfo, demInfo.Mechanism), container,
                new UserChosenMailProperties(recipients.ToRecipientInfo(),
                    new MediaRestrictionProperties(DateTime.UtcNow, wrapper.NotBeforeUtc, wrapper.NotAfterUtc, wrapper.Subject)));
            return CommonServiceLocator.ServiceLocator.Current.GetInstance<IPackageInfoFactory>().Create(_id == Guid.Empty ? Guid.NewGuid() : _id, plan);
        }

        /// <summary>Brings the item's own view up to the applied label: its Outlook category.</summary>
        public void UpdateInnerViews(IPackageInfo packageInfo, ISdxItemWrapper wrapper)
        {
            var policy = CommonServiceLocator.ServiceLocator.Current.GetInstance<Obrabex.Libraries.SessionRequirements.IRequireClassificationPolicy>();
            ItemCategories.SetSwitchLabelCategory(policy.ProvideClassificationPolicy(), SdxItemWrapperAbstraction.CreateForWrapper(wrapper));
        }

        /// <summary>Body and attachment DEMs package HTML or plain text; a rich text item is switched to HTML.</summary>
        public static void EnsureSupportedInnerFormat(ISdxItemWrapper wrapper)
        {
            if (wrapper.BodyFormat == OlBodyFormat.olFormatRichText)
            {
                wrapper.BodyFormat = OlBodyFormat.olFormatHTML;
            }
        }

        public void Dispose()
        {
            (_container as IDisposable)?.Dispose();
            _wrapper = null;
        }
    }
}
