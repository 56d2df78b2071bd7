using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Controls;
using Obrabex.ControlLibraries.DialogViews.Data;

namespace Obrabex.ControlLibraries.ViewHost.ViewModels
{
    /// <summary>
    /// Shows the error with the client version; either button hands the error data back.
    /// </summary>
    public sealed class ErrorDialogViewModel : ObrabexDialogViewModel<object>
    {
        private readonly IErrorDialogData _data;

        public ErrorDialogViewModel(IConfigureHost configureHost, ErrorDialog control, IErrorDialogData data, IDialogResults<object> handler)
            : base(configureHost, control, handler)
        {
            _data = data;
        }

        public string Version => _data.Version;

        protected override object Result => _data;
    }
}
