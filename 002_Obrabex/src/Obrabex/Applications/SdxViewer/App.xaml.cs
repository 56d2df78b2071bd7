using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using Autofac;
using Obrabex.Applications.SdxViewer.Common;
using Obrabex.Applications.SdxViewer.Context;
using Obrabex.Applications.SdxViewer.ErrorCodes;
using Obrabex.Applications.SdxViewer.Mediator;
using Obrabex.Applications.SdxViewer.Mediator.Listeners.DialogListeners;
using Obrabex.Applications.SdxViewer.Messages;
using Obrabex.Applications.SdxViewer.Models;
using Obrabex.Applications.SdxViewer.Services;
using Obrabex.Applications.SdxViewer.ViewModels;
using Obrabex.Applications.SdxViewer.Views;
using Obrabex.Common.Diagnostics;
using GalaSoft.MvvmLight.Messaging;
using Obrabex.ControlLibraries.PreviewPane;
using Obrabex.ControlLibraries.PreviewPane.Contracts;
using Obrabex.ControlLibraries.PreviewPane.Controls;
using Obrabex.ControlLibraries.PreviewPane.Events;
using Obrabex.ControlLibraries.PreviewPane.Factories;
using Obrabex.ControlLibraries.PreviewPane.Interfaces;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.PreviewPane.PackageProcessor;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.Packages.ExceptionWrappers;
using Obrabex.Libraries.Packages.Extensions.DependencyInjection;
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.Libraries.Packages.Providers;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionManagement.Extensions.DependencyInjection;
using Obrabex.Sdx.ClientServer.CSLib;
using Microsoft.Win32;
using FluentValidation.Results;
using Obrabex.ControlLibraries.DynamicTextControl.Extensions.DependencyInjection;
using Obrabex.ControlLibraries.PreviewPane.Extensions.DependencyInjection;
using Obrabex.ControlLibraries.UserDialogs.Extensions.DependencyInjection;
using Obrabex.Applications.SdxViewer.Mediator.Listeners;
using Obrabex.ControlLibraries.Authentication.Extensions.DependencyInjection;
using Obrabex.Libraries.Configuration.Extensions.DependencyInjection;
using Obrabex.Libraries.Core.Extensions.DependencyInjection;
using Obrabex.Libraries.Diagnostics.Extensions.DependencyInjection;
using Obrabex.Libraries.MachineEnvironments.Extensions.DependencyInjection;
using Obrabex.libraries.OutlookDeveloperFramework.Extensions.DependencyInjection;
using Obrabex.Libraries.Registrar.Extensions.DependencyInjection;
using Obrabex.Applications.SdxViewer.Validators;
using Obrabex.Libraries.Packages.Attachments;

namespace Obrabex.Applications.SdxViewer
{
    public partial class App : Application
    {
        public App()
        {
            RegisterServices();
            RegisterMessages();
            RegisterVersion();

            AppDomain.CurrentDomain.UnhandledException += ErrorHandler;
            Exit += App_Exit;
        }

        private static IContainer Container { get; set; }

        private void RegisterVersion()
        {
            AuthServerProfile.ClientVersion = Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            Container.Resolve<IEsiSession>().EndSession();

            Container.Resolve<IMessenger>()?.Send(new CloseApplicationMessage());

            ChangeClipboardChain(_currentHandle, _clipboardViewerNext);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ServiceConnection.EnforceTlsPolicies = true;
            var args = Environment.GetCommandLineArgs();
            Container.Resolve<ITraceSource<SdxViewerEventIds>>().Trace(SdxViewerEventIds.SdxViewerStartup, "SdxViewer application started with args " + ArgsToString(args.ToList()));
            FluentValidation.Results.ValidationResult result = Container.Resolve<ICommandLineValidator>().ValidateCommandLine(args);

            if (result.IsValid)
            {
                LoadTheViewer(args);
            }
            else
            {
                InformUserAboutParamRequirements(result);
            }
        }

        private static void InformUserAboutParamRequirements(FluentValidation.Results.ValidationResult result)
        {
            if (result.Errors.Any())
            {
                var message = result.Errors.First().ErrorMessage;

                Container.Resolve<ITraceSource<SdxViewerEventIds>>().Trace(SdxViewerEventIds.UnexpectedException, "Invalid parameters supplied " + message);

                Container.Resolve<IDialogMessageCoordinator>()
                    .ShowError(FileReaderCache.ObrabexFileReader["InvalidParameter"], message);
            }

            Container.Resolve<IMessenger>().Send(new CmdLineValidationFailMessage());
        }

        private void LoadTheViewer(string[] args)
        {
            //the only way to get the paths in is via the view and dependancy injection is controlled there, therefore
            //we will have to put it in as a parameter.
            Container.Resolve<IStartupContext<SdxPreviewModel>>(ContextParameterFactory.PreviewModel(args[1]));

            var esiSession = Services.ApplicationHost.Start(Container.Resolve<IMessenger>(), Container.Resolve<IEsiSessionConfiguration>(), Container.Resolve<IEnviromentConfiguration>());

            esiSession.SessionStatusChange += () =>
            {
                if (esiSession.SessionStatus().IsSignedIn)
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (!initialised)
                        {
                            IView view = Container.ResolveNamed<IView>("SdxPreviewView");
                            view.ConfigureDependancies(ConfigurePreviewControl);
                            view.ShowDialog();
                            initialised = true;
                        }
                    });
                }
                else
                {
                    Current?.Shutdown(-1);
                }
            };
        }

        private void ConfigurePreviewControl(object control)
        {
            if (control is Obrabex.ControlLibraries.PreviewPane.Controls.PreviewPane pane)
            {
                pane.ConfigureEngine(
                    Container.Resolve<IPreviewViewModelConfigurator>(),
                    Container.Resolve<Obrabex.Libraries.SessionRequirements.IRequireClassificationPolicy>(),
                    Container.Resolve<Obrabex.Libraries.SessionRequirements.IRequireTokenInformation>());

                pane.AttachmentPath = Container.Resolve<IEnviromentConfiguration>().TemporaryPath;
                pane.OpenAttachmentFailed += PreviewPane_OpenAttachmentFailed;
                pane.SaveAttachmentFailed += PreviewPane_SaveAttachmentFailed;
            }
        }

        private bool initialised;

        private IntPtr _clipboardViewerNext;
        private IntPtr _currentHandle;
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);


        private void RegisterHook()
        {
            var handle = PresentationSource.FromVisual(MainWindow) as HwndSource;
            // Joined once: a second SetClipboardViewer (after Retry) would make the window its own next viewer.
            if (handle != null && _currentHandle == IntPtr.Zero)
            {
                handle.AddHook(WndProc);
                _currentHandle = handle.Handle;
                this._clipboardViewerNext = App.SetClipboardViewer(_currentHandle);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0308: // WM_DRAWCLIPBOARD
                    if (Clipboard.ContainsImage())
                    {
                        Clipboard.Clear();
                    }

                    SendMessage(_clipboardViewerNext, msg, wParam, lParam);
                    break;
                case 0x030D: // WM_CHANGECBCHAIN
                    if (wParam == _clipboardViewerNext)
                    {
                        _clipboardViewerNext = lParam;
                    }
                    else
                    {
                        SendMessage(_clipboardViewerNext, msg, wParam, lParam);
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        private void PreviewPane_SaveAttachmentFailed(object sender, SaveAttachmentResultEventArgs args)
        {
            Container.Resolve<IMessenger>().Send(new SaveAttachmentFailedMessage(args.Result));
        }

        private void PreviewPane_OpenAttachmentFailed(object sender, AttachmentResultEventArgs args)
        {
            Container.Resolve<IMessenger>().Send(new OpenAttachmentFailedMessage(args.Result));
        }

        private void ShowProcessAttachmentFailedDialog(IResultType result)
        {
            var message = result.Reason;

            if ((object)result == AttachmentOpenResultTypes.AttachmentNotFoundError)
            {
                message = FileReaderCache.ObrabexFileReader["AttachmentNotFoundError"];
            }
            else if ((object)result == AttachmentOpenResultTypes.TemporaryDirectoryNotSetError)
            {
                message = FileReaderCache.ObrabexFileReader["TemporaryDirectoryNotSetError"];
            }
            else if ((object)result == AttachmentOpenResultTypes.DocumentViewerPathNotFoundError)
            {
                message = FileReaderCache.ObrabexFileReader["DocumentViewerPathNotFoundError"];
            }

            Container.Resolve<IDialogMessageCoordinator>()
                .ShowWarning(FileReaderCache.ObrabexFileReader["Error"], message);
        }

        private string ArgsToString(List<string> args)
        {
            var builder = new StringBuilder("");
            args?.ForEach(x => builder.Append(x + " "));
            return builder.ToString();
        }

        private void RegisterMessages()
        {
            Container.Resolve<IMessenger>().Register<CmdLineValidationFailMessage>(this, (message) => { Current.Shutdown(-1); });

            Container.Resolve<IMessenger>().Register<ShowPropertiesMessage>(this, (message) =>
            {
                Container.Resolve<IStartupContext<SdxPropertiesModel>>(ContextParameterFactory.PropertiesModel(message.MediaId, message.ClassificationPolicy));

                var view = Container.ResolveNamed<IView>("SdxPropertiesView");

                view.ShowDialog();
            });

            Container.Resolve<IMessenger>().Register<OpenAttachmentFailedMessage>(this, (message) =>
            {
                ShowProcessAttachmentFailedDialog(message.Result);
            });

            Container.Resolve<IMessenger>().Register<SaveAttachmentFailedMessage>(this, (message) =>
            {
                ShowProcessAttachmentFailedDialog(message.Result);
            });

            Container.Resolve<IMessenger>().Register<OpenAttachmentResponseMessage>(this, (message) =>
            {
                if (message != null)
                {
                    var attachmentPath = System.IO.Path.Combine(message.CopyAttachmentInfoResponse.Directory, message.CopyAttachmentInfoResponse.AttachmentInfo.Filename);
                    var filePaths = new System.Collections.Specialized.StringCollection
                    {
                         attachmentPath
                    };
                    Clipboard.SetFileDropList(filePaths);
                }
            });

            Container.Resolve<IMessenger>().Register<CloseApplicationMessage>(this, (message) =>
            {
                Container.Resolve<IEnviromentConfiguration>().CleanUp();
                Current.Shutdown();
            });

            Container.Resolve<IMessenger>().Register<SaveAllAttachmentRequestMessage>(this, (message) =>
            {
                if (message != null)
                {
                    this.SaveAllAttachments(message.AttachmentInfoList);
                }
            });

            Container.Resolve<IMessenger>().Register<SaveAttachmentRequestMessage>(this, (message) =>
            {
                if (message != null)
                {
                    this.SaveAttachment(message.AttachmentInfo);
                }
            });

            Container.Resolve<IMessenger>().Register<SaveAdvancedPackageRequestMessage>(this, (message) =>
            {
                if (message != null)
                {
                    this.SaveAdvancedPackage(message.FileList);
                }
            });

            Container.Resolve<IMessenger>().Register<PackageDecryptedMessage>(this, (message) =>
            {
                if (message != null && message.PackageResult.OpenPackageResult.OpenPackageContext.SecureAccess)
                {
                    RegisterHook();
                }
            });
        }

        private System.Collections.Generic.IEnumerable<IAttachmentInfoResponse> BuildResponseListForAttachment(IAttachmentInfo attachmentInfo)
        {
            List<AttachmentInfoResponse> results = new List<AttachmentInfoResponse>();
            var extension = System.IO.Path.GetExtension(attachmentInfo.Filename);
            using (var saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                saveFileDialog.FileName = attachmentInfo.Filename;
                saveFileDialog.Filter = extension + " Files |*" + extension + "|All Files |*.*";
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var filePath = System.IO.Path.ChangeExtension(saveFileDialog.FileName, extension);
                    results.Add(new AttachmentInfoResponse(filePath, attachmentInfo.Id));
                }
            }

            return results;
        }

        private System.Collections.Generic.IEnumerable<IAttachmentInfoResponse> BuildResponseListForAttachments(IEnumerable<IAttachmentInfo> attachmentInfos)
        {
            List<AttachmentInfoResponse> results = new List<AttachmentInfoResponse>();
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    foreach (var attachmentInfo in attachmentInfos)
                    {
                        var filePath = System.IO.Path.Combine(folderBrowserDialog.SelectedPath, attachmentInfo.Filename);
                        if (!System.IO.File.Exists(filePath) ||
                            Container.Resolve<IDialogMessageCoordinator>().ShowWarning(FileReaderCache.ObrabexFileReader["ViewerFormConfirmReplaceTitle"],
                                FileReaderCache.ObrabexFileReader.ReplaceWithParameters("ViewerFormConfirmFileReplace1", attachmentInfo.Filename)))
                        {
                            results.Add(new AttachmentInfoResponse(filePath, attachmentInfo.Id));
                        }
                    }
                }

                return results;
            }
        }

        private void SaveAdvancedPackage(IEnumerable<IAttachmentInfo> attachmentInfos)
        {
            List<IAttachmentInfo> infosToQuery = attachmentInfos.ToList();
            var responses = BuildResponseListForAttachments(infosToQuery);
            var attachmentRequests = responses as IAttachmentInfoResponse[] ?? responses.ToArray();
            if (attachmentRequests.Any())
            {
                Container.Resolve<IMessenger>().Send(new SaveAdvancedPackageResponseMessage(attachmentRequests));
            }
        }

        private void SaveAttachment(IAttachmentInfo attachmentInfo)
        {
            var extension = System.IO.Path.GetExtension(attachmentInfo.Filename);

            using (var saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                saveFileDialog.FileName = attachmentInfo.Filename;
                saveFileDialog.Filter = extension + " Files |*" + extension + "|All Files |*.*";
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var filePath = System.IO.Path.ChangeExtension(saveFileDialog.FileName, extension);

                    Container.Resolve<IMessenger>().Send(
                        new SaveAttachmentResponseMessage(new AttachmentInfoResponse(filePath, attachmentInfo.Id)));
                }
            }
        }

        private void SaveAllAttachments(IEnumerable<IAttachmentInfo> attachmentInfos)
        {
            var attachmentRequests = BuildResponseListForAttachments(attachmentInfos).ToList();
            if (attachmentRequests.Any())
            {
                Container.Resolve<IMessenger>().Send(new SaveAllAttachmentResponseMessage(attachmentRequests));
            }
        }

        private void RegisterServices()
        {
            var builder = new ContainerBuilder();

            RegisterViews(builder);
            RegisterBootstrapped(builder);

            builder.Register(x => x.Resolve<Obrabex.Libraries.Diagnostics.Logging.ITraceFactory>().Create<SdxViewerEventIds>("Obrabex.Applications.SdxViewer")).As<ITraceSource<SdxViewerEventIds>>().SingleInstance();
            builder.RegisterType<DirectoryAccess>().As<IDirectoryAccess>().SingleInstance();
            builder.RegisterType<Common.FileAccess>().As<IFileAccess>().SingleInstance();
            builder.RegisterType<EnviromentConfiguration>().As<IEnviromentConfiguration>().SingleInstance();
            builder.RegisterType<StartupContext<SdxPreviewModel>>().As<IStartupContext<SdxPreviewModel>>().SingleInstance();
            builder.RegisterType<StartupContext<SdxPropertiesModel>>().As<IStartupContext<SdxPropertiesModel>>().SingleInstance();
            builder.RegisterType<Messenger>().As<IMessenger>().SingleInstance();
            builder.RegisterType<ProcessEngine>().As<IProcessEngine>().SingleInstance();
            builder.RegisterType<StreamFactory>().As<IStreamFactory>().SingleInstance();
            builder.RegisterType<ContainerWrapper>().As<IContainerWrapper>().SingleInstance();
            builder.RegisterType<PackagePropertiesService>().As<IPackagePropertiesService>().SingleInstance();
            builder.RegisterType<OutlookMailProvider>().As<IOutlookMailProvider>().SingleInstance();
            builder.Register(x => new SdxPreviewViewModel(x.Resolve<IStartupContext<SdxPreviewModel>>(), x.Resolve<IMessenger>(), x.Resolve<IOutlookMailProvider>()));
            builder.Register(x => new SdxPropertiesViewModel(x.Resolve<IStartupContext<SdxPropertiesModel>>(), x.Resolve<IPackagePropertiesService>()));
            builder.RegisterType<CommandLineValidator>().As<ICommandLineValidator>();
#if PACKAGES_DECRYPTION_EXCEPTION // 028 holds no DecryptionException yet; nothing resolves IDecryptionException.
            builder.RegisterType<DecryptionException>().As<IDecryptionException>().SingleInstance();
#endif
            builder.RegisterType<ExceptionWrapperFactory>().As<IExceptionWrapperFactory>().SingleInstance();
            builder.RegisterType<DialogRejectedReceiver>().As<MediatR.INotificationHandler<Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.RejectResponse>>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DialogConfirmReceiver>().As<MediatR.INotificationHandler<Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.ConfirmResponse>>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<DialogErrorReceiver>().As<MediatR.INotificationHandler<Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.ErrorResponse>>().SingleInstance();
            builder.RegisterType<DisplayHandlerContainer>().As<IDisplayHandlerContainer>().SingleInstance();
            builder.RegisterType<DialogMessageCoordinator>().As<IDialogMessageCoordinator>().SingleInstance();

            Container = builder.Build();
        }

        private static void RegisterBootstrapped(ContainerBuilder builder)
        {
            builder
                .AddAuthentication()
                .AddDynamicTextControl()
                .AddPreviewPane()
                .AddUserDialogs()
                .AddConfiguration()
                .AddCore()
                .AddDiagnostics()
                .AddMachineEnvironments()
                .AddOutlookDeveloperFramework()
                .AddPackages()
                .AddRegistrar()
                .AddSessionManagement();
        }

        private void RegisterViews(ContainerBuilder builder)
        {
            foreach (Type type in Assembly.GetAssembly(typeof(App)).GetTypes())
                if(type.GetInterfaces().Contains(typeof(IView)) && type.Name.EndsWith("View", StringComparison.Ordinal)) 
                    builder.RegisterType(type).Named<IView>(type.Name);
        }

        static void ErrorHandler(object sender, UnhandledExceptionEventArgs args)
        {
            var logger = Container.Resolve<ITraceSource<SdxViewerEventIds>>();
            Exception e = (Exception)args.ExceptionObject;
            logger.Trace(SdxViewerEventIds.UnexpectedException, "ErrorHandler caught : " + e.Message + Environment.NewLine + e.StackTrace);
            if (e.InnerException != null)
                logger.Trace(SdxViewerEventIds.UnexpectedException, "ErrorHandler innerException caught : " + e.InnerException.Message + Environment.NewLine + e.InnerException.StackTrace);

            Console.WriteLine("Runtime terminating: {0}", args.IsTerminating);
        }
    }
}
