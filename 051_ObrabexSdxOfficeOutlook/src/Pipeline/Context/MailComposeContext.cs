/*
 * Tracks one mail compose session and the pipelines it runs: validation, GUI and background DLP
 * passes, attachment add and remove, and sending. Attachment changes run on thread-pool threads
 * under a named system mutex. If the mutex is not free within a second, the change is queued and
 * drained later by the next holder through PerformPendingAttachmentChanges. _attachmentIdMap links
 * each wrapper Guid to the id it was given in the composition container. WithFinalAttachments and
 * SendMail use that map to delete container children for attachments absent at send time.
 * WithMailItem must be called before validation or sending.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.DemProcessor.Factories;
using Obrabex.Libraries.ProtectCore.ComponentExtensions;
using Obrabex.Libraries.ProtectCore.TransferObjects;
using Obrabex.Libraries.ProtectionAbstraction.Containers;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.SwitchPackager.Abstractions;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Microsoft.Office.Interop.Outlook;
using MediatR;
using Optional;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Autofac;
using Directory = Microsoft.Office.Interop.Outlook.Folder;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context;

internal sealed class MailComposeContext : IMailComposeContext, IDisposable
{
    public IDlpPipeline BackgroundPipeline { get; }
    public IDlpPipeline GuiPipeline { get; }
    public ISendPipeline SendPipeline { get; }
    public IAttachmentPipeline AddAttachmentPipeline { get; }
    public IAttachmentPipeline RemoveAttachmentPipeline { get; }
    /// <summary>
    /// Starts null despite the initializer. ValidateForSend and SendMail read it, so WithMailItem
    /// has to run first.
    /// </summary>
    public IPipelineMailItem MailItem { get; private set; } = default!;
    public IMailCompositionContainer MailCompositionContainer { get; }

    /// <summary>
    /// Named, so every holder of this name in the session shares one lock. It is created unowned,
    /// which makes it exist before AddAttachment and RemoveAttachment call Mutex.OpenExisting on
    /// the same name.
    /// </summary>
    private Mutex _ownedSend = new(false, ObrabexDlpMutexName);
    private readonly ILifetimeScope _scope;
    /// <summary>
    /// Holds adds that could not get the mutex within one second; they are replayed by
    /// PerformPendingAttachmentChanges.
    /// </summary>
    private readonly ConcurrentBag<ISdxAttachmentWrapperAbstraction> _awaitingAddAttachments = new();
    private readonly ConcurrentBag<ISdxAttachmentWrapperAbstraction> _awaitingRemoveAttachments = new();
    private readonly object _addingAwaitingAttachments = new();
    private readonly object _removingAwaitingAttachments = new();
    /// <summary>
    /// Maps wrapper Guid to the id under which the attachment was placed in the container; filled
    /// only by ProcessAddAttachment.
    /// </summary>
    private readonly Dictionary<Guid, uint> _attachmentIdMap = new();
    private IntPtr _dialogParentHandle = IntPtr.Zero;
    private readonly IMailComposeEvents _composeEvents;
    private const string ObrabexDlpMutexName = "ObrabexDlpMutex";
    private readonly IContextValidator _contextValidator;
    private readonly ITraceSource<AddinEventIds> _traceSource;
    /// <summary>
    /// Container ids of attachments still present at send time; entries are only added, in
    /// WithFinalAttachments.
    /// </summary>
    private readonly List<uint> _finalAttachments = new();
    #region Constructor

    public MailComposeContext(ILifetimeScope scope)
    {
        //need to ensure everything embeds with the correct machine to edition settings
        scope.Resolve<IEsiRegistry>()
            .RefreshLocalMachineSettings();

        MailCompositionContainer = new MailCompositionContainer(scope.Resolve<IContainerCreator>().CreateContainer(), scope.Resolve<IScoreCalculatorFactory>());
        // Only this pipeline is bound to the context here; the others are bound on each use with
        // WithCompositionContext.
        AddAttachmentPipeline = scope.ResolveNamed<IAttachmentPipeline>("AddAttachmentPipeline").WithCompositionContext(this);
        RemoveAttachmentPipeline = scope.ResolveNamed<IAttachmentPipeline>("RemoveAttachmentPipeline");

        GuiPipeline = scope.ResolveNamed<IDlpPipeline>("DlpGuiPipeline");
        BackgroundPipeline = scope.ResolveNamed<IDlpPipeline>("DlpBackgroundPipeline");
        SendPipeline = scope.ResolveNamed<ISendPipeline>("SendPipeline");
        _contextValidator = scope.Resolve<IContextValidator>();
        _composeEvents = scope.Resolve<IMailComposeEvents>();
        _traceSource = scope.Resolve<ITraceSource<AddinEventIds>>();
        _scope = scope;
    }

    #endregion

    public IMailComposeContext WithMailItem(IPipelineMailItem mailItem)
    {
        MailItem = mailItem;
        return this;
    }

    public IMailComposeContext WithFinalAttachments(ISdxAttachmentWrapperAbstraction[] attachments)
    {
        // A mutex is owned per thread, so the release in finally runs on the thread that waited.
        _ownedSend.WaitOne();
        try
        {
            // Queued changes are applied first so the map is complete. For example, with map {A→3,
            // B→7} and attachments [A], only 3 is recorded.
            PerformPendingAttachmentChanges();
            foreach (Guid key in _attachmentIdMap.Keys)
            {
                if (attachments.Any(x => x.Id == key))
                {
                    _finalAttachments.Add(_attachmentIdMap[key]);
                }
            }
        }
        finally
        {
            _ownedSend.ReleaseMutex();
        }

        return this;
    }

    /// <summary>
    /// The Window handle for the parent of the dialog.
    /// </summary>
    public IMailComposeContext WithDialogParent(IntPtr hWnd)
    {
        _dialogParentHandle = hWnd;
        return this;
    }

    public Result<ValidationResult> ValidateForSend()
    {
        return _contextValidator.ValidateForSend(MailItem);
    }

    public void PerformDlpGui()
    {
        // Not joined: the GUI pass runs on its own thread and this method returns at once with no
        // result.
        Thread thread = new(()=> GuiPipeline.RunDlp())
        {
            Name = "MailComposeContextThread"
        };
        thread.Start();
        
    }

    public Option<SuccessResult, CancelResult> PerformDlpBackground()
    {
        return BackgroundPipeline.WithCompositionContext(this).RunDlp();
    }

    public Option<SuccessResult, CancelResult> SendMail()
    {
        // Must precede the send pipeline so the container no longer holds attachments removed from
        // the mail.
        RemoveDeletedAttachmentsFromContainer();
        Option<SuccessResult, CancelResult> result = SendPipeline.WithDialogParent(_dialogParentHandle)
            .WithCompositionContext(this)
            .ProcessMail();

        // Runs after the send pipeline whatever its result; the transfer is passed as a callback
        // for the events object to invoke.
        _composeEvents?.SendingMail(() => MailDataTransferer.MailDataTransfer(MailItem as ISdxItemWrapperAbstraction));
        return result;
    }

    public void AddAttachment (ISdxAttachmentWrapperAbstraction attachmentWrapperAbstraction)
    {
        Mutex mutex = Mutex.OpenExisting(ObrabexDlpMutexName);
        // The mutex is waited on and released inside the same work item because release must come
        // from the owning thread.
        ThreadPool.QueueUserWorkItem(o =>
        {
            if (mutex.WaitOne(1000))
            {
                _traceSource.Trace(AddinEventIds.MutexAcquired, "AddAttachment");
                try
                {
                    ProcessAddAttachment(attachmentWrapperAbstraction);
                    PerformPendingAttachmentChanges();
                }
                finally
                {
                    mutex.ReleaseMutex();
                    _traceSource.Trace(AddinEventIds.MutexReleased, "AddAttachment");
                } 
            }
            else
            {
                // On timeout nothing is processed now; the wrapper waits in the bag until some
                // later holder of the mutex drains it.
                lock (_addingAwaitingAttachments)
                {
                    _awaitingAddAttachments.Add(attachmentWrapperAbstraction);
                }
            }
        });
    }

    public void RemoveAttachment(ISdxAttachmentWrapperAbstraction attachmentWrapperAbstraction)
    {
        // Cancelled before queuing, so a pending or queued add of the same wrapper is skipped by
        // the cancellation checks.
        attachmentWrapperAbstraction.Cancel();

        Mutex mutex = Mutex.OpenExisting(ObrabexDlpMutexName);
        ThreadPool.QueueUserWorkItem(o =>
        {
            if (mutex.WaitOne(1000))
            {
                _traceSource.Trace(AddinEventIds.MutexAcquired, "RemoveAttachment");
                try
                {
                   ProcessRemoveAttachment(attachmentWrapperAbstraction);
                    PerformPendingAttachmentChanges();
                }
                finally
                {
                    mutex.ReleaseMutex();
                    _traceSource.Trace(AddinEventIds.MutexReleased, "RemoveAttachment");
                }
            }
            else
            {
                lock (_removingAwaitingAttachments)
                {
                    _awaitingRemoveAttachments.Add(attachmentWrapperAbstraction);
                }
            }
        });
    }

    private void ProcessAddAttachment(ISdxAttachmentWrapperAbstraction attachmentWrapperAbstraction)
    {
        if (!attachmentWrapperAbstraction.IsDisposed())
        {
            if (!attachmentWrapperAbstraction.CancellationToken.IsCancellationRequested)
            {

                AddAttachmentPipeline.WithCompositionContext(this).AddAttachment(attachmentWrapperAbstraction);
                // MappedId is read after the pipeline has run, so the map stores whatever value
                // the wrapper holds at that point.
                _attachmentIdMap[attachmentWrapperAbstraction.Id] = attachmentWrapperAbstraction.MappedId;
            }
        }
    }


    /// <summary>
    /// Drains both bags until empty, adds before removes, so a queued add and remove of one
    /// attachment end with the remove. Callers hold the mutex.
    /// </summary>
    private void PerformPendingAttachmentChanges()
    {
        lock (_awaitingAddAttachments)
        {
            while (!_awaitingAddAttachments.IsEmpty)
            {
                if (_awaitingAddAttachments.TryTake(out ISdxAttachmentWrapperAbstraction attachment))
                {
                    // Skips adds whose wrapper was cancelled, for instance by RemoveAttachment,
                    // while waiting in the bag.
                    if (!attachment.CancellationToken.IsCancellationRequested)
                    {
                        ProcessAddAttachment(attachment);
                    }
                }
            }
        }
        lock (_removingAwaitingAttachments)
        {
            while (!_awaitingRemoveAttachments.IsEmpty)
            {
                if (_awaitingRemoveAttachments.TryTake(out ISdxAttachmentWrapperAbstraction attachment))
                {
                    ProcessRemoveAttachment(attachment);
                }
            }
        }
    }

    private void ProcessRemoveAttachment(ISdxAttachmentWrapperAbstraction attachment)
    {
        // Restores the id recorded at add time so the remove pipeline targets the same container
        // child. If the Guid was never added, the wrapper's own MappedId is used.
        if (_attachmentIdMap.ContainsKey(attachment.Id))
        {
            attachment.MappedId = _attachmentIdMap[attachment.Id];
        }

        RemoveAttachmentPipeline.WithCompositionContext(this).RemoveAttachment(attachment);
    }
    #region Dispose

    private bool _disposed;
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void RemoveDeletedAttachmentsFromContainer()
    {
        _ownedSend.WaitOne();
        try
        {
            PerformPendingAttachmentChanges();
            // Each mapped attachment whose container id is not in _finalAttachments is deleted.
            // With map {A→3, B→7} and final [3], child 7 is removed.
            foreach (var attachment in _attachmentIdMap)
            {
                if (!_finalAttachments.Contains(attachment.Value))
                {
                    MailCompositionContainer.Container.Root.DeleteChild(attachment.Value);
                }
            }
        }
        finally
        {
            _ownedSend.ReleaseMutex();
        }
    }

    private void Dispose(bool disposing)
    {
        if (_disposed) return;
        if (disposing)
        {
            // Disposing the scope also ends the lifetime of the pipelines and services resolved
            // from it in the constructor.
            _scope?.Dispose();
            if (MailItem is ISdxItemWrapperAbstraction item)
            {
                item.Dispose();
            }
        }

        _disposed = true;
    }

    ~MailComposeContext()
    {
        // From the finalizer, managed members are left alone and only the flag is set.
        Dispose(false);
    }

    #endregion
}
