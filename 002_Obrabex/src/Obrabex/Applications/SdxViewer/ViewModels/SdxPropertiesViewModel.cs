/*
 * Loads a package's properties once, when it is constructed, by passing the startup model's media
 * id and classification policy to IPackagePropertiesService. Each returned value is copied into a
 * bindable property that raises PropertyChanged. If the service returns null, every property keeps
 * its default and Title stays null. The selected classification and status have internal setters,
 * so only code in this assembly, such as the constructor, can change them.
 */
using Obrabex.Applications.SdxViewer.Context;
using Obrabex.Applications.SdxViewer.Models;
using Obrabex.Applications.SdxViewer.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace Obrabex.Applications.SdxViewer.ViewModels
{
    public sealed class SdxPropertiesViewModel : INotifyPropertyChanged
    {
        private string _packageLabel;
        private string _registeredAt;
        private string _contents;
        private string _subject;
        private string _tags;
        private string _title;
        private List<Selection> _status;
        private IEnumerable<ClassificationModel> _classification;
        private DateTime? _validFrom;
        private DateTime? _validUntil;
        private ClassificationModel _selectedClassification;
        private Selection _selectedStatus;

        internal SdxPropertiesViewModel(IStartupContext<SdxPropertiesModel> context, IPackagePropertiesService packagePropertiesService)
        {
            // The service result is kept in PackagePropertiesModel, and the constructor uses it
            // only when it is not null.
            PackagePropertiesModel = packagePropertiesService.PackageProperties(context.Model.MediaId, context.Model.ClassificationPolicy);

            if (PackagePropertiesModel != null)
            {
                PackageLabel = PackagePropertiesModel.PackageLabel;
                // The title is built from the label, so a label of A1 gives "[A1] Properties".
                Title = $"[{PackageLabel}] Properties";
                RegisteredAt = PackagePropertiesModel.RegisteredAt;
                Contents = PackagePropertiesModel.Contents;
                Subject = PackagePropertiesModel.Subject;
                Tags = PackagePropertiesModel.Tags;
                Status = PackagePropertiesModel.Status;
                Classification = PackagePropertiesModel.Classification;
                ValidFrom = PackagePropertiesModel.ValidFrom;
                ValidUntil = PackagePropertiesModel.ValidUntil;
                // The selections are assigned after Status and Classification, so bound selectors
                // already have their item lists when the selected item arrives.
                SelectedStatus = PackagePropertiesModel.SelectedStatus;
                SelectedClassification = PackagePropertiesModel.SelectedClassification;
            }
        }

        public string Title { get { return _title; } set { _title = value; OnPropertyChanged(); } }

        public string PackageLabel { get { return _packageLabel; } set { _packageLabel = value; OnPropertyChanged(); } }

        public string RegisteredAt { get { return _registeredAt; } set { _registeredAt = value; OnPropertyChanged(); } }

        public string Contents { get { return _contents; } set { _contents = value; OnPropertyChanged(); } }

        public string Subject { get { return _subject; } set { _subject = value; OnPropertyChanged(); } }

        public string Tags { get { return _tags; } set { _tags = value; OnPropertyChanged(); } }

        public List<Selection> Status { get { return _status; } set { _status = value; OnPropertyChanged(); } }

        public IEnumerable<ClassificationModel> Classification { get { return _classification; } set { _classification = value; OnPropertyChanged(); } }

        public DateTime? ValidFrom { get { return _validFrom; } set { _validFrom = value; OnPropertyChanged(); } }

        public DateTime? ValidUntil { get { return _validUntil; } set { _validUntil = value; OnPropertyChanged(); } }

        /// <summary>
        /// The internal setter lets this assembly change the selection while the view can only read
        /// it.
        /// </summary>
        public ClassificationModel SelectedClassification { get { return _selectedClassification; } internal set { _selectedClassification = value; OnPropertyChanged(); } }

        public Selection SelectedStatus { get { return _selectedStatus; } internal set { _selectedStatus = value; OnPropertyChanged(); } }

        /// <summary>
        /// This auto-property raises no PropertyChanged, so bindings are not told when it is
        /// replaced after construction.
        /// </summary>
        public PackagePropertiesModel PackagePropertiesModel { get; set; }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so every setter above announces
        /// its own change.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged Members
    }
}
