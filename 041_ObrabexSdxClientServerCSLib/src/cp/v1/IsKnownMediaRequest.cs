namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class IsKnownMediaRequest : object, System.ComponentModel.INotifyPropertyChanged {
        
        private MediaId mediaIdField;
        
        private IsKnownMediaFlags flagsField;
        
        private System.Nullable<System.DateTime> dateUtcField;
        
        private string subjectField;
        
        private string senderField;
        
        private RecipientInfo[] intendedRecipientsField;
        
        public MediaId MediaId {
            get {
                return this.mediaIdField;
            }
            set {
                this.mediaIdField = value;
                this.RaisePropertyChanged("MediaId");
            }
        }
        
        public IsKnownMediaFlags Flags {
            get {
                return this.flagsField;
            }
            set {
                this.flagsField = value;
                this.RaisePropertyChanged("Flags");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> DateUtc {
            get {
                return this.dateUtcField;
            }
            set {
                this.dateUtcField = value;
                this.RaisePropertyChanged("DateUtc");
            }
        }
        
        public string Subject {
            get {
                return this.subjectField;
            }
            set {
                this.subjectField = value;
                this.RaisePropertyChanged("Subject");
            }
        }
        
        public string Sender {
            get {
                return this.senderField;
            }
            set {
                this.senderField = value;
                this.RaisePropertyChanged("Sender");
            }
        }
        
        public RecipientInfo[] IntendedRecipients {
            get {
                return this.intendedRecipientsField;
            }
            set {
                this.intendedRecipientsField = value;
                this.RaisePropertyChanged("IntendedRecipients");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
