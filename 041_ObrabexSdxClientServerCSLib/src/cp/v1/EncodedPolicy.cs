namespace Obrabex.Sdx.ClientServer.CSLib.cp.v1 {
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://sdx.obrabex.com/namespace/cp/1")]
    public partial class EncodedPolicy : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string policyTypeField;
        
        private PolicyStorageType storageTypeField;
        
        private string idField;
        
        private byte[] dataField;
        
        public string PolicyType {
            get {
                return this.policyTypeField;
            }
            set {
                this.policyTypeField = value;
                this.RaisePropertyChanged("PolicyType");
            }
        }
        
        public PolicyStorageType StorageType {
            get {
                return this.storageTypeField;
            }
            set {
                this.storageTypeField = value;
                this.RaisePropertyChanged("StorageType");
            }
        }
        
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
                this.RaisePropertyChanged("Id");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
                this.RaisePropertyChanged("Data");
            }
        }
        
        // Not carried across remoting (the tray's IUserSession.GetPolicy): Mono cannot serialize the type, and the getter
        // parses it again from Data.
        [System.NonSerialized]
        private System.Xml.XmlElement memberDOMField;

        /// <summary>The policy as XML: an inline element, else the parsed Data.</summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement MemberDOM {
            get {
                if (this.memberDOMField == null && this.dataField != null) {
                    var doc = new System.Xml.XmlDocument { XmlResolver = null };
                    doc.Load(new System.IO.MemoryStream(this.dataField, false));
                    return doc.DocumentElement;
                }
                return this.memberDOMField;
            }
            set {
                this.memberDOMField = value;
            }
        }

        public bool ShouldSerializeMemberDOM() {
            return this.memberDOMField != null;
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
