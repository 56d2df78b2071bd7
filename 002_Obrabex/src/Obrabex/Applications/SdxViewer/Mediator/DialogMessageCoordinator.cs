/*
 * Shows error and warning dialogs synchronously for a caller that needs the answer before it goes
 * on. Each call points the dialog at the main window's handle and installs a fresh unsignalled
 * event on the shared IDisplayHandlerContainer. It then builds a mediator message with a new
 * correlation id and sends it from a new STA thread. The calling thread blocks on that event,
 * pumping its own dispatcher queue every five seconds, until a response receiver sets the event.
 * ShowWarning then reads the confirmed flag that the receiver stored under its correlation id.
 */
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.PreviewPane.Extensions;
using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Builders;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System;
using System.Reflection;
using System.Security.Permissions;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Obrabex.Applications.SdxViewer.Mediator
{
    internal class DialogMessageCoordinator : IDialogMessageCoordinator
    {
        private readonly IMediator _mediator;
        private readonly IDisplayHandlerContainer _displayHandlerContainer;
        private readonly IObrabexFileReader _obrabexFileReader;
        private readonly IDialogLifetimeController _dialogLifetimeController;
        /// <summary>
        /// The executing assembly's version, formatted once at construction; only the error dialog
        /// carries it.
        /// </summary>
        private string _version;

        public DialogMessageCoordinator(IMediator mediator, IDisplayHandlerContainer displayHandlerContainer, IObrabexFileReader obrabexFileReader, IDialogLifetimeController dialogLifetimeController)
        {
            _mediator = mediator;
            _displayHandlerContainer = displayHandlerContainer;
            _obrabexFileReader = obrabexFileReader;
            _dialogLifetimeController = dialogLifetimeController;
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToModernDateFormat();
        }

        public void ShowError(string title, string description)
        {
            ConfigureDialogParent();
            // Replaced before the send thread starts so the response receivers signal this call's
            // event, not one already set by an earlier dialog.
            _displayHandlerContainer.WaitingForMessages = new ManualResetEventSlim(false);
            var generalDisplayErrorMessage = GeneralDisplayErrorMessageBuilder.Create()
                     .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                     .WithTitle(title)
                     .WithMessage(description)
                     .WithConfirmButton(_obrabexFileReader["WpfClose"])
                     .WithCorrelationId(Guid.NewGuid()))
                     .WithVersion(_version)
                     .Build();

            // Sent on a separate STA thread because WPF windows need an STA apartment, while this
            // thread stays waiting in WaitAndHandleMessages.
            var thread = new Thread(() => { _mediator.Send(generalDisplayErrorMessage); });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            WaitAndHandleMessages();
        }

        public bool ShowWarning(string title, string description)
        {
            ConfigureDialogParent();
            _displayHandlerContainer.WaitingForMessages = new ManualResetEventSlim(false);
            var correlationId = Guid.NewGuid();
            var generalDisplayMessage = GeneralDisplayMessageBuilder.Create()
                     .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                     .WithMessage(description)
                     .WithTitle(title)
                     .WithConfirmButton(_obrabexFileReader["WpfOK"])
                     .WithRejectButton(_obrabexFileReader["WpfCancel"])
                     .WithCorrelationId(correlationId))
                     .Build();

            // Seeded false before the send so that a confirm or error response, which writes true
            // under this id, cannot be overwritten afterwards; with no such response the warning
            // reports false.
            _displayHandlerContainer.Container[correlationId] = false;
            
            var thread = new Thread(() => { _mediator.Send(generalDisplayMessage); });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            WaitAndHandleMessages();
            return _displayHandlerContainer.Container[correlationId];
        }

        private void ConfigureDialogParent()
        {
            if (Application.Current.MainWindow != null)
            {
                _dialogLifetimeController.DialogParent = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            }
        }

        private void WaitAndHandleMessages()
        {
            // Each five-second timeout runs one pump pass; the loop ends once a receiver calls
            // Set.
            while (!_displayHandlerContainer.WaitingForMessages.Wait(TimeSpan.FromSeconds(5)))
            {
                HandleDispatcherMessages();
            }
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        private void HandleDispatcherMessages()
        {
            var frame = new DispatcherFrame();
            // ExitFrame is queued at Background priority, so PushFrame first runs any pending work
            // of higher priority and then returns when ExitFrame clears Continue.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private object ExitFrame(object arg)
        {
            var frame = arg as DispatcherFrame;
            if (frame != null)
            {
                frame.Continue = false;
            }

            return null;
        }
    }
}
