using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Controls;

namespace Obrabex.ControlLibraries.ViewHost.ViewModels
{
    /// <summary>
    /// What ObrabexDialog binds to: the hosted prompt, its host settings and the OK/Cancel commands.
    /// </summary>
    public abstract class ObrabexDialogViewModel : ViewModelBase
    {
        protected ObrabexDialogViewModel(IConfigureHost configureHost, ObrabexControl control)
        {
            ConfigureHost = configureHost;
            Control = control;
            OkCommand = new RelayCommand(Ok, CanOk);
            CancelCommand = new RelayCommand(Cancel);
        }

        public IConfigureHost ConfigureHost { get; }

        /// <summary>
        /// The hosted prompt control, held as object so the view model loads where WPF does not.
        /// </summary>
        public object Control { get; }

        public RelayCommand OkCommand { get; }

        public RelayCommand CancelCommand { get; }

        protected abstract void Ok();

        protected abstract void Cancel();

        protected virtual bool CanOk() => true;
    }

    /// <summary>
    /// OK hands Result to the handler's OkClick, Cancel hands CancelResult to its CancelClick.
    /// </summary>
    public abstract class ObrabexDialogViewModel<T> : ObrabexDialogViewModel
    {
        private readonly IDialogResults<T> _handler;

        protected ObrabexDialogViewModel(IConfigureHost configureHost, ObrabexControl control, IDialogResults<T> handler)
            : base(configureHost, control)
        {
            _handler = handler;
        }

        protected abstract T Result { get; }

        protected virtual T CancelResult => Result;

        protected override void Ok() => _handler.OkClick(Result);

        protected override void Cancel() => _handler.CancelClick(CancelResult);
    }
}
