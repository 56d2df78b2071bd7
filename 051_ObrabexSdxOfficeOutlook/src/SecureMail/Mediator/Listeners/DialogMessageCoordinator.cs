/*
 * Shows blocking dialogs from the Outlook thread by sending MediatR requests on separate STA
 * threads. While it waits, it keeps pumping the caller's dispatcher until the shared event is set.
 * Each public Show method follows the same steps: set the dialog parent to the active Outlook
 * window, replace the ManualResetEventSlim on the display handler container, build a message with
 * a fresh correlation id, start the thread, then call WaitAndHandleMessages. The bool-returning
 * methods seed the container entry for that id with false and read it back afterwards. The event
 * and parent are shared, so a second call made before the first finishes replaces the event the
 * first one waits on.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Threading;
using Autofac;
using CommonServiceLocator;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.SecureMail.Extensions;
using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Builders;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Core.Attributes;
using Obrabex.Sdx.Office.Outlook.Dialogs;
using Obrabex.Sdx.Office.Outlook.Faults;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using MediatR;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using Obrabex.Libraries.Core;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners
{
    internal sealed class DialogMessageCoordinator : IDialogMessageCoordinator
    {
        private readonly IMediator _mediator;
        private readonly IDisplayHandlerContainer _displayHandlerContainer;
        private readonly IObrabexFileReader _obrabexFileReader;
        private readonly IDialogLifetimeController _dialogLifetimeController;
        private readonly IInformationControlDataBuilder _informationControlDataBuilder;
        private readonly IFaultDescriptionArgumentsProvider _faultDescriptionArgumentsProvider;

        /// <summary>
        /// The add-in version, formatted once at construction and attached to every error dialog.
        /// </summary>
        private readonly string _clientVersion;

        public DialogMessageCoordinator(
            IMediator mediator,
            IDisplayHandlerContainer displayHandlerContainer,
            IObrabexFileReader obrabexFileReader,
            IDialogLifetimeController dialogLifetimeController,
            IInformationControlDataBuilder informationControlDataBuilder,
            IFaultDescriptionArgumentsProvider faultDescriptionArgumentsProvider)
        {
            _mediator = mediator;
            _displayHandlerContainer = displayHandlerContainer;
            _obrabexFileReader = obrabexFileReader;
            _dialogLifetimeController = dialogLifetimeController;
            _informationControlDataBuilder = informationControlDataBuilder;
            _faultDescriptionArgumentsProvider = faultDescriptionArgumentsProvider;

            _clientVersion = Internal.Utilities.GetAddinVersion().ToModernDateFormat();
        }

        /// <summary>
        /// Returns true only if something wrote true under this correlation id before the event was
        /// set. Otherwise it returns the seeded false.
        /// </summary>
        public bool ShowSendValidationPrompt(IEnumerable<Confirm> confirms, string message)
        {
            // Taken on the calling thread from the Outlook active window before the dialog thread
            // exists.
            _dialogLifetimeController.DialogParent = new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow()).Handle;
            // WaitAndHandleMessages loops until this event is set, so each dialog needs a new,
            // unsignalled one.
            _displayHandlerContainer.WaitingForMessages = new ManualResetEventSlim(false);

            var correlationId = Guid.NewGuid();

            // The title and body come from data built from the validation text, not from
            // resources.
            var informationControlData = _informationControlDataBuilder.FromSendValidation(message);

            var sendValidationMessage = SendValidationMessageBuilder.Create()
                .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                    .WithMessage(informationControlData.Message)
                    .WithTitle(informationControlData.Title)
                    .WithConfirmButton(_obrabexFileReader["WpfRequestAccessButton"])
                    .WithRejectButton(_obrabexFileReader["WpfCancel"])
                    .WithCorrelationId(correlationId))
                .WithConfirmationItems(confirms)
                .Build();
            // Seeded before the thread starts, so the final read finds a key even if no handler
            // writes one.
            _displayHandlerContainer.Container[correlationId] = false;


            // WPF windows need an STA thread. The Send task is discarded, so the end of the dialog
            // is known only through the event.
            Thread thread = new(() => _mediator.Send(sendValidationMessage)) { Name = "SendValidationThread" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // Blocks this method but keeps the caller's dispatcher processing work while the
            // dialog is open.
            WaitAndHandleMessages();

            return _displayHandlerContainer.Container[correlationId];
        }

        /// <summary>
        /// Nothing is seeded or read back here. The wrapper is put on the shared container so
        /// handlers on the dialog thread can reach it. The UTC limits are converted to local time,
        /// and a null limit stays null through ?.
        /// </summary>
        public void ShowMessageRestrictions(ISdxItemWrapper wrapper)
        {
            _dialogLifetimeController.DialogParent = new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow()).Handle;
            _displayHandlerContainer.WaitingForMessages = new ManualResetEventSlim(false);
            _displayHandlerContainer.Wrapper = wrapper;

            var correlationId = Guid.NewGuid();

            var message = MessageRestrictionsMessageBuilder.Create()
                          .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                              .WithMessage(_obrabexFileReader["MessageRestrictionsLabelNote"])
                              .WithTitle(_obrabexFileReader["MessageRestrictionsFormTitle"])
                              .WithConfirmButton(_obrabexFileReader["WpfSaveSettings"])
                              .WithRejectButton(_obrabexFileReader["WpfCancel"])
                              .WithCorrelationId(correlationId))
                          .WithNotAfterUtc(wrapper.NotAfterUtc?.ToLocalTime())
                          .WithNotBefore(wrapper.NotBeforeUtc?.ToLocalTime())
                          .Build();

            Thread thread = new(() => _mediator.Send(message)) { Name = "MessageRestrictionsThread" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            WaitAndHandleMessages();

        }

        /// <summary>
        /// Waits in 5-second slices and runs one dispatcher pass after each timeout. For example,
        /// if the event is set after 12 seconds, passes run at about 5 s and 10 s, and the third
        /// Wait returns true. If the event is already set, no pass runs.
        /// </summary>
        private void WaitAndHandleMessages()
        {
            while (!_displayHandlerContainer.WaitingForMessages.Wait(TimeSpan.FromSeconds(5)))
            {
                HandleDispatcherMessages();
            }
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        private void HandleDispatcherMessages()
        {
            // A nested frame is pushed, and a Background-priority callback ends it. Every pending
            // item of higher priority is processed first, and then control returns to the wait
            // loop.
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Setting Continue to false makes PushFrame return. Other argument types are ignored, and
        /// null only satisfies the callback's return type.
        /// </summary>
        private object ExitFrame(object arg)
        {
            if (arg is DispatcherFrame frame)
            {
                frame.Continue = false;
            }
            return null;
        }

        /// <summary>
        /// Same flow as the send-validation prompt, but with a caller-supplied confirm label.
        /// Returns what was written for the id, or false.
        /// </summary>
        public bool ShowConfirmation(string title, string warning, string buttonText)
        {
            _dialogLifetimeController.DialogParent = new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow()).Handle;
            _displayHandlerContainer.WaitingForMessages = new ManualResetEventSlim(false);

            var correlationId = Guid.NewGuid();

            var message = GeneralDisplayMessageBuilder.Create()
                .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                    .WithMessage(warning)
                    .WithTitle(title)
                    .WithConfirmButton(buttonText)
                    .WithRejectButton(_obrabexFileReader["WpfCancel"])
                    .WithCorrelationId(correlationId))
                .Build();

            _displayHandlerContainer.Container[correlationId] = false;

            Thread thread = new(() => _mediator.Send(message)) { Name = "GeneralDisplayThread" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            WaitAndHandleMessages();

            return _displayHandlerContainer.Container[correlationId];

        }

        /// <summary>
        /// A warning is a confirmation whose confirm button reads OK. It still has a Cancel button,
        /// and the bool result is passed through unchanged.
        /// </summary>
        public bool ShowWarning(string title, string warning)
        {
            return ShowConfirmation(title, warning, _obrabexFileReader["WpfOK"]);
        }

        /// <summary>
        /// Routes to the private overload with text only; the exception stays null.
        /// </summary>
        public void ShowError(string title, string error)
        {
            ShowError(title, error, null);
        }

        /// <summary>
        /// Routes to the private overload with the exception only; the message text stays null.
        /// </summary>
        public void ShowError(string title, Exception exception)
        {
            ShowError(title, null, exception);
        }

        /// <summary>
        /// Title and description come from the fault type's ErrorDialogConfigurationAttribute. If
        /// the attribute is missing, the title is null and the description falls back to the
        /// fault's Problem text.
        /// </summary>
        public void ShowFault(Fault fault)
        {
            var errorConfig = (ErrorDialogConfigurationAttribute)fault.GetType().GetCustomAttribute(typeof(ErrorDialogConfigurationAttribute));

            var title = ResolveResource(errorConfig?.Title);
            // ResolveResource returns null only for a null name, so Problem is used only when no
            // description is configured.
            var description = ResolveResource(errorConfig?.Description) ?? fault.Problem;

            // When arguments exist, the description is used as a format string. For example, "{0}
            // differs from {1}" with two arguments becomes the filled text. With None, the
            // description is shown unchanged.
            _faultDescriptionArgumentsProvider.GetArguments(fault).MatchSome(args => description = string.Format(description, args));

            ShowError(title, description);
        }

        /// <summary>
        /// Error dialogs have only a confirm button, carry the version and an optional exception,
        /// and return nothing. Their correlation id is never stored in the container.
        /// </summary>
        private void ShowError(string title, string error, Exception exception)
        {
            _dialogLifetimeController.DialogParent = new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow()).Handle;
            _displayHandlerContainer.WaitingForMessages = new ManualResetEventSlim(false);

            var message = GeneralDisplayErrorMessageBuilder.Create()
                .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                    .WithTitle(title)
                    .WithMessage(error)
                    .WithConfirmButton(_obrabexFileReader["WpfClose"])
                    .WithCorrelationId(Guid.NewGuid()))
                .WithVersion(_clientVersion)
                .WithException(exception)
                .Build();

            Thread thread = new(() => _mediator.Send(message)) { Name = "GeneralErrorThread" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            WaitAndHandleMessages();
        }

        /// <summary>
        /// Reads the policy flag through the service locator. If it is false, the method returns
        /// before the parent or the event is touched.
        /// </summary>
        public void ShowOutlookToggleWarning()
        {
            var showOutlookToggleWarning =
                (bool)ServiceLocator.Current.GetInstance<IOutlookSettings>().UseNewOutlookWarningEnabled;
            if (!showOutlookToggleWarning)
            {
                return;
            }

            _dialogLifetimeController.DialogParent = new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow()).Handle;
            _displayHandlerContainer.WaitingForMessages = new ManualResetEventSlim(false);

            // The title and body are literals rather than resource lookups, and only a dismiss
            // button is shown.
            var message = GeneralDisplayMessageBuilder.Create()
                .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                    .WithTitle("Obrabex for Outlook")
                    .WithMessage("\u200BPlease note the Obrabex COM Add-in is not supported in One Outlook for Windows. For more information, please see our KB article [here](https://support.obrabex.example/s/article/Obrabex-Compatibility-with-One-Outlook-for-Windows).")
                    .WithConfirmButton(_obrabexFileReader["WpfDismiss"])
                    .WithCorrelationId(Guid.NewGuid()))
                .Build();

            Thread thread = new(() => _mediator.Send(message)) { Name = "OutlookToggleThread" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            WaitAndHandleMessages();
        }

        /// <summary>
        /// Looks the name up in the reader. A null value, or a value starting with "$", returns the
        /// name itself, so a literal title given in the attribute is shown as it is. For example,
        /// "Sync failed" with no entry yields "Sync failed".
        /// </summary>
        private string ResolveResource(string resourceName)
        {
            if (resourceName != null)
            {
                var resource = _obrabexFileReader[resourceName];
                return resource != null && !resource.StartsWith("$") ? resource : resourceName;
            }

            return null;
        }
    }
}
