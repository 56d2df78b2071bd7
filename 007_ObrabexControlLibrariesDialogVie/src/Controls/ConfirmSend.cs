/*
 * Splits the items of a send confirmation into recipient, attachment and subject lists and keeps
 * ConfirmEnabled true only while every item in those lists is confirmed. The constructor fills the
 * lists and subscribes to each item's PropertyChanged, and every change re-runs that check.
 * OnApplyTemplate then hands the info panel data to the information part of the template.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Obrabex.ControlLibraries.DialogViews.Data;
using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.DialogViews.Controls
{
    public class ConfirmSend : ObrabexControl
    {

        /// <summary>
        /// The default list in this metadata, like those of the other two list properties, is one
        /// instance shared by every ConfirmSend. PopulateLists assigns new lists first, so items
        /// are never added to the shared one.
        /// </summary>
        public static readonly DependencyProperty RecipientSendListProperty =
            DependencyProperty.Register("RecipientSendList", typeof(System.Collections.Generic.List<Confirm>), typeof(ConfirmSend), new PropertyMetadata(new System.Collections.Generic.List<Confirm>()));

        public System.Collections.Generic.List<Confirm> RecipientSendList
        {
            get => (System.Collections.Generic.List<Confirm>)GetValue(RecipientSendListProperty);
            set => SetValue(RecipientSendListProperty, value);
        }

        public static readonly DependencyProperty AttachmentSendListProperty =
            DependencyProperty.Register("AttachmentSendList", typeof(System.Collections.Generic.List<Confirm>), typeof(ConfirmSend), new PropertyMetadata(new System.Collections.Generic.List<Confirm>()));

        public System.Collections.Generic.List<Confirm> AttachmentSendList
        {
            get => (System.Collections.Generic.List<Confirm>)GetValue(AttachmentSendListProperty);
            set => SetValue(AttachmentSendListProperty, value);
        }

        public static readonly DependencyProperty SubjectSendListProperty =
            DependencyProperty.Register("SubjectSendList", typeof(System.Collections.Generic.List<Confirm>), typeof(ConfirmSend), new PropertyMetadata(new System.Collections.Generic.List<Confirm>()));

        /// <summary>
        /// Starts false and is only recomputed when an item raises PropertyChanged, so it stays
        /// false after construction even if every item is already confirmed.
        /// </summary>
        public static readonly DependencyProperty ConfirmEnabledProperty =
            DependencyProperty.Register("ConfirmEnabled", typeof(bool), typeof(ConfirmSend), new PropertyMetadata(false));

        public static readonly DependencyProperty SubjectProperty =
            DependencyProperty.Register("Subject", typeof(string), typeof(ConfirmSend), new PropertyMetadata(null));

        public System.Collections.Generic.List<Confirm> SubjectSendList
        {
            get => (System.Collections.Generic.List<Confirm>)GetValue(SubjectSendListProperty);
            set => SetValue(SubjectSendListProperty, value);
        }
        public string Subject
        {
            get => (string)GetValue(SubjectProperty);
            set => SetValue(SubjectProperty, value);
        }

        public bool ConfirmEnabled
        {
            get => (bool)GetValue(ConfirmEnabledProperty);
            set => SetValue(ConfirmEnabledProperty, value);
        }
        
        private readonly IConfirmSendData _confirmSend;

        private InformationControl InformationControl { get; set; }

        public ConfirmSend(IConfirmSendData confirmSend)
        {
            _confirmSend = confirmSend;
            var listOfFraud = confirmSend.ConfirmSends.ToList();
            PopulateLists(listOfFraud);
            
            confirmSend.ConfirmSends.ToList().ForEach(x=> 
                x.PropertyChanged += ItemConfirmed);
        }

        /// <summary>
        /// An item joins each list whose field is non-empty, so one item can sit in several lists.
        /// For example, an item with Recipients and Subject set appears in both RecipientSendList
        /// and SubjectSendList, while an item with all three empty joins none.
        /// </summary>
        private void PopulateLists(System.Collections.Generic.List<Confirm> items)
        {
            RecipientSendList = new System.Collections.Generic.List<Confirm>();
            AttachmentSendList = new System.Collections.Generic.List<Confirm>();
            SubjectSendList = new System.Collections.Generic.List<Confirm>();
            
            RecipientSendList.AddRange(items.Where(x => !string.IsNullOrEmpty(x.Recipients)));
            AttachmentSendList.AddRange(items.Where(x => !string.IsNullOrEmpty(x.Attachments)));
            SubjectSendList.AddRange(items.Where(x => !string.IsNullOrEmpty(x.Subject)));
        }

        /// <summary>
        /// A change to any property of any item triggers a full re-check of all three lists. All is
        /// true on an empty list, so an empty list never blocks the result, and an item in no list
        /// still triggers the re-check without affecting it.
        /// </summary>
        private void ItemConfirmed(object sender, PropertyChangedEventArgs e)
        {
            ConfirmEnabled = RecipientSendList.All(x => x.Confirmed) &&
                             AttachmentSendList.All(x => x.Confirmed) &&
                             SubjectSendList.All(x => x.Confirmed);

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            InformationControl = GetTemplateChild("PART_InformationControl") as InformationControl;
            
            InformationControl?.Configure(_confirmSend.InfoPanelData);
        }
    }
}
