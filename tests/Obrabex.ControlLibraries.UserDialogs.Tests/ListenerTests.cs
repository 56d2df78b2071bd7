/*
 * Tests check that the UserDialogs listeners route each mediator message to one method of the
 * dialog obtained from IDialogLifetimeController, and that they publish the expected "presented"
 * notification. Message builds a message for each kind string, varying whether DLP matches and
 * drop-down items are present, because those choose the dialog form. Dialogs registers the
 * listener types with Autofac and MediatR. The routing test adds FakeController, a contravariant
 * source and Recorder, then publishes or sends the message. FakeDialog records each call, prefixed
 * by the controller property that handed it out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Features.Variance;
using MediatR;
using Obrabex.ControlLibraries.UserDialogs;
using Obrabex.ControlLibraries.UserDialogs.Extensions.DependencyInjection;
using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Builders;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using Xunit;

namespace Obrabex.ControlLibraries.UserDialogs.Tests
{
    public class ListenerTests
    {
        /// <summary>
        /// With matches set, the builder gets one DlpMatch; without, it gets null.
        /// </summary>
        private static DialogCommonMessageBuilder Common(bool matches) => DialogCommonMessageBuilder.Create()
            .WithTitle("t").WithOkButton("OK")
            .WithMatches(matches ? new[] { new DlpMatch { Match = "4111" } } : null);

        /// <summary>
        /// Returns one item with id "1", or null, so a message can be built with or without
        /// drop-down choices.
        /// </summary>
        private static DropDownItem[] Items(bool any) =>
            any ? new[] { DropDownItemBuilder.Create().WithId("1").WithName("Secret").Build() } : null;

        /// <summary>
        /// Maps a kind name to a built message; an unknown name throws ArgumentException.
        /// </summary>
        private static object Message(string kind) => kind switch
        {
            "security-both" => DlpSecurityMessageBuilder.Create().WithCommonBuilder(Common(true)).WithDropDownItems("1", Items(true)).Build(),
            "security-dropdown" => DlpSecurityMessageBuilder.Create().WithCommonBuilder(Common(false)).WithDropDownItems("1", Items(true)).Build(),
            "security-none" => DlpSecurityMessageBuilder.Create().WithCommonBuilder(Common(true)).WithDropDownItems("1", Items(false)).Build(),
            "question-matches" => DlpQuestionMessageBuilder.Create().WithCommonBuilder(Common(true)).Build(),
            "question" => DlpQuestionMessageBuilder.Create().WithCommonBuilder(Common(false)).Build(),
            "tag-dropdown" => DlpTagRequestMessageBuilder.Create().WithCommonBuilder(Common(false)).WithDropDownItems("1", Items(true)).Build(),
            "tag-matches" => DlpTagRequestMessageBuilder.Create().WithCommonBuilder(Common(true)).WithDropDownItems(null, null).Build(),
            "mechanism" => DlpMechanismMessageBuilder.Create().WithCommonBuilder(Common(false)).WithDropDownItems(Items(true)).Build(),
            "information" => DlpInformationMessageBuilder.Create().WithCommonBuilder(Common(false)).Build(),
            "dlp-error" => DlpErrorMessageBuilder.Create().WithCommonBuilder(Common(false)).Build(),
            "general" => GeneralDisplayMessageBuilder.Create().WithCommonBuilder(Common(false)).Build(),
            "general-error" => GeneralDisplayErrorMessageBuilder.Create().WithCommonBuilder(Common(false)).Build(),
            "rbp" => RbpConnectionWarningMessageBuilder.Create().WithCommonBuilder(Common(false)).WithSuppressCheckbox().Build(),
            "restrictions" => MessageRestrictionsMessageBuilder.Create().WithCommonBuilder(Common(false)).WithNotBefore(DateTime.UtcNow).Build(),
            "validation" => SendValidationMessageBuilder.Create().WithCommonBuilder(Common(false)).WithConfirmationItems(new[] { new Confirm { Subject = "s" } }).Build(),
            "lft" => LftDownloadMessageBuilder.Create().WithCommonBuilder(Common(false)).Build(),
            "lft-update" => LftDownloadMessageBuilder.Create().WithCommonBuilder(Common(false)).WithUpdate(true).Build(),
            "lft-completed" => LftDownloadCompletedMessageBuilder.Create().WithCommonBuilder(Common(false)).WithFilePath("a.txt").Build(),
            "lft-error" => LftErrorMessageBuilder.Create().WithCommonBuilder(Common(false)).Build(),
            "complete" => new DlpInteractionCompleteMessage(),
            _ => throw new ArgumentException(kind)
        };

        // Mono has no WPF, so the scan in AddUserDialogs cannot load the window types here; this registers the
        // part's listeners the same way (AsImplementedInterfaces, single instances, MediatR).
        private static ContainerBuilder Dialogs()
        {
            Type[] types;
            try
            {
                // GetTypes throws ReflectionTypeLoadException when some types in the assembly
                // cannot be loaded.
                types = typeof(IObrabexDialog).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // e.Types holds the types that did load, with null entries for the rest; that is
                // why the filter below uses t?.Namespace.
                types = e.Types;
            }

            var builder = new ContainerBuilder();
            // Keeps only types in the listeners' namespace and registers each as a single instance
            // under every interface it implements.
            builder.RegisterTypes(types.Where(t => t?.Namespace == typeof(Listeners.DlpSecurityMessageListener).Namespace).ToArray())
                .AsImplementedInterfaces().SingleInstance();
            // MediatR finds handlers through this delegate. The lambda resolves IComponentContext
            // instead of capturing c, because the context Autofac passes to a registration lambda
            // is only valid during that resolve.
            builder.Register<ServiceFactory>(c => { var context = c.Resolve<IComponentContext>(); return context.Resolve; });
            builder.RegisterType<MediatR.Mediator>().As<IMediator>();
            return builder;
        }

        [Fact]
        public void AddUserDialogs_RegistersWithoutThrowing()
        {
            var builder = new ContainerBuilder();
            // AddUserDialogs returns the same builder so calls can be chained; the test checks
            // only that it returns and does not throw.
            Assert.Same(builder, builder.AddUserDialogs());
        }

        [Theory]
        [InlineData("security-both", "Dlp.AsClassificationAndMatches", "SecurityDialogPresentedMessage")]
        [InlineData("security-dropdown", "Dlp.AsClassificationSelection", "SecurityDialogPresentedMessage")]
        [InlineData("security-none", "Dlp.AsMatchesConfirmation:DlpSecurityMessage", "SecurityDialogPresentedMessage")]
        [InlineData("question-matches", "Dlp.AsQuestionAndMatchesConfirmation", "QuestionDialogPresentedMessage")]
        [InlineData("question", "Dlp.AsQuestionAndAnswerConfirmation", "QuestionDialogPresentedMessage")]
        [InlineData("tag-dropdown", "Dlp.AsTagsSelection", "TagRequestDialogPresentedMessage")]
        [InlineData("tag-matches", "Dlp.AsMatchesConfirmation:DlpTagRequestMessage", "TagRequestDialogPresentedMessage")]
        [InlineData("mechanism", "Dlp.AsMechanismSelection", "MechanismDialogPresentedMessage")]
        [InlineData("information", "Dlp.AsInformation", "DlpInformationDialogPresentedMessage")]
        [InlineData("dlp-error", "Dlp.AsError:DlpErrorMessage", "DlpErrorDialogPresentedMessage")]
        [InlineData("general", "Info.AsConfirmation", "GeneralDisplayDialogPresentedMessage")]
        [InlineData("general-error", "Info.AsError:GeneralDisplayErrorMessage", "GeneralDisplayErrorDialogPresentedMessage")]
        [InlineData("rbp", "Dlp.AsRbpConnectionWarning", "RbpConnectionWarningDialogPresentedMessage")]
        [InlineData("restrictions", "Info.AsMessageRestriction", "MessageRestrictionsDialogPresentedMessage")]
        [InlineData("validation", "Info.AsMessageValidation", "SendValidationDialogPresentedMessage")]
        [InlineData("lft", "Info.AsLftDownload", "")]
        [InlineData("lft-update", "Info.UpdateLftDownload", "")]
        [InlineData("lft-completed", "Info.AsLftCompleted", "")]
        [InlineData("lft-error", "Info.AsLftError", "")]
        [InlineData("complete", "Close:True", "")]
        public async Task AddUserDialogs_RoutesEachMessageToItsDialog(string kind, string expectedCall, string presented)
        {
            // expectedCall is the single entry FakeDialog should record, e.g. "security-none" has
            // matches but no items and yields "Dlp.AsMatchesConfirmation:DlpSecurityMessage".
            var controller = new FakeController();
            var seen = new List<string>();
            var builder = Dialogs();
            builder.RegisterInstance(controller).As<IDialogLifetimeController>();
            // Lets Recorder, registered for INotificationHandler<INotification>, be resolved for
            // each concrete notification type, so it sees every notification the listeners
            // publish.
            builder.RegisterSource(new ContravariantRegistrationSource());
            builder.RegisterInstance(new Recorder(seen)).As<INotificationHandler<INotification>>();
            using (var container = builder.Build())
            {
                var mediator = container.Resolve<IMediator>();
                var message = Message(kind);
                // Notifications are published; any other message is sent as an IRequest<bool>, and
                // its handler must answer true.
                if (message is INotification notification)
                {
                    await mediator.Publish(notification);
                }
                else
                {
                    Assert.True(await mediator.Send((IRequest<bool>)message));
                }
            }

            // Exactly one call must reach the dialog or the controller; a second or missing call
            // fails the comparison.
            Assert.Equal(new[] { expectedCall }, controller.Dialog.Calls);
            // For the LFT and complete rows presented is empty, so no notification name is looked
            // for.
            Assert.Equal(presented != "", seen.Contains(presented));
        }

        [Fact]
        public void CommonBuilder_ShowsOnlyButtonsAndPanelThatHaveText()
        {
            var message = GeneralDisplayMessageBuilder.Create()
                .WithCommonBuilder(DialogCommonMessageBuilder.Create().WithConfirmButton("Yes").WithRejectButton(null).WithTitle("t"))
                .Build();

            Assert.True(message.Buttons.ShowConfirm);
            Assert.False(message.Buttons.ShowReject || message.Buttons.ShowOk || message.Buttons.ShowCancel);
            Assert.False(message.InfoPanel.ShowMessage);
        }

        /// <summary>
        /// Collects the type name of every notification it handles into the list shared with the
        /// test.
        /// </summary>
        private sealed class Recorder : INotificationHandler<INotification>
        {
            private readonly List<string> _seen;

            public Recorder(List<string> seen) => _seen = seen;

            public Task Handle(INotification notification, CancellationToken cancellationToken)
            {
                _seen.Add(notification.GetType().Name);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Both dialog properties return the same FakeDialog after setting its prefix, so each
        /// recorded name shows which property the listener used. Close writes into the same call
        /// list.
        /// </summary>
        private sealed class FakeController : IDialogLifetimeController
        {
            public FakeDialog Dialog { get; } = new FakeDialog();
            public IObrabexDialog DlpInstance => Dialog.As("Dlp.");
            public IObrabexDialog InformationInstance => Dialog.As("Info.");
            public IntPtr DialogParent { get; set; }
            public ICanHideWindow WindowToHide { get; set; }
            public void Activate() { }
            public void Close(bool closedByMessage) => Dialog.Calls.Add("Close:" + closedByMessage);
        }

        /// <summary>
        /// Only overloaded methods pass their message to Add, so the recorded name tells the two
        /// AsMatchesConfirmation and two AsError overloads apart.
        /// </summary>
        private sealed class FakeDialog : IObrabexDialog
        {
            private string _prefix = "";
            public List<string> Calls { get; } = new List<string>();
            public FakeDialog As(string prefix) { _prefix = prefix; return this; }
            /// <summary>
            /// Builds prefix + method name, plus ":" and the argument's type name when an argument
            /// is given, e.g. "Info.AsError:GeneralDisplayErrorMessage".
            /// </summary>
            private void Add(string name, object arg = null) => Calls.Add(_prefix + name + (arg == null ? "" : ":" + arg.GetType().Name));
            public void AsClassificationSelection(DlpSecurityMessage m) => Add(nameof(AsClassificationSelection));
            public void AsClassificationAndMatches(DlpSecurityMessage m) => Add(nameof(AsClassificationAndMatches));
            public void AsMatchesConfirmation(DlpSecurityMessage m) => Add(nameof(AsMatchesConfirmation), m);
            public void AsQuestionAndAnswerConfirmation(DlpQuestionMessage m) => Add(nameof(AsQuestionAndAnswerConfirmation));
            public void AsQuestionAndMatchesConfirmation(DlpQuestionMessage m) => Add(nameof(AsQuestionAndMatchesConfirmation));
            public void AsMatchesConfirmation(DlpTagRequestMessage m) => Add(nameof(AsMatchesConfirmation), m);
            public void AsTagsSelection(DlpTagRequestMessage m) => Add(nameof(AsTagsSelection));
            public void AsMechanismSelection(DlpMechanismMessage m) => Add(nameof(AsMechanismSelection));
            public void AsInformation(DlpInformationMessage m) => Add(nameof(AsInformation));
            public void AsError(DlpErrorMessage m) => Add(nameof(AsError), m);
            public void AsError(GeneralDisplayErrorMessage m) => Add(nameof(AsError), m);
            public void AsLftError(LftErrorMessage m) => Add(nameof(AsLftError));
            public void AsConfirmation(GeneralDisplayMessage m) => Add(nameof(AsConfirmation));
            public void AsRbpConnectionWarning(RbpConnectionWarningMessage m) => Add(nameof(AsRbpConnectionWarning));
            public void AsMessageRestriction(MessageRestrictionsMessage m) => Add(nameof(AsMessageRestriction));
            public void AsMessageValidation(SendValidationMessage m) => Add(nameof(AsMessageValidation));
            public void AsLftDownload(LftDownloadMessage m) => Add(nameof(AsLftDownload));
            public void AsLftCompleted(LftDownloadCompletedMessage m) => Add(nameof(AsLftCompleted));
            public void UpdateLftDownload(LftDownloadMessage m) => Add(nameof(UpdateLftDownload));
            public void LftConfirmCancel(LftDownloadCancelMessage m) => Add(nameof(LftConfirmCancel));
            public void CloseDialog(bool closedByMessage = true) => Add(nameof(CloseDialog));
            public bool IsVisible() => true;
            public IObrabexDialog ConfigureForDlpDialog() => this;
            public IObrabexDialog ConfigureForInformationDialog() => this;
            public Action PromptShown { get; set; }
            public Action PromptClosing { get; set; }
        }
    }
}
