/*
 * Keeps its own copy of the four restriction fields, taken from the data when it is built, and
 * raises change notifications through Set as the view edits them. Result builds a new
 * MessageRestriction from the current fields each time it is read. Cancel returns the instance it
 * was given, which the dialog never writes to.
 */
using System;
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Controls;
using Obrabex.ControlLibraries.DialogViews.Data;
using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.ViewHost.ViewModels
{
    /// <summary>
    /// Edits a copy of the restriction: OK hands the edited values on, Cancel the original.
    /// </summary>
    public sealed class MessageRestrictionsViewModel : ObrabexDialogViewModel<MessageRestriction>
    {
        /// <summary>
        /// Returned untouched by CancelResult, whatever the user edited.
        /// </summary>
        private readonly MessageRestriction _original;
        private bool _isNotBeforeEnabled;
        private bool _isNotAfterEnabled;
        private DateTime? _notBefore;
        private DateTime? _notAfter;

        public MessageRestrictionsViewModel(IConfigureHost configureHost, MessageRestrictionsControl control, IMessageRestrictionsData data, IDialogResults<MessageRestriction> handler)
            : base(configureHost, control, handler)
        {
            // data.MessageRestriction must not be null, because its members are read straight
            // away.
            _original = data.MessageRestriction;
            _isNotBeforeEnabled = _original.IsNotBeforeEnabled;
            _isNotAfterEnabled = _original.IsNotAfterEnabled;
            _notBefore = _original.NotBefore;
            _notAfter = _original.NotAfter;
        }

        /// <summary>
        /// Set stores the value and raises PropertyChanged only when the value differs, so bound
        /// controls refresh.
        /// </summary>
        public bool IsNotBeforeEnabled { get => _isNotBeforeEnabled; set => Set(ref _isNotBeforeEnabled, value); }

        public bool IsNotAfterEnabled { get => _isNotAfterEnabled; set => Set(ref _isNotAfterEnabled, value); }

        public DateTime? NotBefore { get => _notBefore; set => Set(ref _notBefore, value); }

        public DateTime? NotAfter { get => _notAfter; set => Set(ref _notAfter, value); }

        /// <summary>
        /// Builds a fresh object on every read. For example, NotBefore enabled with a date and
        /// NotAfter disabled gives exactly those four values, with no link to _original.
        /// </summary>
        protected override MessageRestriction Result => new MessageRestriction
        {
            IsNotBeforeEnabled = IsNotBeforeEnabled,
            IsNotAfterEnabled = IsNotAfterEnabled,
            NotBefore = NotBefore,
            NotAfter = NotAfter
        };

        protected override MessageRestriction CancelResult => _original;
    }
}
