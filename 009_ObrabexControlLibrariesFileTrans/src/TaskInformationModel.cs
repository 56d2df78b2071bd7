/*
 * Holds the displayed state of one file-transfer task and raises PropertyChanged whenever a
 * notifying property's value actually changes, so a bound view can refresh. Each notifying setter
 * compares the new value with its backing field first and returns early when they are equal, so
 * repeated assignments raise no event. Id and Name are plain auto-properties and never notify.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Obrabex.ControlLibraries.FileTransferMonitor.Annotations;

namespace Obrabex.ControlLibraries.FileTransferMonitor.Models;

public sealed class TaskInformationModel : INotifyPropertyChanged
{
    private string _information;
    private double _progress;
    private bool _uploading;
    private bool _paused;
    private bool _failed;
    private bool _cancelling;
    private bool _pending;

    private string _errorInfo;

    /// <summary>
    /// Assigns through the property setters, so the equality checks run, but no handler can be
    /// attached yet, so nothing is notified. The cancelled argument sets Cancelling.
    /// </summary>
    public TaskInformationModel(Guid id, string name, string information, double progress, bool uploading, bool paused, bool failed, bool pending, bool cancelled, string errorInfo)
    {
        Id = id;
        Name = name;
        Information = information;
        Progress = progress;
        Uploading = uploading;
        Paused = paused;
        Failed = failed;
        Pending = pending;
        Cancelling = cancelled;
        ErrorInfo = errorInfo;
    }

    /// <summary>
    /// Changing Id or Name raises no PropertyChanged, so a bound view will not see later edits to
    /// them.
    /// </summary>
    public Guid Id { get; set; }
    public string Name { get; set; }

    public string ErrorInfo
    {
        get => _errorInfo;
        set
        {
            if (_errorInfo == value) { return; }

            _errorInfo = value;
            OnPropertyChanged();
        }
    }

    public string Information
    {
        get => _information;
        set
        {
            if (value == _information) { return; }
            _information = value;

            OnPropertyChanged();
        }
    }

    public double Progress
    {
        get => _progress;
        set
        {
            // double.Equals treats NaN as equal to NaN, so writing NaN over NaN raises no event,
            // whereas the == operator would report them unequal.
            if (value.Equals(_progress)) { return; }
            _progress = value;

            OnPropertyChanged();
        }
    }

    public bool Uploading
    {
        get => _uploading;
        set
        {
            if (value == _uploading) { return; }
            _uploading = value;

            OnPropertyChanged();
        }
    }

    public bool Paused
    {
        get => _paused;
        set
        {
            if (value == _paused) { return; }
            _paused = value;

            OnPropertyChanged();
        }
    }

    public bool Failed
    {
        get => _failed;
        set
        {
            if (value == _failed) { return; }
            _failed = value;

            OnPropertyChanged();
        }
    }

    public bool Cancelling
    {
        get => _cancelling;
        set
        {
            if (value == _cancelling) { return; }
            _cancelling = value;

            OnPropertyChanged();
        }
    }

    public bool Pending
    {
        get => _pending;
        set
        {
            if (value == _pending) { return; }
            _pending = value;

            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    [NotifyPropertyChangedInvocator]
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
