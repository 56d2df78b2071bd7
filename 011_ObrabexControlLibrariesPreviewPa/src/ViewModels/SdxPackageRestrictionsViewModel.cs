/*
 * Holds the optional access window of a package for binding: nullable NotBefore and NotAfter dates
 * plus the FromEnabled and EnabledTo flags. Every setter stores its value and raises change
 * notification under the property's own name, even when the value is unchanged. Nothing here ties
 * the flags to the dates or checks that NotBefore comes before NotAfter.
 */
using System;
using Obrabex.ControlLibraries.DynamicTextControl;

namespace Obrabex.ControlLibraries.PreviewPane.ViewModels
{
    public class SdxPackageRestrictionsViewModel : SdxBaseViewModel
    {
        private DateTime? _dateFrom;
        private DateTime? _dateUntil;
        private bool _fromEnabled;
        private bool _enabledTo;
        public bool FromEnabled
        {
            get => _fromEnabled;
            set
            {
                _fromEnabled = value;
                OnPropertyChanged("FromEnabled");
            }
        }
        public bool EnabledTo
        {
            get => _enabledTo;
            set
            {
                _enabledTo = value;
                OnPropertyChanged("EnabledTo");
            }
        }

        public DateTime? NotBefore
        {
            get => _dateFrom;
            set
            {
                _dateFrom = value;
                OnPropertyChanged("NotBefore");
            }
        }

        public DateTime? NotAfter
        {
            get => _dateUntil;
            set
            {
                _dateUntil = value;
                OnPropertyChanged("NotAfter");
            }
        }
    }
}
