namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class MediaAccessRequest : object, System.ComponentModel.INotifyPropertyChanged {
        
        private MediaId mediaIdField;
        
        private string[] acceptedPolicyIdsField;
        
        private RecipientInfo[] intendedRecipientsField;
        
        private System.Nullable<System.Guid> packetIdField;
        
        private byte[] packetDataField;
        
        private string[] requestIntentsField;
        
        private string recipientAccessCodeField;
        
        public MediaId MediaId {
            get {
                return this.mediaIdField;
            }
            set {
                this.mediaIdField = value;
                this.RaisePropertyChanged("MediaId");
            }
        }
        
        public string[] AcceptedPolicyIds {
            get {
                return this.acceptedPolicyIdsField;
            }
            set {
                this.acceptedPolicyIdsField = value;
                this.RaisePropertyChanged("AcceptedPolicyIds");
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
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.Guid> PacketId {
            get {
                return this.packetIdField;
            }
            set {
                this.packetIdField = value;
                this.RaisePropertyChanged("PacketId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] PacketData {
            get {
                return this.packetDataField;
            }
            set {
                this.packetDataField = value;
                this.RaisePropertyChanged("PacketData");
            }
        }
        
        public string[] RequestIntents {
            get {
                return this.requestIntentsField;
            }
            set {
                this.requestIntentsField = value;
                this.RaisePropertyChanged("RequestIntents");
            }
        }
        
        public string RecipientAccessCode {
            get {
                return this.recipientAccessCodeField;
            }
            set {
                this.recipientAccessCodeField = value;
                this.RaisePropertyChanged("RecipientAccessCode");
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
