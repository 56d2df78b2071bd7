/*
 * Holds one policy note for display: its texts, an optional question with an answer and validation
 * settings, and an error flag. Only HasErrorState raises change notification.
 * UseSystemPasswordChar is computed on each read and is true when ValidationHint or Question
 * contains "*", treating null as empty; a Question of "PIN *" gives true.
 */
using System;

namespace Obrabex.ControlLibraries.PreviewPane.ViewModels
{
    public class SdxPolicyNote : SdxBaseViewModel
    {
        public string AcceptText { get; set; }
        public string DenyText { get; set; }
        public string BodyHtml { get; set; }
        public string Question { get; set; }
        public bool IsQuestion { get; set; }
        public string Answer { get; set; }
        public string IdWithoutCookie { get; set; }
        public string ValidationPattern { get; set; }
        public string ValidationHint { get; set; }
        public string Title { get; set; }
        public bool UseSystemPasswordChar => (ValidationHint ?? string.Empty).Contains("*") || (Question ?? string.Empty).Contains("*");
        private bool _hasErrorState;
        public bool HasErrorState
        {
            get => _hasErrorState;
            set
            {
                _hasErrorState = value;
                OnPropertyChanged("HasErrorState");
            }
        }
    }
}
