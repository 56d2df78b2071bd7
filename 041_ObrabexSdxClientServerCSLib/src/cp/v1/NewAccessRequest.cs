namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    using ExtensionDataObject = System.Runtime.Serialization.ExtensionDataObject;
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class NewAccessRequest : object, System.ComponentModel.INotifyPropertyChanged {
        
        private MediaId mediaIdField;
        
        private AccessRequestType requestTypeField;
        
        private string messageField;
        
        private bool notifyField;
        
        private ExtensionDataObject extensionDataField;
        
        public MediaId MediaId {
            get {
                return this.mediaIdField;
            }
            set {
                this.mediaIdField = value;
                this.RaisePropertyChanged("MediaId");
            }
        }
        
        public AccessRequestType RequestType {
            get {
                return this.requestTypeField;
            }
            set {
                this.requestTypeField = value;
                this.RaisePropertyChanged("RequestType");
            }
        }
        
        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
                this.RaisePropertyChanged("Message");
            }
        }
        
        public bool Notify {
            get {
                return this.notifyField;
            }
            set {
                this.notifyField = value;
                this.RaisePropertyChanged("Notify");
            }
        }
        
        public ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
                this.RaisePropertyChanged("ExtensionData");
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
